// Stand-in for Plugin.CurrentActivity: a holder for the activity in front, set by the app's
// activity lifecycle callbacks.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        private static readonly ICurrentActivity Holder = new CurrentActivityHolder();

        public static ICurrentActivity Current
        {
            get { return Holder; }
        }

        private sealed class CurrentActivityHolder : ICurrentActivity
        {
            private volatile Activity _activity;

            public Activity Activity
            {
                get { return _activity; }
                set { _activity = value; }
            }
        }
    }
}
