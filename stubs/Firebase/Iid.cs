// Stand-in for Firebase.Iid (the Instance ID binding): a token per app process, made when first
// asked for; DeleteInstanceId drops it (the next Token is a new one). Tokens are never refreshed by
// the stand-in, so OnTokenRefresh is not called.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private static readonly FirebaseInstanceId TheInstance = new FirebaseInstanceId();
        private readonly object _gate = new object();
        private string _token;

        private FirebaseInstanceId() { }

        public static FirebaseInstanceId Instance
        {
            get { return TheInstance; }
        }

        public string Token
        {
            get
            {
                lock (_gate)
                {
                    if (_token == null)
                    {
                        _token = Guid.NewGuid().ToString("N");
                    }
                    return _token;
                }
            }
        }

        public void DeleteInstanceId()
        {
            lock (_gate)
            {
                _token = null;
            }
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
