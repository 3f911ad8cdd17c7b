/*
 * Polls a wand for one tag per ReadTags call. Each call clears the current tags, sends a status
 * request, reads until the buffer matches the tag pattern or no data is left, and adds the first
 * match.
 */
using System;
using System.Text.RegularExpressions;

namespace libRFID.Business
{
    internal class WandReader : TagReader
    {
        const int _answerTime = 600;

        private bool _isPhone;
        public bool IsPhone { get { return _isPhone; } }

        public WandReader(DeviceReader deviceReader, bool isPhone) : base(deviceReader, false)
        {
            _isPhone = isPhone;
        }

        protected override bool ReadTags()
        {
            // Clear current tags
            _currentTagsSet.Clear();
            _buffer = String.Empty;

            // Call status request
            if (!_deviceReader.WriteTextAndWaitAnswer("$:0\r\n", _answerTime))
            {
                // A failed write, or no answer within 600 ms, terminates the reader as well as
                // returning false.
                Terminate(true);
                return false;
            }
            else
            {
                // Read tag
                while (!Regex.IsMatch(_buffer, tagPattern) && _deviceReader.CheckAvailableData())
                {
                    try
                    {
                        _buffer += _deviceReader.ReadAsText();
                    }
                    catch (Exception)
                    {
                        // A read failure also terminates the reader.
                        Terminate(true);
                        return false;
                    }
                }
            }

            // Invalid string
            if (_buffer == String.Empty)
                return false;

            // Valid string
            _inactivityTimer.Stop();
            // Any non-empty reply restarts the inactivity timer, even one that holds no tag.
            _inactivityTimer.Start();

            // Find a match
            if (!Regex.IsMatch(_buffer, tagPattern))
                return false;

            // Only the first match is kept, so the set holds at most one tag after each call.
            _currentTagsSet.Add(Regex.Match(_buffer, tagPattern).ToString());
            return true;
        }
    }
}
