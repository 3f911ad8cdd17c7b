using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using libWPC.ViewModel;

namespace SylaNia.View
{
    public class FrFileList : Android.Support.V4.App.ListFragment
    {
        private string _currentDir;
        public string CurrentDir
        {
            get
            {
                return _currentDir;
            }
            set
            {
                _currentDir = value;
            }
        }

        /// <summary>
        /// Directories left behind, oldest first; the last entry is where GoBack returns.
        /// </summary>
        private List<string> _previousDirs = new List<string>();

        public FrFileList()
            : base()
        {
        }

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Starts empty; the first listing happens in OnResume.
            ListAdapter = new FileListAdapter(Activity, new FileSystemInfo[] { });
        }

        public override void OnResume()
        {
            base.OnResume();
            RefreshFilesList(_currentDir);
        }

        public override void OnListItemClick(ListView list, Android.Views.View view, int position, long id)
        {
            FileSystemInfo fileObject = ((FileListAdapter)ListAdapter).GetItem(position);
            if (fileObject.IsFile())
            {
                Intent result = new Intent();
                result.SetData(Android.Net.Uri.Parse("file://"+fileObject.FullName));
                Activity.SetResult(Result.Ok, result);
                Activity.Finish();
            }
            else
            {
                RefreshFilesList(fileObject.FullName);
            }
            base.OnListItemClick(list, view, position, id);
        }

        public bool GoBack()
        {
            if (!_previousDirs.Any())
            {
                return false;
            }
            // Example: with history [A, B] while showing C, refreshing to B pushes C to give [A,
            // B, C], and RemoveRange(1, 2) leaves [A].
            int count = _previousDirs.Count();
            RefreshFilesList(_previousDirs.Last());
            if (_previousDirs.Count()>1)
            {
                // Refreshing to the last entry pushed the current directory again, so two entries
                // are dropped: the one just pushed and the one just returned to. A refresh that
                // failed pushed nothing, so only the entry it could not list is dropped; a single
                // entry stays.
                _previousDirs.RemoveRange(count-1, _previousDirs.Count()-count+1);
            }
            return true;
        }

        public void RefreshFilesList(string directory)
        {
            IList<FileSystemInfo> fileObjects = new List<FileSystemInfo>();
            // A listing failure shows a toast and returns before any state changes, so the current
            // directory and history stay as they were.
            DirectoryInfo dir = new DirectoryInfo(directory);
            // Gets list of all visible files
            try
            {
                foreach (FileSystemInfo file in dir.GetFileSystemInfos().Where(x => x.IsVisible()))
                {
                    fileObjects.Add(file);
                }
            }
            catch (Exception e)
            {
                Toast.MakeText(Activity, string.Format(WPCStrings.General.UnableToAccessDir, directory, e.Message), ToastLength.Long).Show();
                return;
            }

            // Refreshing the directory already shown, as OnResume does, adds no history entry.
            if (!directory.Equals(_currentDir))
            {
                _previousDirs.Add(_currentDir);
            }
            _currentDir = directory;

            ((FileListAdapter)ListAdapter).AddDirectoryContents(fileObjects);
            ListView.RefreshDrawableState();
        }
    }
}
