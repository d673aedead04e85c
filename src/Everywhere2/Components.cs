/*
 * Supports a media-playing Android client: a channel model and two list adapters feed the UI, and
 * ExoPlayer fetches media through PlayerDataSource, which a factory creates anew for each request
 * and which forwards opening, reading and closing to one DataSource built on a shared OkHttp
 * client. HeaderInterceptor stamps one fixed header on each outgoing OkHttp request. Config picks
 * one of five servers per process and moves to the next one on each launch by way of an index
 * file, and Registry resolves callbacks by their position in a key list. NativeBridge emits
 * P/Invoke stubs at runtime, creates a native handle, and passes that handle to each later native
 * call. Worker runs jobs on Java threads, and the player listeners resume playback after errors
 * and hide the system bars.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Square.OkHttp3;
using FenleVan;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Everywhere2 {

    /// <summary>
    /// An HttpRequestMessage that also carries the MainActivity that issued it, so code handling
    /// the request can reach back to that activity.
    /// </summary>
    public class ActivityRequestMessage : HttpRequestMessage {
        public MainActivity Owner;
        public ActivityRequestMessage(MainActivity owner, HttpMethod method, string url) : base(method, url) {
            Owner = owner;
        }
    }
    /// <summary>
    /// Thin wrappers over the matching string methods, with the same exceptions: Cut throws
    /// ArgumentOutOfRangeException for a start or length outside the text, and ToInt throws on
    /// non-numeric or overflowing input.
    /// </summary>
    public static class StringExtensions {
        public static string Cut(this string text, int start) {
            return text.Substring(start);
        }

        public static string Cut(this string text, int start, int length) {
            return text.Substring(start, length);
        }

        /// <summary>
        /// IndexOf(string) compares using the current culture and returns -1 when the value is
        /// absent.
        /// </summary>
        public static int Find(this string text, string value) {
            return text.IndexOf(value);
        }

        public static int Find(this string text, string value, int start) {
            return text.IndexOf(value, start);
        }

        public static int ToInt(this string text) {
            return int.Parse(text);
        }
    }

    /// <summary>
    /// Both tables are static and null until assigned, so they must be filled before any lookup. A
    /// position (any object whose text parses as an int) selects a key from Keys, and that key then
    /// selects a stored delegate from Entries.
    /// </summary>
    public class Registry {
        public static Dictionary<string, object> Entries;
        public static List<string> Keys;
        /// <summary>
        /// Takes the text of index, so both 3 and "3" give Keys[3]; a non-numeric value throws in
        /// ToInt and an out-of-range one throws in the list indexer.
        /// </summary>
        public static string KeyAt(object index) {
            return Keys[StringExtensions.ToInt(index.ToString())];
        }

        /// <summary>
        /// Resolves the key whose position is given by RunKey, then casts the stored entry to
        /// Action&lt;Payload&gt; and invokes it with value wrapped in a Payload; an entry of
        /// another type throws InvalidCastException.
        /// </summary>
        public static void Run(object value) {
            ((Action<Payload>)Get(KeyAt(Strings.Instance.RunKey()))).Invoke(new Payload(value));
        }

        public static object Get(object key) {
            return Entries[key.ToString()];
        }

        /// <summary>
        /// The as cast yields null when the entry is not a Func&lt;object&gt;, so Invoke then
        /// throws NullReferenceException rather than InvalidCastException.
        /// </summary>
        public static object Call(object index) {
            return (Get(KeyAt(index)) as Func<object>).Invoke();
        }
    }
    /// <summary>
    /// The HTTP data source that ExoPlayer sees. It holds no transfer state itself, and each read,
    /// open, close, listener and response query is forwarded to the single DataSource created in
    /// the constructor.
    /// </summary>
    public class PlayerDataSource : Java.Lang.Object, Com.Google.Android.Exoplayer2.Upstream.IHttpDataSource {
        private DataSource source;

        private MainActivity activity;

        private OkHttpClient client;

        private bool opened;
        /// <summary>
        /// Handle-based constructor that the Java binding layer needs to wrap an existing Java
        /// peer; it leaves source unset.
        /// </summary>
        public PlayerDataSource(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) {
        }
        /// <summary>
        /// All transfers go through one DataSource built on the shared client.
        /// </summary>
        public PlayerDataSource(MainActivity activity, OkHttpClient client) {
            this.client = client;
            this.activity = activity;
            source = new DataSource(true, this.client, this.activity);
        }
        public void SetRequestProperty(string name, string value) {
        }

        public void SetHeader(string name, string value) {
        }

        public void Close() {
            source.Close();
        }

        /// <summary>
        /// Returns whatever DataSource.Open reports for the spec, which ExoPlayer reads as the
        /// number of bytes that can be read.
        /// </summary>
        public long Open(Com.Google.Android.Exoplayer2.Upstream.DataSpec dataSpec) {
            return source.Open(dataSpec);
        }

        public int Read(byte[] buffer, int offset, int length) {
            return source.Read(buffer, offset, length);
        }

        public void ClearAllRequestProperties() {
        }
        public void ClearRequestProperty(string name) {
        }
        public void AddTransferListener(Com.Google.Android.Exoplayer2.Upstream.ITransferListener listener) {
            source.AddListener(listener);
        }

        public System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<string>> ResponseHeaders {
            get {
                return source.getResponseHeaders();
            }
        }

        public Android.Net.Uri Uri {
            get {
                return source.Uri;
            }
        }

        public int ResponseCode {
            get {
                return source.ResponseCode;
            }
        }
    }
    /// <summary>
    /// An OkHttp interceptor that sets one header on every request passing through the client.
    /// </summary>
    class HeaderInterceptor : Java.Lang.Object, IInterceptor {
        private string value;
        public HeaderInterceptor(string value) {
            this.value = value;
        }

        public Response Intercept(IInterceptorChain chain) {
            try {
                // Header() replaces any existing header of the same name rather than adding a
                // second one, so the value is sent exactly once.
                Request request = chain.Request().NewBuilder().Header(Strings.Instance.HeaderName(), value).Build();
                return chain.Proceed(request);
            }
            catch (Exception) {
                // Any failure while building or proceeding is turned into a synthetic HTTP/1.1
                // response with code 999, a body and no media type, so the caller receives a
                // response instead of an exception.
                return new Response.Builder().Request(chain.Request()).Protocol(Protocol.Http11).Code(999).Message(Strings.Instance.Blank()).Body(ResponseBody.Create(null, Strings.Instance.ErrorBody())).Build();
            }
        }
    }
    /// <summary>
    /// ExoPlayer asks this factory for a data source per load; the request properties argument is
    /// not passed on, and each source shares the one client and activity.
    /// </summary>
    public class PlayerDataSourceFactory : Com.Google.Android.Exoplayer2.Upstream.IHttpDataSource.BaseFactory {
        private MainActivity activity;

        private OkHttpClient client;
        public PlayerDataSourceFactory(MainActivity activity, OkHttpClient client) {
            this.activity = activity;
            this.client = client;
        }

        protected override Com.Google.Android.Exoplayer2.Upstream.IHttpDataSource CreateDataSourceInternal(Com.Google.Android.Exoplayer2.Upstream.IHttpDataSource.RequestProperties properties) {
            return new PlayerDataSource(activity, client);
        }
    }
    public class Job {
        public virtual void Execute() {
        }
    }

    /// <summary>
    /// A Java thread that runs either a supplied job object or its own Execute override, chosen
    /// when Run starts.
    /// </summary>
    public class Worker : Java.Lang.Thread {
        private object job;
        [Tag]
        public static void Launch(object job) {
            new Worker(job).Begin();
        }

        public Worker() {
        }

        public Worker(object job) {
            this.job = job;
        }

        public virtual void Execute() {
        }

        public virtual void Prepare() {
        }

        public virtual void Finish() {
        }

        public virtual void Begin() {
            Start();
        }

        /// <summary>
        /// A null job means the subclass's own Execute runs. Every exception is swallowed, so a
        /// failing job simply ends the thread with no report; a non-null job that is not a Job
        /// fails the cast and is swallowed the same way.
        /// </summary>
        public override void Run() {
            try {
                if (job == null) {
                    this.Execute();
                } else {
                    (job as Job).Execute();
                }
            }
            catch (Exception) {
            }
        }
    }
    /// <summary>
    /// Describes one native function signature and emits it as a static P/Invoke stub onto a type
    /// being built.
    /// </summary>
    public class NativeMethod {
        public string Name;
        public Type ReturnType;
        public Type[] ParameterTypes;
        public NativeMethod(string name, Type returnType, Type[] parameterTypes) {
            Name = name;
            ReturnType = returnType;
            ParameterTypes = parameterTypes;
        }

        public void Define(System.Reflection.Emit.TypeBuilder builder) {
            // FamANDAssem (2) combined with Family (4) gives access value 6, which is Public, so
            // the stub can be found and called from outside the type; PinvokeImpl marks the body
            // as living in the native library.
            System.Reflection.MethodAttributes attributes = System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.Static | System.Reflection.MethodAttributes.PinvokeImpl;
            string library = Strings.Instance.NativeLibrary();
            // Each stub uses the cdecl convention and marshals string buffers as ANSI, so the
            // native side must export functions with matching names and cdecl signatures.
            System.Reflection.Emit.MethodBuilder method = builder.DefinePInvokeMethod(Name, library, attributes, System.Reflection.CallingConventions.Standard, ReturnType, ParameterTypes, System.Runtime.InteropServices.CallingConvention.Cdecl, System.Runtime.InteropServices.CharSet.Ansi);
            // PreserveSig makes the native return value come back unchanged instead of being read
            // as an HRESULT and turned into an exception.
            method.SetImplementationFlags(method.GetMethodImplementationFlags() | System.Reflection.MethodImplAttributes.PreserveSig);
        }
    }
    /// <summary>
    /// Owns one native handle for its whole lifetime. The constructor builds the stub type and
    /// calls the create function, and each later call passes that handle as the first argument;
    /// Dispose releases it through the free function.
    /// </summary>
    public class NativeBridge : IDisposable {
        private Type bridgeType;
        private object handle;
        public NativeBridge() {
            this.Initialize();
        }

        /// <summary>
        /// The native function takes the handle and two doubles and returns a double, which is
        /// converted to its string form here.
        /// </summary>
        public string Compute(object first, object second) {
            if (bridgeType == null) {
                bridgeType = BuildType();
            }
            return Helper.Invoke(Helper.FindMethod(bridgeType, Strings.Instance.ComputeFunction()), null, new object[] { handle, first, second }).ToString();
        }

        /// <summary>
        /// Passes the handle and three StringBuilder buffers, which the native code can write into,
        /// and returns the native pointer-sized result boxed as an object.
        /// </summary>
        public object Decode(object first, object second, object third) {
            if (bridgeType == null) {
                bridgeType = BuildType();
            }
            return Helper.Invoke(Helper.FindMethod(bridgeType, Strings.Instance.DecodeFunction()), null, new object[] { handle, first, second, third });
        }

        /// <summary>
        /// Must run before Compute, Decode or Dispose, because only this method obtains the handle
        /// they pass to native code; the create function takes no arguments.
        /// </summary>
        public void Initialize() {
            bridgeType = BuildType();
            handle = Helper.FindMethod(bridgeType, Strings.Instance.CreateFunction()).Invoke(null, null);
        }

        /// <summary>
        /// Calls the free function only when a handle was obtained, and swallows any failure so
        /// disposal itself never throws.
        /// </summary>
        public void Dispose() {
            try {
                if (handle != null) {
                    if (bridgeType == null) {
                        bridgeType = BuildType();
                    }
                    Helper.Invoke(Helper.FindMethod(bridgeType, Strings.Instance.FreeFunction()), null, new object[] { handle });
                }
            }
            catch (Exception) {
            }
        }
        public static Type HandleType() {
            return typeof(NativeHandle);
        }
        public static Type BufferType() {
            return typeof(System.Text.StringBuilder);
        }
        public static Type PointerType() {
            return typeof(nint);
        }
        public static Type NumberType() {
            return typeof(double);
        }
        /// <summary>
        /// Builds a fresh run-only dynamic assembly on each call, named after the app's assembly,
        /// and defines the four stubs on a single public type. Each method's name is used both as
        /// the native entry point and as the name later looked up with FindMethod, so the two must
        /// match.
        /// </summary>
        private static Type BuildType() {
            System.Reflection.Emit.AssemblyBuilder assembly = System.Reflection.Emit.AssemblyBuilder.DefineDynamicAssembly(typeof(MainActivity).Assembly.GetName(), System.Reflection.Emit.AssemblyBuilderAccess.Run);
            System.Reflection.Emit.TypeBuilder builder = assembly.DefineDynamicModule(Strings.Instance.ModuleName()).DefineType(Strings.Instance.TypeName(), System.Reflection.TypeAttributes.Public);
            Helper.ForEach(new NativeMethod[4] {
                new (Strings.Instance.ComputeFunction(), NumberType(), new Type[3] { HandleType(), NumberType(), NumberType() }),
                new (Strings.Instance.DecodeFunction(), PointerType(), new Type[4] { HandleType(), BufferType(), BufferType(), BufferType() }),
                new (Strings.Instance.FreeFunction(), typeof(void), new Type[1] { HandleType() }),
                new (Strings.Instance.CreateFunction(), HandleType(), Type.EmptyTypes)
            }, method => method.Define(builder));
            return builder.CreateType();
        }
    }

    public static class Config {
        /// <summary>
        /// Computed once per process and then cached in currentServer. On first use it reads the
        /// previous index from the file, advances it by one and wraps modulo the list size: with
        /// five servers, a stored 4 gives (4 + 1) % 5 = 0. A missing file gives index 0, and either
        /// way the new index is saved for the next launch.
        /// </summary>
        public static string Server() {
            int index = 0;
            if (string.IsNullOrEmpty(currentServer)) {
                try {
                    string path = Helper.LocalPath(Strings.Instance.ServerIndexFile());
                    if (System.IO.File.Exists(path)) {
                        index = (StringExtensions.ToInt(System.IO.File.ReadAllText(path)) + 1) % servers.Count;
                    }
                    Helper.Save(index, path);
                }
                catch (Exception) {
                }
                currentServer = servers[index];
            }
            return currentServer;
        }
        [Tag("TextView1")]
        public static string Label1 = Strings.Instance.Label1();

        [Tag("TextView2")]
        public static string Label2 = Strings.Instance.Label2();

        [Tag("TextView3")]
        public static string Label3 = Strings.Instance.Label3();

        [Tag("TextView4")]
        public static string Label4 = Strings.Instance.Label4();

        [Tag("TextView5")]
        public static string Label5 = Strings.Instance.Label5();

        [Tag("TextView6")]
        public static string Label6 = Strings.Instance.Label6();

        [Tag("TextView7")]
        public static string Label7 = Strings.Instance.Label7();

        [Tag("TextView8")]
        public static string Label8 = Strings.Instance.Label8();

        [Tag("TextView9")]
        public static string Label9 = Strings.Instance.Label9();

        [Tag("TextView10")]
        public static string Label10 = AppInfo.Code.ToString();

        public static string Value1 = Strings.Instance.Value1();

        public static string Value2 = Strings.Instance.Value2();

        public static string Separator = Strings.Instance.Separator();

        public static string Prefix = Strings.Instance.Prefix();

        /// <summary>
        /// Static initializers run in declaration order, so this line must stay below Prefix;
        /// placed above it, Prefix would still be null and reading Length would throw.
        /// </summary>
        public static int PrefixLength = Prefix.Length;

        public static bool Ready = false;

        public static string Agent = Strings.Instance.Agent();

        private static string currentServer = Strings.Instance.Blank();

        /// <summary>
        /// The rotation in Server() depends on this list's count, so adding or removing entries
        /// changes the modulo and the saved index.
        /// </summary>
        private static List<string> servers = new List<string> { Strings.Instance.Server1(), Strings.Instance.Server2(), Strings.Instance.Server3(), Strings.Instance.Server4(), Strings.Instance.Server5() };
    }

    /// <summary>
    /// One channel entry. It can be rebuilt from the text form produced by ToString, whose field
    /// order Id, Name, Index, Link, Image matches the parse order.
    /// </summary>
    public class Channel : Java.Lang.Object {
        private const char Delimiter = '/';
        public string Id;
        public string Name;
        public string Image;
        public string Link;
        /// <summary>
        /// Stays -1 for channels made with the field constructor; only the text constructor sets
        /// it.
        /// </summary>
        public int Index = -1;
        public Channel(string id, string name, string image, string link, string[] extra = null) {
            Id = id;
            Link = link;
            Name = name;
            Image = image;
        }

        /// <summary>
        /// Splits on '/' and needs at least five parts: "7/News/3/l/i" gives Id "7", Name "News",
        /// Index 3, Link "l", Image "i". Fewer parts throw IndexOutOfRangeException, and a
        /// non-numeric third part throws FormatException.
        /// </summary>
        public Channel(string text) {
            string[] parts = text.Split(Delimiter);
            Id = parts[0];
            Name = parts[1];
            Index = int.Parse(parts[2]);
            Link = parts[3];
            Image = parts[4];
        }

        public override string ToString() {
            return Id + Strings.Instance.Separator() + Name + Strings.Instance.Separator() + Index.ToString() + Strings.Instance.Separator() + Link + Strings.Instance.Separator() + Image;
        }
    }
    /// <summary>
    /// Grid variant that uses its own item layout and skips the Decorate styling the base adapter
    /// applies.
    /// </summary>
    public class GridChannelAdapter : ChannelAdapter {
        public GridChannelAdapter(MainActivity activity, List<Channel> items) : base(activity, items) {
        }

        /// <summary>
        /// Inflates a new view on every call and ignores convertView; binding errors are swallowed,
        /// so an unbound view is still returned.
        /// </summary>
        public override Android.Views.View GetView(int position, Android.Views.View? convertView, Android.Views.ViewGroup? parent) {
            View view = inflater.Inflate(2131558449, null);
            try {
                view.FindViewById<TextView>(2131361862).Text = Items()[position].Name;
                // Picasso loads the image asynchronously into the view, so the cell can appear
                // before its picture.
                activity.Picasso.Load(Items()[position].Image).Into(view.FindViewById<ImageView>(2131361813));
            }
            catch (System.Exception) {
            }
            return view;
        }
    }
    /// <summary>
    /// List adapter over a list it does not copy, so changes made to that list show up after the
    /// view is next refreshed.
    /// </summary>
    public class ChannelAdapter : BaseAdapter {
        protected LayoutInflater inflater;

        protected MainActivity activity;

        private readonly List<Channel> items;
        public ChannelAdapter(MainActivity activity, List<Channel> items) {
            this.items = items;
            inflater = LayoutInflater.From(activity);
            this.activity = activity;
        }

        public override int Count {
            get {
                return Items().Count;
            }
        }

        public List<Channel> Items() {
            return items;
        }

        public override Java.Lang.Object? GetItem(int position) {
            return Items()[position];
        }

        /// <summary>
        /// Every item reports id 0, so ids cannot tell items apart.
        /// </summary>
        public override long GetItemId(int position) {
            return 0L;
        }

        public override View? GetView(int position, View? convertView, ViewGroup? parent) {
            // A new view is inflated for each position instead of reusing convertView.
            View view = inflater.Inflate(2131558483, null);
            try {
                view.FindViewById<TextView>(2131361862).Text = Items()[position].Name;

                ImageView image = view.FindViewById<ImageView>(2131361813);

                activity.Picasso.Load(Items()[position].Image).Into(image);
            }
            catch (System.Exception) {
            }
            // Runs outside the try block, so the styling is applied even when binding the text or
            // image failed.
            MainActivity.Decorate(view.FindViewById(2131361955), Strings.Instance.ItemStyle());
            return view;
        }
    }
    /// <summary>
    /// When the player controls hide, also hides an overlay view group and switches the window to
    /// immersive mode.
    /// </summary>
    class ControlsVisibilityListener : Java.Lang.Object, Com.Google.Android.Exoplayer2.UI.StyledPlayerView.IControllerVisibilityListener {
        private MainActivity activity;
        public ControlsVisibilityListener(MainActivity activity) {
            this.activity = activity;
        }

        public void OnVisibilityChanged(int visibility) {
            // This branch runs whenever the controller hides. The system bars are hidden along
            // with it.
            if (visibility != (int)ViewStates.Visible) {
                activity.PlayerView.FindViewById<ViewGroup>(2131361828).Visibility = ViewStates.Gone;
                AndroidX.Core.View.WindowInsetsControllerCompat controller = AndroidX.Core.View.WindowCompat.GetInsetsController(activity.Window, activity.Window.DecorView);
                controller.Hide(AndroidX.Core.View.WindowInsetsCompat.Type.StatusBars());
                controller.Hide(AndroidX.Core.View.WindowInsetsCompat.Type.NavigationBars());
                // Lets the user swipe the bars back in briefly, after which they hide again on
                // their own.
                controller.SystemBarsBehavior = AndroidX.Core.View.WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
            }
        }
    }

    /// <summary>
    /// A player listener in which only error handling acts; the other callbacks do nothing.
    /// </summary>
    class PlayerErrorListener : Java.Lang.Object, Com.Google.Android.Exoplayer2.IPlayer.IListener {
        private Com.Google.Android.Exoplayer2.IExoPlayer player;
        private MainActivity activity;
        public PlayerErrorListener(Com.Google.Android.Exoplayer2.IExoPlayer player, MainActivity activity) {
            this.player = player;
            this.activity = activity;
        }

        public void OnAudioAttributesChanged(Com.Google.Android.Exoplayer2.Audio.AudioAttributes attributes) {
        }

        public void OnAudioSessionIdChanged(int sessionId) {
        }

        public void OnAvailableCommandsChanged(Com.Google.Android.Exoplayer2.IPlayer.Commands commands) {
        }

        public void OnCues(Com.Google.Android.Exoplayer2.Text.CueGroup cues) {
        }

        public void OnDeviceInfoChanged(Com.Google.Android.Exoplayer2.DeviceInfo info) {
        }

        public void OnDeviceVolumeChanged(int volume, bool muted) {
        }

        public void OnEvents(Com.Google.Android.Exoplayer2.IPlayer source, Com.Google.Android.Exoplayer2.IPlayer.Events events) {
        }

        public void OnIsLoadingChanged(bool loading) {
        }

        public void OnIsPlayingChanged(bool playing) {
        }

        public void OnLoadingChanged(bool loading) {
        }

        public void OnMaxSeekToPreviousPositionChanged(long position) {
        }

        public void OnMediaItemTransition(Com.Google.Android.Exoplayer2.MediaItem item, int reason) {
        }

        public void OnMediaMetadataChanged(Com.Google.Android.Exoplayer2.MediaMetadata metadata) {
        }

        public void OnMetadata(Com.Google.Android.Exoplayer2.Metadata.Metadata metadata) {
        }

        public void OnPlaybackParametersChanged(Com.Google.Android.Exoplayer2.PlaybackParameters parameters) {
        }

        public void OnPlaybackStateChanged(int state) {
        }

        public void OnPlaybackSuppressionReasonChanged(int reason) {
        }

        /// <summary>
        /// Picks a recovery per error code. A malformed manifest seeks to the default position and
        /// prepares again; a bad HTTP status prepares again at the current position; falling behind
        /// the live window seeks to the live default and then prepares. Any other error caps the
        /// track selection instead and does not prepare.
        /// </summary>
        public void OnPlayerError(Com.Google.Android.Exoplayer2.PlaybackException error) {
            if (error.ErrorCode == Com.Google.Android.Exoplayer2.PlaybackException.ErrorCodeParsingManifestMalformed) {
                player.SeekToDefaultPosition();
                player.Prepare();
            } else {
                bool prepare = true;
                if (error.ErrorCode != Com.Google.Android.Exoplayer2.PlaybackException.ErrorCodeIoBadHttpStatus) {
                    if (error.ErrorCode == Com.Google.Android.Exoplayer2.PlaybackException.ErrorCodeBehindLiveWindow) {
                        player.SeekToDefaultPosition();
                    } else {
                        // Each limit starts at int.MaxValue, meaning no cap, and stays so unless
                        // GetLimits lowers it; with 1280 by 720 and 128000 returned, video above
                        // 1280x720 and audio above 128000 bit/s are then excluded.
                        int width = int.MaxValue;
                        int height = int.MaxValue;
                        int bitrate = int.MaxValue;
                        activity.GetLimits(ref width, ref height, ref bitrate);
                        player.TrackSelector.Parameters = player.TrackSelectionParameters.BuildUpon().SetMaxAudioBitrate(bitrate).SetMaxVideoSize(width, height).Build();
                        prepare = false;
                    }
                }
                if (prepare) {
                    player.Prepare();
                }
            }
        }
        public void OnPlayerErrorChanged(Com.Google.Android.Exoplayer2.PlaybackException error) {
        }

        public void OnPlayerStateChanged(bool playWhenReady, int state) {
        }

        public void OnPlaylistMetadataChanged(Com.Google.Android.Exoplayer2.MediaMetadata metadata) {
        }

        public void OnPlayWhenReadyChanged(bool playWhenReady, int reason) {
            _ = player.CurrentTracks;
        }

        public void OnPositionDiscontinuity(int reason) {
        }

        public void OnRenderedFirstFrame() {
        }

        public void OnRepeatModeChanged(int mode) {
        }

        public void OnSeekBackIncrementChanged(long increment) {
        }

        public void OnSeekForwardIncrementChanged(long increment) {
        }

        public void Refresh() {
        }

        public void OnShuffleModeEnabledChanged(bool enabled) {
        }

        public void OnSkipSilenceEnabledChanged(bool enabled) {
        }

        public void OnSurfaceSizeChanged(int width, int height) {
        }

        public void OnTimelineChanged(Com.Google.Android.Exoplayer2.Timeline timeline, int reason) {
        }

        public void OnTracksChanged(Com.Google.Android.Exoplayer2.Tracks tracks) {
        }

        public void OnTrackSelectionParametersChanged(Com.Google.Android.Exoplayer2.Trackselection.TrackSelectionParameters parameters) {
        }

        public void OnVideoSizeChanged(Com.Google.Android.Exoplayer2.Video.VideoSize size) {
        }

        public void OnVolumeChanged(float volume) {
        }
    }
}
