// Stand-in for Firebase.Storage (the Cloud Storage binding): the bucket is the folder
// FIREBASE_DIR/storage, a reference's path is a file under it. PutFile and GetFile copy the file on
// a background thread; the task's progress, success and failure listeners are called on the app's
// UI thread (a success or failure listener added after the end is still called).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Gms.Tasks;
using Android.Runtime;

namespace Firebase.Storage
{
    public class FirebaseStorage : Java.Lang.Object
    {
        private static readonly FirebaseStorage TheInstance = new FirebaseStorage();

        private FirebaseStorage() { }

        public static FirebaseStorage Instance
        {
            get { return TheInstance; }
        }

        /// <summary>The root of the bucket.</summary>
        public StorageReference Reference
        {
            get { return new StorageReference(new string[0]); }
        }
    }

    public class StorageReference : Java.Lang.Object
    {
        private readonly string[] _path;

        internal StorageReference(string[] path)
        {
            _path = path;
        }

        private string FilePath
        {
            get { return Path.Combine(new[] { Backend.SubFolder("storage") }.Concat(_path).ToArray()); }
        }

        public StorageReference Child(string pathString)
        {
            string[] more = (pathString ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return new StorageReference(_path.Concat(more).ToArray());
        }

        /// <summary>Uploads the file of a file: Uri to this reference.</summary>
        public UploadTask PutFile(Android.Net.Uri uri)
        {
            var task = new UploadTask();
            // Only a file: Uri is read here. The library's PutFile also uploads from other
            // schemes, such as content: Uris through the content resolver, but this stub fails
            // them with the missing-file message.
            string source = uri?.Scheme == "file" ? uri.Path : null;
            string target = FilePath;
            task.Start(source, target, "No file at " + uri);
            return task;
        }

        /// <summary>Downloads this reference into the file.</summary>
        public FileDownloadTask GetFile(Java.IO.File destinationFile)
        {
            var task = new FileDownloadTask();
            task.Start(FilePath, destinationFile.AbsolutePath, "Object does not exist at location " + string.Join("/", _path));
            return task;
        }
    }

    public interface IOnProgressListener : IJavaObject
    {
        void OnProgress(Java.Lang.Object snapshot);
    }

    /// <summary>A copy in progress and its listeners. Each callback finds the listeners when it
    /// runs on the UI thread, so the ones added right after PutFile/GetFile get every call.</summary>
    public abstract class StorageTask : Java.Lang.Object
    {
        private readonly object _gate = new object();
        private readonly List<IOnSuccessListener> _successListeners = new List<IOnSuccessListener>();
        private readonly List<IOnFailureListener> _failureListeners = new List<IOnFailureListener>();
        private readonly List<IOnProgressListener> _progressListeners = new List<IOnProgressListener>();
        private Java.Lang.Object _result;
        private Java.Lang.Exception _failure;
        private bool _ended;

        internal StorageTask() { }

        public StorageTask AddOnSuccessListener(IOnSuccessListener listener)
        {
            bool ended;
            lock (_gate)
            {
                _successListeners.Add(listener);
                ended = _ended && _failure == null;
            }
            if (ended)
            {
                Backend.Post(() => listener.OnSuccess(_result));
            }
            return this;
        }

        public StorageTask AddOnFailureListener(IOnFailureListener listener)
        {
            bool ended;
            lock (_gate)
            {
                _failureListeners.Add(listener);
                ended = _ended && _failure != null;
            }
            if (ended)
            {
                Backend.Post(() => listener.OnFailure(_failure));
            }
            return this;
        }

        public StorageTask AddOnProgressListener(IOnProgressListener listener)
        {
            lock (_gate)
            {
                _progressListeners.Add(listener);
            }
            return this;
        }

        internal abstract Java.Lang.Object Snapshot(long bytesTransferred, long totalByteCount);

        internal void Start(string source, string target, string missing)
        {
            System.Threading.Tasks.Task.Run(() => Copy(source, target, missing));
        }

        private void Copy(string source, string target, string missing)
        {
            long done = 0;
            long total = 0;
            try
            {
                if (source == null || !File.Exists(source))
                {
                    throw new FirebaseException(missing);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (FileStream input = File.OpenRead(source))
                using (FileStream output = File.Create(target))
                {
                    total = input.Length;
                    var buffer = new byte[64 * 1024];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        Java.Lang.Object progress = Snapshot(done, total);
                        Backend.Post(() => Each(_progressListeners, l => l.OnProgress(progress)));
                    }
                }
            }
            catch (Exception e)
            {
                // Listeners get either the Java exception as thrown or a FirebaseException
                // carrying only the message. The library reports storage errors as
                // StorageException with an error code.
                End(null, e as Java.Lang.Exception ?? new FirebaseException(e.Message));
                return;
            }
            End(Snapshot(done, total), null);
        }

        private void End(Java.Lang.Object result, Java.Lang.Exception failure)
        {
            Backend.Post(() =>
            {
                lock (_gate)
                {
                    _result = result;
                    _failure = failure;
                    _ended = true;
                }
                if (failure == null)
                {
                    Each(_successListeners, l => l.OnSuccess(result));
                }
                else
                {
                    Each(_failureListeners, l => l.OnFailure(failure));
                }
            });
        }

        private void Each<T>(List<T> listeners, Action<T> call)
        {
            List<T> now;
            lock (_gate)
            {
                now = listeners.ToList();
            }
            foreach (T listener in now)
            {
                call(listener);
            }
        }
    }

    public class UploadTask : StorageTask
    {
        internal UploadTask() { }

        internal override Java.Lang.Object Snapshot(long bytesTransferred, long totalByteCount)
        {
            // Upload snapshots keep only the bytes sent and drop the total. The library's
            // UploadTask.TaskSnapshot also gives TotalByteCount and the metadata.
            return new TaskSnapshot(bytesTransferred);
        }

        public class TaskSnapshot : Java.Lang.Object
        {
            internal TaskSnapshot(long bytesTransferred)
            {
                BytesTransferred = bytesTransferred;
            }

            public long BytesTransferred { get; }
        }
    }

    public class FileDownloadTask : StorageTask
    {
        internal FileDownloadTask() { }

        internal override Java.Lang.Object Snapshot(long bytesTransferred, long totalByteCount)
        {
            return new TaskSnapshot(bytesTransferred, totalByteCount);
        }

        public class TaskSnapshot : Java.Lang.Object
        {
            internal TaskSnapshot(long bytesTransferred, long totalByteCount)
            {
                BytesTransferred = bytesTransferred;
                TotalByteCount = totalByteCount;
            }

            public long BytesTransferred { get; }

            public long TotalByteCount { get; }
        }
    }
}
