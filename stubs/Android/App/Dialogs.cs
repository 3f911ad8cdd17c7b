// Stand-in for the dialogs of Android.App (Mono.Android): Dialog, AlertDialog and its Builder,
// DatePickerDialog and TimePickerDialog. The phone shows them; the driver answers them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Driver;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = new ContextThemeWrapper(context);
            Owner = Phone.ActivityOf(context);
        }

        public Context Context { get; }

        // What the dialog shows; the alert builders fill these.
        internal Activity Owner { get; }
        internal string TitleText { get; set; }
        internal string Message { get; set; }
        internal string[] Items { get; set; }
        internal bool[] CheckedItems { get; set; }
        internal EventHandler<DialogClickEventArgs> ItemsHandler { get; set; }
        internal EventHandler<DialogMultiChoiceClickEventArgs> MultiChoiceHandler { get; set; }
        internal View CustomView { get; set; }
        internal SortedDictionary<int, DialogButton> Buttons { get; } = new SortedDictionary<int, DialogButton>();
        internal bool IsCancelable { get; private set; } = true;
        internal bool Showing { get; set; }
        internal event Action<Dialog> Dismissed;

        public void SetCancelable(bool flag)
        {
            IsCancelable = flag;
        }

        /// <summary>
        /// The flag is ignored in this stub; on Android it decides whether a touch outside the
        /// dialog window cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void SetTitle(string title)
        {
            TitleText = title;
        }

        public void Show()
        {
            Phone.RunOnUi(() => Phone.ShowDialog(this));
        }

        public void Dismiss()
        {
            Phone.RunOnUi(() =>
            {
                if (Phone.HideDialog(this))
                {
                    Dismissed?.Invoke(this);
                }
            });
        }

        /// <summary>
        /// Here cancelling only dismisses; Android first raises the dialog's cancel event for any
        /// cancel listener, then dismisses it.
        /// </summary>
        public void Cancel()
        {
            Dismiss();
        }

        /// <summary>A button of an alert: its text, the builder's handler and the view the app may
        /// attach its own click handler to.</summary>
        internal sealed class DialogButton
        {
            public string Text;
            public EventHandler<DialogClickEventArgs> Handler;
            public Button View;
        }
    }

    /// <summary>What an alert builder collects; applied to the dialog on Create.</summary>
    internal sealed class AlertParams
    {
        private readonly Context _context;
        private string _title;
        private string _message;
        private string[] _items;
        private bool[] _checked;
        private EventHandler<DialogClickEventArgs> _itemsHandler;
        private EventHandler<DialogMultiChoiceClickEventArgs> _multiChoiceHandler;
        private View _view;
        private bool _cancelable = true;
        private readonly Dictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> _buttons = new Dictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>>();

        public AlertParams(Context context)
        {
            _context = context;
        }

        public Context Context { get { return _context; } }

        public void Title(string title) { _title = title; }

        public void Message(string message) { _message = message; }

        public void Items(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            _items = items;
            _checked = null;
            _itemsHandler = handler;
        }

        public void MultiChoice(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
        {
            _items = items;
            _checked = checkedItems ?? new bool[items.Length];
            _multiChoiceHandler = handler;
        }

        public void Button(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons[(int)which] = Tuple.Create(text, handler);
        }

        public void View(View view) { _view = view; }

        public void Cancelable(bool cancelable) { _cancelable = cancelable; }

        public void Apply(Dialog dialog)
        {
            dialog.TitleText = _title;
            dialog.Message = _message;
            dialog.Items = _items;
            dialog.CheckedItems = _checked == null ? null : (bool[])_checked.Clone();
            dialog.ItemsHandler = _itemsHandler;
            dialog.MultiChoiceHandler = _multiChoiceHandler;
            dialog.CustomView = _view;
            dialog.SetCancelable(_cancelable);
            foreach (KeyValuePair<int, Tuple<string, EventHandler<DialogClickEventArgs>>> pair in _buttons)
            {
                var button = new Android.Widget.Button(dialog.Context) { Text = pair.Value.Item1 };
                dialog.Buttons[pair.Key] = new Dialog.DialogButton { Text = pair.Value.Item1, Handler = pair.Value.Item2, View = button };
            }
        }
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public Button GetButton(int whichButton)
        {
            Dialog.DialogButton button;
            // This stub hands back the button view as soon as the builder has created the dialog;
            // on Android the buttons are built only when the dialog is shown, so a call before
            // Show gives null there.
            return Buttons.TryGetValue(whichButton, out button) ? button.View : null;
        }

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

            public Builder SetTitle(int titleId)
            {
                _params.Title(_params.Context.Resources.GetString(titleId));
                return this;
            }

            public Builder SetMessage(string message)
            {
                _params.Message(message);
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Items(items, handler);
                return this;
            }

            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
            {
                _params.MultiChoice(items, checkedItems, handler);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Button(DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Button(DialogButtonType.Negative, text, handler);
                return this;
            }

            public Builder SetView(View view)
            {
                _params.View(view);
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _params.Cancelable(cancelable);
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_params.Context);
                _params.Apply(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        private readonly EventHandler<DateSetEventArgs> _callback;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _callback = callBack;
            Year = year;
            MonthOfYear = monthOfYear;
            DayOfMonth = dayOfMonth;
        }

        internal int Year { get; }
        internal int MonthOfYear { get; }
        internal int DayOfMonth { get; }

        /// <summary>The user picks a date and presses OK.</summary>
        internal void Set(DateTime date)
        {
            _callback?.Invoke(this, new DateSetEventArgs(date.Year, date.Month - 1, date.Day));
            Dismiss();
        }

        public class DateSetEventArgs : EventArgs
        {
            internal DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date { get { return new DateTime(Year, MonthOfYear + 1, DayOfMonth); } }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly EventHandler<TimeSetEventArgs> _callback;

        /// <summary>
        /// The is24HourView argument is dropped in this stub; on Android it chooses between a
        /// 24-hour clock and an AM/PM clock.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _callback = callBack;
            HourOfDay = hourOfDay;
            Minute = minute;
        }

        internal int HourOfDay { get; }
        internal int Minute { get; }

        /// <summary>The user picks a time and presses OK.</summary>
        internal void Set(int hourOfDay, int minute)
        {
            _callback?.Invoke(this, new TimeSetEventArgs(hourOfDay, minute));
            Dismiss();
        }

        public class TimeSetEventArgs : EventArgs
        {
            internal TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }
}
