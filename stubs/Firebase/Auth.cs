// Stand-in for Firebase.Auth (the Authentication binding), phone sign-in only. Nobody is signed
// in until a phone number is verified: VerifyPhoneNumber sends no SMS, it calls OnCodeSent on the
// UI thread; any code then signs in with that number. The session (the number) is kept in the file
// ".firebase-session" of the storage folder, so it survives app restarts as Firebase's does;
// deleting the file signs out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Runtime;
using Java.Util.Concurrent;

namespace Firebase.Auth
{
    public class FirebaseAuth : Java.Lang.Object
    {
        private static readonly FirebaseAuth TheInstance = new FirebaseAuth();

        private FirebaseAuth() { }

        public static FirebaseAuth Instance
        {
            get { return TheInstance; }
        }

        private static string SessionFile
        {
            get { return Path.Combine(Backend.StorageFolder, ".firebase-session"); }
        }

        /// <summary>The signed-in user of this phone (its storage folder), or null.</summary>
        public FirebaseUser CurrentUser
        {
            get
            {
                string file = SessionFile;
                string number = File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
                return number.Length == 0 ? null : new FirebaseUser(number);
            }
        }

        public Task<IAuthResult> SignInWithCredentialAsync(AuthCredential credential)
        {
            string number = (credential as PhoneAuthCredential)?.PhoneNumber;
            if (number == null)
            {
                return Task.FromException<IAuthResult>(new FirebaseException("The verification ID used to create the phone auth credential is invalid."));
            }
            Directory.CreateDirectory(Backend.StorageFolder);
            File.WriteAllText(SessionFile, number);
            return Task.FromResult<IAuthResult>(new AuthResult(new FirebaseUser(number)));
        }

        private sealed class AuthResult : Java.Lang.Object, IAuthResult
        {
            public AuthResult(FirebaseUser user)
            {
                User = user;
            }

            public FirebaseUser User { get; }
        }
    }

    public class FirebaseUser : Java.Lang.Object
    {
        internal FirebaseUser(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; }
    }

    public interface IAuthResult : IJavaObject
    {
        FirebaseUser User { get; }
    }

    public abstract class AuthCredential : Java.Lang.Object
    {
        internal AuthCredential() { }
    }

    public class PhoneAuthCredential : AuthCredential
    {
        internal PhoneAuthCredential(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        /// <summary>The number whose verification the credential finishes; null for an unknown verification id.</summary>
        internal string PhoneNumber { get; }
    }

    public class PhoneAuthProvider : Java.Lang.Object
    {
        private static readonly PhoneAuthProvider TheInstance = new PhoneAuthProvider();
        private static readonly Dictionary<string, string> Verifications = new Dictionary<string, string>();
        private static readonly Regex E164 = new Regex(@"^\+[1-9][0-9]{4,14}$");

        private PhoneAuthProvider() { }

        public static PhoneAuthProvider Instance
        {
            get { return TheInstance; }
        }

        /// <summary>Starts verifying the number: OnCodeSent for a number in E.164 form, else
        /// OnVerificationFailed, on the UI thread.</summary>
        public void VerifyPhoneNumber(string phoneNumber, long timeout, TimeUnit unit, Activity activity, OnVerificationStateChangedCallbacks callbacks)
        {
            if (phoneNumber == null || !E164.IsMatch(phoneNumber))
            {
                var failure = new FirebaseException("The format of the phone number provided is incorrect: " + phoneNumber);
                Backend.Post(() => callbacks.OnVerificationFailed(failure));
                return;
            }
            string verificationId = Guid.NewGuid().ToString("N");
            lock (Verifications)
            {
                Verifications[verificationId] = phoneNumber;
            }
            var token = new ForceResendingToken();
            Backend.Post(() => callbacks.OnCodeSent(verificationId, token));
        }

        /// <summary>A credential for the verification; any code is accepted.</summary>
        public static PhoneAuthCredential GetCredential(string verificationId, string smsCode)
        {
            string number = null;
            lock (Verifications)
            {
                if (verificationId != null)
                {
                    Verifications.TryGetValue(verificationId, out number);
                }
            }
            return new PhoneAuthCredential(number);
        }

        public class ForceResendingToken : Java.Lang.Object
        {
            internal ForceResendingToken() { }
        }

        public abstract class OnVerificationStateChangedCallbacks : Java.Lang.Object
        {
            public virtual void OnCodeSent(string verificationId, ForceResendingToken forceResendingToken) { }

            public abstract void OnVerificationCompleted(PhoneAuthCredential credential);

            public abstract void OnVerificationFailed(FirebaseException exception);
        }
    }
}
