// Part of the Firebase stand-in; stands in for the Firebase servers and the SDK's worker thread.
// The servers are a folder shared by every app process that names the same one: FIREBASE_DIR, or
// else "firebase" beside the storage folder (<storage>/../firebase). It holds database.json (the
// Realtime Database), storage/ (Cloud Storage) and messages/ (topic messages on their way).
// One worker thread per process polls that folder and hands every callback to the app's UI thread
// through Android.OS.Handler.Post, as the SDK posts to the main looper. A new Device.Start in the
// same process is a new app process: the listeners and topics of the old one end and its
// on-disconnect writes are made.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Android.OS;
using Firebase.Database;
using Firebase.Messaging;

namespace Firebase
{
    internal static class Backend
    {
        private const int PollMilliseconds = 200;

        private static readonly BlockingCollection<Action> Jobs = new BlockingCollection<Action>();
        private static readonly object SessionLock = new object();
        private static readonly Thread Worker;
        private static bool _sessionStarted;
        private static Application _sessionApp;

        static Backend()
        {
            Worker = new Thread(Run) { IsBackground = true, Name = "Firebase stand-in" };
            Worker.Start();
        }

        /// <summary>Loading the stand-in serves the send endpoint before any app code reads FCM_URL
        /// (FcmEndpoint), and the writes left for a disconnect are made when the process ends.</summary>
#pragma warning disable CA2255 // The stand-in must be ready before the app's first Firebase call.
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Load()
        {
            try
            {
                FcmEndpoint.EnsureServing();
            }
            catch (Exception e)
            {
                // Never the real endpoint: a loopback port nobody serves.
                Console.Error.WriteLine("Firebase stand-in: the FCM endpoint is not served: " + e.Message);
                if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("FCM_URL")))
                {
                    System.Environment.SetEnvironmentVariable("FCM_URL", "http://127.0.0.1:9/fcm/");
                }
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => DatabaseServer.EndSession();
        }

        internal static string StorageFolder
        {
            get { return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath; }
        }

        /// <summary>The shared folder that plays the Firebase servers (it may not exist yet).</summary>
        internal static string FolderPath
        {
            get
            {
                string folder = System.Environment.GetEnvironmentVariable("FIREBASE_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    string storage = StorageFolder.TrimEnd('/', '\\');
                    folder = Path.Combine(Path.GetDirectoryName(storage) ?? storage, "firebase");
                }
                return Path.GetFullPath(folder);
            }
        }

        /// <summary>The shared folder, created when missing.</summary>
        internal static string Folder
        {
            get
            {
                string folder = FolderPath;
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static string SubFolder(string name)
        {
            string folder = Path.Combine(Folder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Runs the job on the worker thread and waits for it (inline on the worker).</summary>
        internal static void RunOnWorker(Action job)
        {
            if (Thread.CurrentThread == Worker)
            {
                job();
                return;
            }
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Jobs.Add(() =>
                {
                    try
                    {
                        job();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (failure != null)
            {
                throw failure;
            }
        }

        /// <summary>Queues the job for the worker thread without waiting.</summary>
        internal static void Enqueue(Action job)
        {
            Jobs.Add(() => Safe(job));
        }

        /// <summary>Hands the callback to the UI thread: Handler.Post from the worker thread queues it
        /// for the next pump. When this returns the callback is queued, so callbacks keep their order.</summary>
        internal static void Post(Action callback)
        {
            RunOnWorker(() => new Handler().Post(callback));
        }

        /// <summary>Called at every entry of the stand-in: when Device.Start made a new app, the old
        /// app's session ends first (its listeners and topics go, its on-disconnect writes are made).</summary>
        internal static void CheckSession()
        {
            Application app = Android.Driver.Device.App;
            lock (SessionLock)
            {
                if (_sessionStarted && ReferenceEquals(app, _sessionApp))
                {
                    return;
                }
                bool ended = _sessionStarted;
                _sessionStarted = true;
                _sessionApp = app;
                if (ended)
                {
                    DatabaseServer.EndSession();
                    TopicRelay.EndSession();
                }
            }
        }

        private static void Run()
        {
            DateTime nextPoll = DateTime.UtcNow;
            while (true)
            {
                int wait = Math.Max(0, (int)(nextPoll - DateTime.UtcNow).TotalMilliseconds);
                Action job;
                if (Jobs.TryTake(out job, wait))
                {
                    Safe(job);
                }
                if (DateTime.UtcNow >= nextPoll)
                {
                    Safe(Poll);
                    nextPoll = DateTime.UtcNow.AddMilliseconds(PollMilliseconds);
                }
            }
        }

        private static void Poll()
        {
            CheckSession();
            FcmEndpoint.EnsureServing();
            DatabaseServer.Poll();
            TopicRelay.Poll();
        }

        private static void Safe(Action job)
        {
            try
            {
                job();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Firebase stand-in: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
