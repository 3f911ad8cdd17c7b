// Stand-in for the Firebase common binding (FirebaseException) and for the Play services task
// listeners (Android.Gms.Tasks) that the Firebase tasks call back.
using Android.Runtime;

namespace Firebase
{
    public class FirebaseException : Java.Lang.Exception
    {
        public FirebaseException(string message) : base(message) { }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener : IJavaObject
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener : IJavaObject
    {
        void OnFailure(Java.Lang.Exception e);
    }
}
