using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.UI;
using FenleVan;
using Square.OkHttp3;

namespace Everywhere2 {
    /// <summary>
    /// The launcher activity: it runs the settings step and then the schedule load, shows the three
    /// sections, and plays a clicked item.
    /// </summary>
    public class MainActivity : Activity, HashSource {
        public static string ListDir = Helper.LocalPath(FenleVan.Strings.Values.listDir());
        public static string OutputDir = Helper.LocalPath(FenleVan.Strings.Values.outputPrefix());
        public static string 쭒쬢;
        public static string 쭒쫣;
        public List<string> Hashes = new List<string>();
        public List<string> 쭒쫢 = new List<string>();
        public bool 쭒쫧;
        public bool 쭒쭉;
        public NativeBridge Bridge;
        public Square.Picasso.Picasso Picasso;
        public StyledPlayerView PlayerView;
        private OkHttpClient client;
        private IExoPlayer player;

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetContentView(2131558428);
            foreach (FieldInfo field in typeof(Config).GetFields()) {
                TagAttribute tag = field.GetCustomAttribute<TagAttribute>();
                if (tag != null) {
                    ((TextView)Find(tag.Name)).Text = (string)field.GetValue(null);
                }
            }
            PlayerView = (StyledPlayerView)Find("player");
            client = new OkHttpClient.Builder().AddInterceptor(new HeaderInterceptor(Config.Value2)).Build();
            Picasso = new Square.Picasso.Picasso.Builder(this).Build();
            try {
                Bridge = new NativeBridge();
            }
            catch (Exception) {
                // Without the native library nothing can be decrypted, so the settings step fails.
                OnSettings(0);
                return;
            }
            Worker.Launch(new SettingsStep(this));
        }

        private View Find(string tag) {
            return Window.DecorView.FindViewWithTag(tag);
        }

        /// <summary>
        /// True when loading is to be skipped: the activity is already going away.
        /// </summary>
        public bool SkipLoading() {
            return IsFinishing;
        }

        public string Identity() {
            return PackageName;
        }

        public object getHttp() {
            return client;
        }

        public byte[] getHash(int index) {
            return Encoding.UTF8.GetBytes(Hashes[index]);
        }

        /// <summary>
        /// The settings step's report: 1 starts the schedule load, -1 and 0 show their message.
        /// </summary>
        public void OnSettings(int result) {
            if (result == 1) {
                RunOnUiThread(() => ((TextView)Find("ticker")).Text = AppText.BuildText());
                Worker.Launch(new ScheduleLoad(this));
            } else {
                ShowMessage(result == -1 ? Strings.Instance.RejectedMessage() : Strings.Instance.SettingsFailedMessage(), result);
            }
        }

        /// <summary>
        /// The schedule's report: '1' with the three sections and the header parts that title them,
        /// or '0'.
        /// </summary>
        public void OnSchedule(char result, object sections, int page, object header) {
            if (result != '1') {
                ShowMessage(Strings.Instance.ScheduleFailedMessage(), result);
                return;
            }
            RunOnUiThread(() => {
                string[] titles = (string[])header;
                Dictionary<int, List<Group>> groups = (Dictionary<int, List<Group>>)sections;
                for (int i = 0; i < 3; i++) {
                    ((TextView)Find("title" + i)).Text = i < titles.Length ? titles[i] : string.Empty;
                    List<Channel> channels = groups[i].SelectMany(group => group.Items.Select(item => new Channel(item.Id, item.FirstLabel + " - " + item.SecondLabel, group.Image, item.Link))).ToList();
                    AdapterView list = (AdapterView)Find("list" + i);
                    list.Adapter = i == 0 ? new GridChannelAdapter(this, channels) : new ChannelAdapter(this, channels);
                    list.ItemClick += (sender, e) => Play(channels[e.Position]);
                }
            });
        }

        private void ShowMessage(string message, object code) {
            RunOnUiThread(() => {
                TextView status = (TextView)Find("status");
                status.Text = message + " (" + code + ")";
                status.Visibility = ViewStates.Visible;
            });
        }

        private void Play(Channel channel) {
            player = new IExoPlayer.Builder(this, new DefaultMediaSourceFactory(new PlayerDataSourceFactory(this, client))).Build();
            player.AddListener(new PlayerErrorListener(player, this));
            PlayerView.Player = player;
            PlayerView.SetControllerVisibilityListener(new ControlsVisibilityListener(this));
            player.SetMediaItem(MediaItem.FromUri(channel.Link));
            player.Prepare();
        }

        /// <summary>
        /// The caps for a stream that failed: 720p, with the bitrate left free.
        /// </summary>
        public void GetLimits(ref int width, ref int height, ref int bitrate) {
            width = 1280;
            height = 720;
        }

        /// <summary>
        /// Gives a view the background colour that a style names, such as "#202020".
        /// </summary>
        public static void Decorate(View view, string style) {
            view.SetBackgroundColor(Android.Graphics.Color.ParseColor(style));
        }
    }
}
