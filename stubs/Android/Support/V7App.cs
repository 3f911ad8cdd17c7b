// Stand-in for Android.Support.V7.App (the support library): AppCompatActivity with its action
// bar, and the compat AlertDialog.
using System;
using Android.App;
using Android.Content;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private readonly ActionBar _actionBar = new ActionBar();

        public AppCompatActivity() { }

        /// <summary>
        /// This stub always gives the same action bar, while the real activity gives null when its
        /// theme has no action bar.
        /// </summary>
        public ActionBar SupportActionBar { get { return _actionBar; } }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }

        internal bool HomeAsUp { get; private set; }

        /// <summary>
        /// Only the flag is stored here; no up arrow is drawn.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            HomeAsUp = showHomeAsUp;
        }
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertParams _params;

            public Builder(Context context)
            {
                _params = new AlertParams(context);
            }

            public Builder SetTitle(string title)
            {
                _params.Title(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                _params.Message(message);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Button(DialogButtonType.Neutral, text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_params.Context);
                _params.Apply(dialog);
                return dialog;
            }
        }
    }
}
