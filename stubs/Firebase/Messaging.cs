// Stand-in for Firebase.Messaging (the Cloud Messaging binding) and for the FCM send endpoint.
// The endpoint: each process that loads the stand-in serves HTTP on 127.0.0.1 (FcmEndpoint). When
// FCM_URL is unset, empty or names port 0 it serves a free port and sets FCM_URL of the process to
// "http://127.0.0.1:<port>/fcm/" before the app reads it; when FCM_URL names a port of 127.0.0.1 or
// localhost, the first process to take that port serves it (the others try again while it is
// taken). A POST to ".../send" with an FCM body ({"data": {...}, "to": "/topics/<name>"}) is kept as
// a file in FIREBASE_DIR/messages (one minute). Every process polls that folder and delivers each
// message sent to a topic it subscribed to (after subscribing) to the app's FirebaseMessagingService
// subclass, created for the message, on the UI thread. The Authorization key is not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Messaging
{
    /// <summary>
    /// FirebaseMessaging records topics in TopicRelay. FcmEndpoint answers send requests and hands
    /// valid ones to TopicRelay.Store, and TopicRelay.Poll passes stored messages on to a new
    /// service instance.
    /// </summary>
    public class FirebaseMessaging : Java.Lang.Object
    {
        private static readonly FirebaseMessaging TheInstance = new FirebaseMessaging();

        private FirebaseMessaging() { }

        public static FirebaseMessaging Instance
        {
            get
            {
                Backend.CheckSession();
                return TheInstance;
            }
        }

        public void SubscribeToTopic(string topic)
        {
            // The topic name is taken as given. Firebase rejects a name holding characters other
            // than letters, digits and -_.~%.
            TopicRelay.Subscribe(topic);
        }

        public void UnsubscribeFromTopic(string topic)
        {
            TopicRelay.Unsubscribe(topic);
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }

    /// <summary>
    /// Only Data is carried. Firebase's RemoteMessage also gives the sender (From), the message id
    /// and the notification part.
    /// </summary>
    public class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        /// <summary>The "data" object of the message sent.</summary>
        public IDictionary<string, string> Data { get; }
    }

    /// <summary>The topics of this process and the delivery of the messages sent to them.</summary>
    internal static class TopicRelay
    {
        private const int KeepMilliseconds = 60000;

        private static readonly Dictionary<string, long> Topics = new Dictionary<string, long>();
        private static readonly HashSet<string> Seen = new HashSet<string>();
        private static Type _serviceType;

        internal static void Subscribe(string topic)
        {
            lock (Topics)
            {
                if (!Topics.ContainsKey(topic))
                {
                    Topics[topic] = DateTime.UtcNow.Ticks;
                }
            }
        }

        internal static void Unsubscribe(string topic)
        {
            lock (Topics)
            {
                Topics.Remove(topic);
            }
        }

        internal static void EndSession()
        {
            lock (Topics)
            {
                Topics.Clear();
            }
        }

        /// <summary>Keeps a message that reached the endpoint (any process may deliver it).</summary>
        internal static void Store(string body)
        {
            string folder = Backend.SubFolder("messages");
            string name = DateTime.UtcNow.Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N");
            string temporary = Path.Combine(folder, name + ".tmp");
            File.WriteAllText(temporary, body);
            File.Move(temporary, Path.Combine(folder, name + ".json"));
            long old = DateTime.UtcNow.AddMilliseconds(-KeepMilliseconds).Ticks;
            foreach (string file in Directory.GetFiles(folder, "*.json"))
            {
                if (TicksOf(file) < old)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            Backend.Enqueue(Poll);
        }

        /// <summary>Worker: delivers the new messages to subscribed topics.</summary>
        internal static void Poll()
        {
            Dictionary<string, long> topics;
            lock (Topics)
            {
                if (Topics.Count == 0)
                {
                    return;
                }
                topics = new Dictionary<string, long>(Topics);
            }
            string[] files = Directory.GetFiles(Backend.SubFolder("messages"), "*.json");
            Array.Sort(files, StringComparer.Ordinal);
            Seen.IntersectWith(files);
            foreach (string file in files)
            {
                if (!Seen.Add(file))
                {
                    continue;
                }
                string topic;
                Dictionary<string, string> data;
                try
                {
                    if (!Parse(File.ReadAllText(file), out topic, out data))
                    {
                        continue;
                    }
                }
                catch (IOException)
                {
                    continue;
                }
                long since;
                if (topics.TryGetValue(topic, out since) && TicksOf(file) >= since)
                {
                    Deliver(data);
                }
            }
        }

        /// <summary>Reads an FCM body: the topic of "to" ("/topics/<name>") and the "data" strings.</summary>
        internal static bool Parse(string body, out string topic, out Dictionary<string, string> data)
        {
            topic = null;
            data = new Dictionary<string, string>();
            try
            {
                using (JsonDocument document = JsonDocument.Parse(body))
                {
                    JsonElement root = document.RootElement;
                    JsonElement to;
                    if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("to", out to) || to.ValueKind != JsonValueKind.String)
                    {
                        return false;
                    }
                    string address = to.GetString();
                    // Only a topic address is accepted, so anything else gets 400. The FCM legacy
                    // send API also takes a device token in "to", as well as "registration_ids"
                    // and "condition".
                    if (!address.StartsWith("/topics/") || address.Length == "/topics/".Length)
                    {
                        return false;
                    }
                    topic = address.Substring("/topics/".Length);
                    JsonElement values;
                    if (root.TryGetProperty("data", out values) && values.ValueKind == JsonValueKind.Object)
                    {
                        foreach (JsonProperty value in values.EnumerateObject())
                        {
                            data[value.Name] = value.Value.ValueKind == JsonValueKind.String ? value.Value.GetString() : value.Value.GetRawText();
                        }
                    }
                    return true;
                }
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static long TicksOf(string file)
        {
            string name = Path.GetFileName(file);
            int dash = name.IndexOf('-');
            long ticks;
            return dash > 0 && long.TryParse(name.Substring(0, dash), out ticks) ? ticks : 0;
        }

        /// <summary>Creates the app's messaging service for the message, as Android does, on the UI thread.</summary>
        private static void Deliver(Dictionary<string, string> data)
        {
            Type type = ServiceType();
            if (type == null)
            {
                Console.Error.WriteLine("Firebase stand-in: no FirebaseMessagingService in the app, message dropped");
                return;
            }
            // Firebase calls OnMessageReceived on a background thread, not on the main thread as
            // this stub does.
            Backend.Post(() =>
            {
                var service = (FirebaseMessagingService)Activator.CreateInstance(type);
                service.OnCreate();
                try
                {
                    service.OnMessageReceived(new RemoteMessage(data));
                }
                finally
                {
                    service.OnDestroy();
                }
            });
        }

        private static Type ServiceType()
        {
            if (_serviceType == null)
            {
                _serviceType = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a =>
                    {
                        try
                        {
                            return a.GetTypes();
                        }
                        catch (System.Reflection.ReflectionTypeLoadException e)
                        {
                            return e.Types.Where(t => t != null).ToArray();
                        }
                    })
                    .FirstOrDefault(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            }
            return _serviceType;
        }
    }

    /// <summary>The FCM send endpoint on 127.0.0.1 (see the top of the file).</summary>
    internal static class FcmEndpoint
    {
        private const string Variable = "FCM_URL";

        private static readonly Dictionary<int, HttpListener> Served = new Dictionary<int, HttpListener>();
        private static long _messageId;
        private static DateTime _nextAttempt;

        /// <summary>Serves the endpoint FCM_URL names, or a free port named in FCM_URL.</summary>
        internal static void EnsureServing()
        {
            lock (Served)
            {
                string url = System.Environment.GetEnvironmentVariable(Variable);
                Uri uri;
                if (string.IsNullOrEmpty(url) || (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsLoopback && uri.Port == 0))
                {
                    int port = Served.Count > 0 ? Served.Keys.First() : ServeFreePort();
                    string path = string.IsNullOrEmpty(url) ? "/fcm/" : new Uri(url).AbsolutePath;
                    System.Environment.SetEnvironmentVariable(Variable, "http://127.0.0.1:" + port + path);
                    return;
                }
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Scheme == "http" && uri.IsLoopback && !Served.ContainsKey(uri.Port)
                    && DateTime.UtcNow >= _nextAttempt && !TryServe(uri.Host, uri.Port))
                {
                    // Another process serves the port: try again later, in case it ends.
                    _nextAttempt = DateTime.UtcNow.AddSeconds(1);
                }
            }
        }

        private static int ServeFreePort()
        {
            for (int attempt = 0; attempt < 20; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                if (TryServe("127.0.0.1", port))
                {
                    return port;
                }
            }
            throw new InvalidOperationException("The Firebase stand-in found no free loopback port for the FCM endpoint");
        }

        private static bool TryServe(string host, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + host + ":" + port + "/");
            try
            {
                listener.Start();
            }
            catch (Exception)
            {
                listener.Close();
                return false;
            }
            Served[port] = listener;
            var thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "FCM endpoint " + port };
            thread.Start();
            return true;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            int status;
            string answer;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string topic;
                Dictionary<string, string> data;
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/send"))
                {
                    status = 404;
                    answer = "{\"error\":\"NotFound\"}";
                }
                else if (!TopicRelay.Parse(body, out topic, out data))
                {
                    status = 400;
                    answer = "{\"error\":\"InvalidRegistration\"}";
                }
                else
                {
                    TopicRelay.Store(body);
                    status = 200;
                    answer = "{\"message_id\":" + Interlocked.Increment(ref _messageId) + "}";
                }
            }
            catch (Exception e)
            {
                status = 500;
                answer = "{\"error\":\"" + e.GetType().Name + "\"}";
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
