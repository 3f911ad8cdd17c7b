/*
 * Identifies the kind of tag reader behind a DeviceReader by sending a status request and
 * collecting the whole answer. The answer is matched against the wand pattern first and then the
 * board pattern, giving a WandReader, a BoardReader, or null with a BuildError.
 */
using System.Text.RegularExpressions;

namespace libRFID.Business
{
    internal class TagReaderFactory
    {
        public enum BuildError
        {
            None = 0,
            ReaderNotAnswering = 1,
            ReaderUnknown = 2,
            ReaderUnreachable = 3
        }

        /// <summary>
        /// Milliseconds to wait after the status request before checking for an answer.
        /// </summary>
        const int _answerTime = 600;

        // Type Wand
        // Response 
        // $:12000002 [X1X2] 01 X3X4X5X6X7X8
        const string _wandStatusPattern = ".:12000002[0-9A-F]{2}01[0-9A-F]{6}";

        // Type Board
        // Response 
        // $:12000000 [X1X2] 00 X3X4X5X6X7X8
        const string _boardStatusPattern = ".:12000000[0-9A-F]{2}00[0-9A-F]{6}";

        public static TagReader BuildTagReader(DeviceReader deviceReader, out BuildError error)
        {
            // An already connected reader is used as it is; otherwise one connection attempt is
            // made.
            if (!deviceReader.Connected && !deviceReader.Connect())
            {
                error = BuildError.ReaderUnreachable;
                return null;
            }

            // Request status
            // A reader wants this command
            if (!deviceReader.WriteTextAndWaitAnswer("$:06000E\r\n", _answerTime))
            {
                error = BuildError.ReaderNotAnswering;
                return null;
            }

            // Read all answer
            string status = string.Empty;
            // Reads at least once, then keeps appending while more data is waiting, so a reply
            // split over several reads is joined.
            do
                status += deviceReader.ReadAsText();
            while (deviceReader.CheckAvailableData());

            // Analize for Wand Status
            if (Regex.IsMatch(status, _wandStatusPattern)
            || status.Contains(_wandStatusPattern))
            {
                error = BuildError.None;
                // The phone flag uses exact string equality against the whole collected answer,
                // not a pattern match.
                return new WandReader(deviceReader, status.Equals(".:12000002AA01AAAAAA"));
            }
            // Analize for Board Status
            else if (Regex.IsMatch(status, _boardStatusPattern)
            || status.Contains(_boardStatusPattern))
            {
                error = BuildError.None;
                return new BoardReader(deviceReader);
            }
            else
            {
                error = BuildError.ReaderUnknown;
                return null;
            }
        }
        /// <summary>
        /// Discards the error code, so callers of this overload can only detect failure from the
        /// null result.
        /// </summary>
        public static TagReader BuildTagReader(DeviceReader deviceReader)
        {
            TagReaderFactory.BuildError error;
            return BuildTagReader(deviceReader, out error);
        }
    }
}
