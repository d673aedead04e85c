// Stand-in for the Android host (Android.*, Java.*, AndroidX.*), which these machines lack: only the
// members that the app calls. Views are plain objects built from the app's layout XML, the UI thread
// is a queue that the host drains, and Java threads run on .NET threads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Android.Runtime {
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef }
}

namespace Java.Lang {
    public class Object : IDisposable {
        public Object() {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) {
        }

        public void Dispose() {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) {
        }
    }

    public class Thread : Object {
        private static int running;
        private readonly Action action;

        public Thread() {
        }

        public Thread(Action action) {
            this.action = action;
        }

        /// <summary>True while any started thread has not finished.</summary>
        public static bool Busy => Volatile.Read(ref running) > 0;

        /// <summary>
        /// Each call starts a new .NET thread and raises the Busy count; Java throws
        /// IllegalThreadStateException on a second Start of the same thread, and this stub does
        /// not.
        /// </summary>
        public void Start() {
            Interlocked.Increment(ref running);
            new System.Threading.Thread(() => {
                try {
                    Run();
                }
                finally {
                    Interlocked.Decrement(ref running);
                }
            }) { IsBackground = true }.Start();
        }

        public virtual void Run() {
            action?.Invoke();
        }
    }
}

namespace Java.IO {
    public class IOException : Exception {
        public IOException(string message) : base(message) {
        }
    }

    public class OutputStream : Java.Lang.Object {
        protected Stream stream;

        public void Write(byte[] buffer, int offset, int count) {
            stream.Write(buffer, offset, count);
        }

        public void Close() {
            stream.Close();
        }

        protected override void Dispose(bool disposing) {
            stream.Dispose();
        }
    }

    public class FileOutputStream : OutputStream {
        public FileOutputStream(string path) {
            stream = new FileStream(path, FileMode.Create, FileAccess.Write);
        }
    }
}

namespace Java.Net {
    public class URL : Java.Lang.Object {
        private readonly System.Uri uri;

        public URL(string spec) {
            uri = new System.Uri(spec);
        }
    }
}

namespace Java.Util.Concurrent {
    public sealed class TimeUnit {
        public static readonly TimeUnit Seconds = new TimeUnit(1000);
        private readonly long millis;

        private TimeUnit(long millis) {
            this.millis = millis;
        }

        public long ToMillis(long duration) {
            return duration * millis;
        }
    }
}

namespace Android.Media {
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class Namespace {
    }
}

namespace Android.Net.Http {
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class Namespace {
    }
}

namespace Android.Net {
    public class Uri : Java.Lang.Object {
        private readonly System.Uri uri;
        private readonly string text;

        private Uri(string text) {
            this.text = text;
            uri = new System.Uri(text);
        }

        public static Uri Parse(string text) {
            return new Uri(text);
        }

        public string Host => uri.Host;

        public override string ToString() {
            return text;
        }
    }
}

namespace Android.OS {
    public class Bundle : Java.Lang.Object {
    }

    public class PowerManager {
        public class WakeLock : Java.Lang.Object {
        }
    }

    /// <summary>The UI thread's queue: anything posted runs when the host drains it.</summary>
    public static class Looper {
        private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        public static void Post(Action action) {
            queue.Enqueue(action);
        }

        /// <summary>Runs what is queued, including what those actions post; returns how many ran.</summary>
        public static int Drain() {
            int count = 0;
            while (queue.TryDequeue(out Action action)) {
                action();
                count++;
            }
            return count;
        }
    }
}

namespace Android.Content.Res {
    public class AssetManager : Java.Lang.Object {
        public Stream Open(string fileName) {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}

namespace Android.Content {
    public class Context : Java.Lang.Object {
        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        public string PackageName => (string)Resources.Manifest.Root.Attribute("package");
    }

    /// <summary>The app's bundled files: its manifest and its resource ids and layouts.</summary>
    internal static class Resources {
        private static readonly string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static readonly XDocument Manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));
        private static readonly Dictionary<string, int> ids = XDocument.Load(Path.Combine(folder, "values", "public.xml")).Root.Elements("public")
            .ToDictionary(e => (string)e.Attribute("type") + "/" + (string)e.Attribute("name"), e => Convert.ToInt32((string)e.Attribute("id"), 16));

        public static int Id(string type, string name) {
            return ids.TryGetValue(type + "/" + name, out int id) ? id : -1;
        }

        public static XElement Layout(int id) {
            string name = ids.First(pair => pair.Value == id && pair.Key.StartsWith("layout/")).Key.Substring(7);
            return XDocument.Load(Path.Combine(folder, "layout", name + ".xml")).Root;
        }
    }
}

namespace Android.App {
    public class Activity : Android.Content.Context {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>
        /// Always false in this stub, so MainActivity.SkipLoading never skips; on Android it turns
        /// true once the activity is finishing.
        /// </summary>
        public bool IsFinishing => false;

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) {
        }

        /// <summary>What the host does to start the activity.</summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState) {
            OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Adds the inflated layout to DecorView, so a second call keeps the first layout too;
        /// Android replaces the content view instead.
        /// </summary>
        public void SetContentView(int layoutResID) {
            Window.DecorView.AddView(Android.Views.LayoutInflater.From(this).Inflate(layoutResID, null));
        }

        public T FindViewById<T>(int id) where T : Android.Views.View {
            return Window.DecorView.FindViewById<T>(id);
        }

        /// <summary>
        /// Always queues until Looper.Drain, even when called from the UI thread; Android runs the
        /// action at once in that case.
        /// </summary>
        public void RunOnUiThread(Action action) {
            Android.OS.Looper.Post(action);
        }
    }
}

