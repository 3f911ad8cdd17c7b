using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace libRFID.Business
{
    /// <summary>
    /// Manages the comunication with an Board.
    /// </summary>
    class BoardReader : TagReader
    {
        #region Constants

        /// <summary>
        /// The interval of time waited before timing out on a board tag inventory query.
        /// </summary>
        private const int _inventoryTimeOut = 600;

        /// <summary>
        /// The query for tag inventory on a board.
        /// </summary>
        private const string _inventoryQuery = "$:08002105\r\n";

        /// <summary>
        /// The inventory reply prefix for a board.
        /// </summary>
        private const string _tagInventoryPrefix = ".:180000[0-9A-F]{2}";

        /// <summary>
        /// The inventory reply suffix for a board.
        /// </summary>
        private const string _tagInventorySuffix = "\r\n";

        /// <summary>
        /// The inventory reply pattern for a board.
        /// </summary>
        private const string _tagInventoryLine = ".:180000[0-9A-F]{2}E[a-zA-Z0-9]{15}\r\n";

        /// <summary>
        /// The pattern of the last inventory reply for a board.
        /// </summary>
        private const string _tagInventoryEnd = ".:0800[0-9A-F]{2}[0-9A-F]{2}\r\n";

        /// <summary>
        /// The pattern of the succesfully concluded inventory reply for a board.
        /// </summary>
        private const string _tagInventorySuccesfulEnd = ".:080000[0-9A-F]{2}\r\n";

        /// <summary>
        /// The pattern of inventory reply for a board.
        /// </summary>
        private const string _tagInventoryPattern = "(.:180000[0-9A-F]{2}E[a-zA-Z0-9]{15}\r\n)*.:0800[0-9A-F]{2}[0-9A-F]{2}\r\n";
        
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the reader for the board.
        /// </summary>
        /// <param>The reader used to read and write from and to the board.</param>
        public BoardReader(DeviceReader deviceReader)
            : base(deviceReader, true)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the tags on a board and updates the lists of tags.
        /// Sends the interrogation query and reads each tag line in the answer until the 
        /// succesfully concluded inventory reply.
        /// </summary>
        /// <returns>True if the set of tags read differs from the previous one, false otherwise.</returns>
        protected override bool ReadTags()
        {
            // Cleared before anything else so that every early return below leaves an empty
            // current set, which the main loop then reports as "no tags".
            _currentTagsSet.Clear();

            // A failed query stops the reader. The result is true only if tags were seen before,
            // so handlers hear once that they are gone. Clearing the last set makes the next
            // successful read compare against an empty set.
            if (!_deviceReader.WriteTextAndWaitAnswer(_inventoryQuery, _inventoryTimeOut))
            {
                bool res = (_lastTagsSet.Count > 0);
                _lastTagsSet.Clear();
                Terminate(true);
                return res;
            }

            _buffer = String.Empty;
            // Keeps reading until the buffer holds a complete reply (any number of tag lines
            // followed by an end line) or no more data is pending. It can therefore leave with a
            // partial reply.
            while (!Regex.IsMatch(_buffer, _tagInventoryPattern) && _deviceReader.CheckAvailableData())
            {
                try
                {
                    _buffer += _deviceReader.ReadAsText();
                }
                catch (Exception)
                {
                    bool res = (_lastTagsSet.Count > 0);
                    _lastTagsSet.Clear();
                    Terminate(true);
                    return res;
                }
            }

            // No reply is not treated as a broken connection; the thread keeps polling until the
            // inactivity timer ends it.
            if (_buffer == String.Empty)
            {
                bool res = (_lastTagsSet.Count > 0);
                _lastTagsSet.Clear();
                return res;
            }

            // Stop then Start restarts the full inactivity countdown, so only a non-empty reply
            // keeps the connection alive.
            _inactivityTimer.Stop();
            _inactivityTimer.Start();

            // An end line with a non-zero status counts as a read with no tags.
            if (!Regex.IsMatch(_buffer, _tagInventorySuccesfulEnd))
            {
                bool res = (_lastTagsSet.Count > 0);
                _lastTagsSet.Clear();
                return res;
            }

            // Only the first complete reply in the buffer is used. Splitting on CRLF leaves an
            // empty last element, which the prefix test skips.
            string[] tagsReadingAnswer = Regex.Split(Regex.Match(_buffer, _tagInventoryPattern).ToString(), _tagInventorySuffix);
            
            for (int index = 0; index < tagsReadingAnswer.Length; index++)
            {
                if (Regex.IsMatch(tagsReadingAnswer[index], _tagInventoryPrefix + tagPattern))
                {
                    string tagID = Regex.Match(tagsReadingAnswer[index], tagPattern).ToString();
                    _currentTagsSet.Add(tagID);
                }
            }

            bool isUnequal = !_currentTagsSet.SetEquals(_lastTagsSet);
            // A copy, because the current set is cleared at the start of the next read.
            _lastTagsSet = new HashSet<string>(_currentTagsSet);
            return isUnequal;
        }
        #endregion
    }
}
