/*
 * Sets up, before any test runs, the ground the test classes share: a temporary HOME folder, the
 * app's string table and an HttpListener on a free loopback port that serves byte arrays from
 * Routes and logs each request. The module initializer fills the table in two passes, first
 * finding each string accessor's slot and then clearing the table and writing the values the tests
 * need through Set. Tests change Routes and table entries while running, so the assembly attribute
 * turns off parallel tests. Sealed and Keys build responses in the form the app decrypts, and Wait
 * pumps the UI queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Everywhere2;
using StringData;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// The tests' own string table, loopback server and folder, set up before any type of the app
    /// reads a hidden string.
    /// </summary>
    static class Fixture {
        /// <summary>
        /// A fresh folder under the system temp directory, removed at process exit.
        /// </summary>
        public static readonly string Folder = Directory.CreateTempSubdirectory("everywhere2-").FullName;
        public static readonly int Port = FreePort();
        public static readonly string Base = "http://127.0.0.1:" + Port + "/";
        public static readonly ConcurrentDictionary<string, byte[]> Routes = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// Each request's path and headers, in arrival order, for tests that check what was asked
        /// for.
        /// </summary>
        public static readonly ConcurrentQueue<(string Path, NameValueCollection Headers)> Requests = new ConcurrentQueue<(string, NameValueCollection)>();
        /// <summary>
        /// Maps an accessor's method name to its slot in StringTable.cache.
        /// </summary>
        private static readonly Dictionary<string, int> index = new Dictionary<string, int>();

        /// <summary>
        /// A module initializer runs before other code in this assembly uses the app's types, so
        /// the table is ready before they read from it.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize() {
            // Files the app and tests write under HOME go into Folder instead of the user's home.
            Environment.SetEnvironmentVariable("HOME", Folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Folder, true);
            // Each accessor is found by reading it once from a table that holds every entry's own index.
            StringTable.cache = Enumerable.Range(0, 1000).Select(i => i.ToString()).ToArray();
            foreach (Type type in new[] { typeof(Texts), typeof(Everywhere2.Strings), typeof(FenleVan.Strings) }) {
                // Only string-returning members declared on the type itself; instance ones are
                // called on a new instance, which needs a parameterless constructor.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Where(m => m.ReturnType == typeof(string))) {
                    // While cache[i] is "i", each accessor returns its own slot as text, e.g. "17"
                    // for slot 17; the probe table covers slots 0 to 999.
                    index[method.Name] = int.Parse((string)method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), null));
                }
            }
            // Sized to the highest slot plus one and filled with empty strings, so any entry not
            // Set reads as empty.
            StringTable.cache = new string[index.Values.Max() + 1];
            Array.Fill(StringTable.cache, string.Empty);
            // Names are the accessors' names as they stand, each followed by its value.
            Set("쫻", "3", "BridgeIndex", "2", "SettingsSource", "쬜쫧", "쬒쫱", "settings", "쬒쬶", "쬜쬶", "ScheduleSource", "쬜쬾", "쬒쬅", "쬜쬅",
                "FolderSource", "쬜쬹", "쫽", "쬜쫲", "쬮", "쬜쫝", "PartOffset", "2", "AcceptedIdentity", "known-id", "쫠", "0",
                "FieldSeparator", "|", "ValueSeparator", ",", "SectionSeparator", "$", "EntrySeparator", ",",
                "GroupsFile", "groups.txt", "LabelsFile", "labels.txt", "LinksFile", "links.txt", "NumberSuffix", "h",
                "TwoLetterText", "two", "ThreeLetterText", "three", "Marker", "~", "TextPrefix", "News: ", "TextSeparator", " / ",
                "Part1", "first", "Part2", "second");
            Set("Agent", "TestAgent", "HeaderName", "X-App", "ErrorBody", "failed", "ItemStyle", "#202020", "Prefix", "OK:", "RunKey", "0",
                "Separator", "/", "Value1", "v1", "Value2", "header-value", "ServerIndexFile", "server.idx", "ModuleName", "BridgeModule",
                "TypeName", "BridgeType", "NativeLibrary", Path.Combine(AppContext.BaseDirectory, "libbridge.so"), "CreateFunction", "bridge_create",
                "ComputeFunction", "bridge_compute", "DecodeFunction", "bridge_decode", "FreeFunction", "bridge_free",
                "SettingsFailedMessage", "settings failed", "RejectedMessage", "rejected", "ScheduleFailedMessage", "schedule failed");
            // Server1 to Server5 point at "s1/" to "s5/" under Base, which the server rotation
            // test relies on.
            for (int i = 1; i <= 5; i++) {
                Set("Server" + i, Base + "s" + i + "/");
            }
            // The last call maps the first to-be file names URLs and separators; the urlValue is
            // host and port of the loopback server.
            Set("baseAddress", Base, "streamSuffix", ".m3u8", "streamScheme", "https://", "tempFile", "part.tmp", "chunkName", "partA",
                "sourceIndex", "3", "sourceName", "쬜쬅", "recordSeparator", "\n", "fieldSeparator", ",", "urlPlaceholder", "{host}",
                "urlValue", "127.0.0.1:" + Port, "listDir", "lists", "pathSeparator", "/", "entryPrefix", "/", "entrySuffix", "/",
                "cachePrefix", "cache/", "separator", "/", "outputPrefix", "", "videoExtension", ".mp4", "userAgent", "User-Agent");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Base);
            listener.Start();
            // A background thread so the endless accept loop does not keep the process alive.
            new System.Threading.Thread(() => Serve(listener)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Takes name-value pairs; an odd count throws IndexOutOfRangeException and an unknown name
        /// throws KeyNotFoundException.
        /// </summary>
        public static void Set(params string[] pairs) {
            for (int i = 0; i < pairs.Length; i += 2) {
                StringTable.cache[index[pairs[i]]] = pairs[i + 1];
            }
        }

        private static int FreePort() {
            // Port 0 lets the OS choose a free port, which is read and released for the
            // HttpListener to bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Answers each request with the route named by the last part of its path, or 404. A route
        /// whose name ends in "chunked" is sent without a length.
        /// </summary>
        private static void Serve(HttpListener listener) {
            // Requests are handled one at a time on this thread, for the life of the process.
            while (true) {
                HttpListenerContext context = listener.GetContext();
                // "/v/full/0full" gives "0full"; a path ending in "/" gives "s1/"-style names.
                string name = context.Request.Url.Segments.Last();
                // Logged before the lookup, so requests that get 404 are recorded too.
                Requests.Enqueue((context.Request.Url.AbsolutePath, context.Request.Headers));
                if (Routes.TryGetValue(name, out byte[] body)) {
                    context.Response.SendChunked = name.EndsWith("chunked");
                    if (!context.Response.SendChunked) {
                        context.Response.ContentLength64 = body.Length;
                    }
                    context.Response.OutputStream.Write(body);
                } else {
                    context.Response.StatusCode = 404;
                }
                // Close sends the response and ends it, so the client sees the body end even
                // without a length.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Encrypts a response as the app's servers do, with the keys that a fresh native bridge gives.
        /// </summary>
        public static byte[] Sealed(string payload) {
            // Same AES as the app expects: key SHA-256 of keys 0 and 1 joined (32 bytes), IV MD5
            // of keys 2 and 3 (16 bytes), plaintext prefixed with "OK:", result as base64 text.
            string[] keys = Keys();
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(keys[0] + keys[1]));
            byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes("OK:" + payload), MD5.HashData(Encoding.UTF8.GetBytes(keys[2] + keys[3])));
            return Encoding.UTF8.GetBytes(Convert.ToBase64String(data));
        }

        public static string[] Keys() {
            // Decode fills three 64-character builders and returns a pointer to a native ANSI
            // string.
            StringBuilder second = new StringBuilder(64), third = new StringBuilder(64), fourth = new StringBuilder(64);
            using NativeBridge bridge = new NativeBridge();
            // "v1" matches the Value1 table entry appended to the first key.
            return new[] { Marshal.PtrToStringAnsi((IntPtr)bridge.Decode(second, third, fourth)) + "v1", second.ToString(), third.ToString(), fourth.ToString() };
        }

        /// <summary>
        /// Runs the UI queue until the condition holds or ten seconds pass.
        /// </summary>
        public static bool Wait(Func<bool> done) {
            Stopwatch clock = Stopwatch.StartNew();
            // Drain runs queued UI posts on this thread between checks, 10 ms apart.
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(10)) {
                Android.OS.Looper.Drain();
                System.Threading.Thread.Sleep(10);
            }
            // Checks once more, so true only if the condition holds at the end.
            return done();
        }
    }
}
