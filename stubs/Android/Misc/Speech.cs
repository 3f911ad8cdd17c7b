// Stand-in for Android.Speech.Tts (Mono.Android): the engine initialises at the next pump
// (OnInit(Success)) and records what it is asked to say, with the language it is spoken in
// (Android.Driver.Device.Spoken: "text [language]").
using System.Collections.Generic;
using Android.Content;
using Android.Driver;
using Android.OS;

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Error = -1,
        Success = 0
    }

    public enum LanguageAvailableResult
    {
        NotSupported = -2,
        MissingData = -1,
        Available = 0,
        CountryAvailable = 1,
        CountryVarAvailable = 2
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1
    }

    public class TextToSpeech : Java.Lang.Object
    {
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            // Always reports Success, while Android's engine reports Error when it fails to start.
            Phone.Post(() => listener?.OnInit(OperationResult.Success));
        }

        internal Java.Util.Locale Language { get; private set; }

        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc)
        {
            Language = loc;
            // Always answers Available and only records the locale, while Android answers with the
            // engine's real support for the language, such as NotSupported or MissingData.
            return LanguageAvailableResult.Available;
        }

        public OperationResult Speak(Java.Lang.ICharSequence text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            return Speak(text?.ToString(), queueMode, null);
        }

        public OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
        {
            Phone.Record(Phone.Spoken, text + " [" + (Language ?? Java.Util.Locale.Default) + "]");
            return OperationResult.Success;
        }

        public void Shutdown() { }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }
    }
}
