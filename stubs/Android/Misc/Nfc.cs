// Stand-in for Android.Nfc (Mono.Android): the adapter exists and is enabled; it remembers the
// foreground dispatch, and the driver (Device.Nfc) discovers tags.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        private static readonly NfcAdapter Adapter = new NfcAdapter();

        private NfcAdapter() { }

        internal static Activity DispatchActivity { get; private set; }

        internal static PendingIntent DispatchIntent { get; private set; }

        /// <summary>
        /// Always true here, while Android reports whether NFC is switched on.
        /// </summary>
        public bool IsEnabled { get { return true; } }

        public static NfcAdapter GetDefaultAdapter(Context context)
        {
            // Always returns the one shared adapter, while Android returns null on a device
            // without NFC.
            return Adapter;
        }

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            DispatchActivity = activity;
            DispatchIntent = intent;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (DispatchActivity == activity)
            {
                DispatchActivity = null;
                DispatchIntent = null;
            }
        }

        internal static void Reset()
        {
            DispatchActivity = null;
            DispatchIntent = null;
        }
    }

    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        private readonly byte[] _id;

        internal Tag(byte[] id)
        {
            _id = (byte[])id.Clone();
        }

        public byte[] GetId()
        {
            return (byte[])_id.Clone();
        }

        public override string ToString()
        {
            return "TAG: " + System.BitConverter.ToString(_id).Replace("-", string.Empty);
        }
    }
}