namespace Android.Graphics {
    public struct Color {
        public int Argb;

        /// <summary>
        /// Only hex is read, with or without '#'; Android also takes colour names such as red and
        /// throws for other text that lacks '#'.
        /// </summary>
        public static Color ParseColor(string text) {
            uint value = Convert.ToUInt32(text.TrimStart('#'), 16);
            return new Color { Argb = (int)(text.Length == 7 ? value | 0xFF000000 : value) };
        }
    }
}

namespace Android.Views {
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object {
        public int Id { get; set; } = -1;

        public object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public Android.Graphics.Color? Background { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color) {
            Background = color;
        }

        public T FindViewById<T>(int id) where T : View {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id) {
            return Find(view => view.Id == id);
        }

        public View FindViewWithTag(object tag) {
            return Find(view => Equals(view.Tag, tag));
        }

        internal virtual View Find(Func<View, bool> match) {
            return match(this) ? this : null;
        }
    }

    public class ViewGroup : View {
        private readonly List<View> children = new List<View>();

        public int ChildCount => children.Count;

        public View GetChildAt(int index) {
            return children[index];
        }

        public void AddView(View child) {
            children.Add(child);
        }

        public void RemoveAllViews() {
            children.Clear();
        }

        internal override View Find(Func<View, bool> match) {
            return base.Find(match) ?? children.Select(child => child.Find(match)).FirstOrDefault(found => found != null);
        }
    }

    public class Window : Java.Lang.Object {
        public ViewGroup DecorView { get; } = new Android.Widget.FrameLayout();

        /// <summary>The system bars that are hidden, as WindowInsetsCompat.Type bits.</summary>
        public int HiddenBars { get; set; }

        public int BarsBehavior { get; set; }
    }

    /// <summary>Builds views from the app's layout XML: element names are widget or full class names.</summary>
    public class LayoutInflater {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public static LayoutInflater From(Android.Content.Context context) {
            return new LayoutInflater();
        }

        public View Inflate(int resource, ViewGroup root) {
            View view = Create(Android.Content.Resources.Layout(resource));
            root?.AddView(view);
            return view;
        }

        private static View Create(XElement element) {
            string name = element.Name.LocalName;
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(name.Contains('.') ? name : "Android.Widget." + name, false, true)).First(found => found != null);
            View view = (View)Activator.CreateInstance(type);
            string id = (string)element.Attribute(android + "id");
            if (id != null) {
                view.Id = Android.Content.Resources.Id("id", id.Substring(id.IndexOf('/') + 1));
            }
            view.Tag = (string)element.Attribute(android + "tag");
            // Only gone is read; invisible in the layout is ignored here, while Android honours
            // it.
            if (string.Equals((string)element.Attribute(android + "visibility"), "gone")) {
                view.Visibility = ViewStates.Gone;
            }
            if (view is Android.Widget.TextView text) {
                text.Text = (string)element.Attribute(android + "text");
            }
            foreach (XElement child in element.Elements()) {
                ((ViewGroup)view).AddView(Create(child));
            }
            return view;
        }
    }
}

namespace Android.Widget {
    public class FrameLayout : Android.Views.ViewGroup {
    }

    public class LinearLayout : Android.Views.ViewGroup {
    }

    public class TextView : Android.Views.View {
        public string Text { get; set; }
    }

    public class ImageView : Android.Views.View {
        /// <summary>The address that the image was asked from.</summary>
        public string Source { get; set; }

        /// <summary>The image's bytes once they are loaded.</summary>
        public byte[] Image { get; set; }
    }

    public abstract class BaseAdapter : Java.Lang.Object {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent);
    }

    /// <summary>A list that shows every item of its adapter.</summary>
    public class AdapterView : Android.Views.ViewGroup {
        private BaseAdapter adapter;

        public class ItemClickEventArgs : EventArgs {
            public int Position { get; set; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter {
            get {
                return adapter;
            }
            set {
                // Builds a view for every item at once and throws on a null adapter; Android's
                // list views build only the rows in sight and accept null.
                adapter = value;
                RemoveAllViews();
                for (int i = 0; i < adapter.Count; i++) {
                    AddView(adapter.GetView(i, null, this));
                }
            }
        }

        public bool PerformItemClick(Android.Views.View view, int position, long id) {
            ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position });
            return ItemClick != null;
        }
    }

    public class ListView : AdapterView {
    }

    public class GridView : AdapterView {
    }
}

namespace AndroidX.Core.View {
    public static class WindowCompat {
        public static WindowInsetsControllerCompat GetInsetsController(Android.Views.Window window, Android.Views.View view) {
            // The view argument is ignored here; the returned controller only records behaviour
            // and hidden bars on the Window.
            return new WindowInsetsControllerCompat(window);
        }
    }

    public class WindowInsetsControllerCompat {
        public const int BehaviorShowTransientBarsBySwipe = 2;
        private readonly Android.Views.Window window;

        public WindowInsetsControllerCompat(Android.Views.Window window) {
            this.window = window;
        }

        public int SystemBarsBehavior {
            get {
                return window.BarsBehavior;
            }
            set {
                window.BarsBehavior = value;
            }
        }

        public void Hide(int types) {
            window.HiddenBars |= types;
        }
    }

    public class WindowInsetsCompat {
        public static class Type {
            public static int StatusBars() {
                return 1;
            }

            public static int NavigationBars() {
                return 2;
            }
        }
    }
}
