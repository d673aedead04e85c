/*
 * Tests of playback: clicking schedule items in a started MainActivity, FenleVan.DataSource
 * opening streams directly over pinned TLS or through OkHttp, HeaderInterceptor's fallback
 * response, PlayerErrorListener's reaction to error codes and NativeBridge's native calls. Two raw
 * HTTPS servers on loopback answer with a fixed body and declared length: tlsPort sends all 2000
 * declared bytes, cutPort only 1000 of 2000, so reads from it stop early. The servers record the
 * last Range header and count requests in static fields that tests read after a request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Android.Views;
using Android.Widget;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Everywhere2;
using Square.OkHttp3;
using Xunit;

namespace Tests {
    public class PlaybackTests {
        private static readonly X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12(
            new CertificateRequest("CN=127.0.0.1", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx), null);
        /// <summary>
        /// The pin is the base64 of the raw public key; tests put it, or another text, into
        /// Helper.Pins.
        /// </summary>
        private static readonly string pin = Convert.ToBase64String(certificate.PublicKey.EncodedKeyValue.RawData);
        private static int tlsRequests;
        private static string range;
        /// <summary>
        /// Static fields initialise in order, so certificate exists before either server starts.
        /// </summary>
        private static readonly int tlsPort = ServeTls(new byte[2000], 2000);
        private static readonly int cutPort = ServeTls(new byte[1000], 2000);

        /// <summary>
        /// A loopback HTTPS server that answers every request with the same body and the given length,
        /// then closes. Its certificate is a trusted root in the tests' own HOME.
        /// </summary>
        private static int ServeTls(byte[] body, int length) {
            // Each call adds the certificate to the current user's Root store, which lives under
            // the HOME that Fixture set.
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser)) {
                store.Open(OpenFlags.ReadWrite);
                store.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() => {
                while (true) {
                    TcpClient client = listener.AcceptTcpClient();
                    try {
                        using SslStream ssl = new SslStream(client.GetStream());
                        ssl.AuthenticateAsServer(certificate);
                        StreamReader reader = new StreamReader(ssl);
                        // Reset per request; headers are read to the blank line and the text after
                        // "Range: " (7 characters) kept.
                        range = "";
                        while (reader.ReadLine() is string line && line.Length > 0) {
                            range = line.StartsWith("Range: ") ? line.Substring(7) : range;
                        }
                        // Counted only once the handshake and headers succeeded.
                        Interlocked.Increment(ref tlsRequests);
                        // The declared length can exceed the body, as for cutPort, so the client
                        // sees the connection close early.
                        ssl.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + length + "\r\nConnection: close\r\n\r\n"));
                        ssl.Write(body);
                    }
                    catch (Exception) {
                    }
                    client.Close();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Puts the given pins in the pin field and points the direct-stream hash entry at tlsPort
        /// instead of the HTTP server.
        /// </summary>
        private static string Settings(string pins) {
            return StartTests.Settings().Replace("pin1,pin2", pins).Replace("hash:" + Fixture.Port, "hash:" + tlsPort);
        }

        [Fact]
        public void ClickedItemsPlayThroughOkHttpWithTheHeaderAndDirectlyOverPinnedTls() {
            // Link 1 is served through OkHttp from the route "okhttp"; link 2 ends in ".m3u8" and
            // goes to the direct stream.
            StartTests.WriteLookups("1#" + Fixture.Base + "live/okhttp@2#" + Fixture.Base + "live/x.m3u8@");
            Fixture.Routes["okhttp"] = new byte[3000];
            // One item in each of the first two lists, linked to entries 1 and 2 of the links
            // file.
            Fixture.Routes["1002"] = Fixture.Sealed("A-B-C$1_1|1-2$1_2|1-2$1_1|1-2");
            MainActivity activity = StartTests.Start(Settings(pin));
            AdapterView grid = StartTests.Find<AdapterView>(activity, "list0"), list = StartTests.Find<AdapterView>(activity, "list1");
            Assert.True(Fixture.Wait(() => grid.ChildCount == 1 && list.ChildCount == 1));
            grid.PerformItemClick(null, 0, 0);
            // Read after the click, since the click sets the player.
            ExoPlayerImpl player = (ExoPlayerImpl)activity.PlayerView.Player;
            Assert.True(Fixture.Wait(() => player.PlaybackState == IPlayer.StateEnded));
            // The position matches the 3000 bytes of the "okhttp" route.
            Assert.Equal(3000, player.CurrentPosition);
            // X-App and header-value come from the HeaderName and Value2 table entries.
            Assert.Contains(Fixture.Requests, request => request.Path == "/live/okhttp" && request.Headers["X-App"] == "header-value");
            Assert.Equal(ViewStates.Gone, activity.PlayerView.FindViewById(2131361828).Visibility);
            Assert.Equal(3, activity.Window.HiddenBars);
            // Captured so the check below shows exactly one new TLS request for the direct item.
            int before = tlsRequests;
            list.PerformItemClick(null, 0, 0);
            player = (ExoPlayerImpl)activity.PlayerView.Player;
            Assert.True(Fixture.Wait(() => player.PlaybackState == IPlayer.StateEnded));
            Assert.Equal((2000, before + 1), (player.CurrentPosition, tlsRequests));
        }

        [Fact]
        public void DirectStreamIsReadOnlyWhenTheServerKeyIsPinnedAndTheNameMatches() {
            MainActivity activity = new MainActivity();
            activity.Hashes.Add("hash:" + tlsPort + "/live/direct");
            foreach ((string host, string pins) in new[] { ("127.0.0.1", "other"), ("localhost", pin) }) {
                FenleVan.Helper.Pins = new[] { pins };
                Assert.ThrowsAny<Exception>(() => new FenleVan.DataSource(true, new OkHttpClient(), activity).Open(new DataSpec(Android.Net.Uri.Parse("http://" + host + "/x.m3u8"), 0, -1)));
            }
            FenleVan.Helper.Pins = new[] { pin };
            // With both right the whole 2000-byte body arrives.
            Assert.Equal(2000, ReadAll(activity, "http://127.0.0.1/x.m3u8"));
        }

        [Fact]
        public void DirectStreamAsksForTheBytesFromItsPositionToItsEnd() {
            MainActivity activity = new MainActivity();
            activity.Hashes.Add("hash:" + tlsPort + "/live/direct");
            FenleVan.Helper.Pins = new[] { pin };
            // Position 100: an unbounded length (-1) asks "bytes=100-"; a length of 50 ends at 100
            // + 50 - 1 = 149.
            foreach ((long length, string expected) in new[] { (-1L, "bytes=100-"), (50L, "bytes=100-149") }) {
                FenleVan.DataSource source = new FenleVan.DataSource(true, new OkHttpClient(), activity);
                source.Open(new DataSpec(Android.Net.Uri.Parse("http://127.0.0.1/x.m3u8"), 100, length));
                source.Close();
                Assert.Equal(expected, range);
            }
        }

        [Fact]
        public void AConnectionThatDropsMidStreamFailsTheReadDirectlyAndThroughOkHttp() {
            MainActivity activity = new MainActivity();
            activity.Hashes.Add("hash:" + cutPort + "/live/direct");
            FenleVan.Helper.Pins = new[] { pin };
            // One direct, via the cutPort hash entry, and one through OkHttp over https; each gets
            // 1000 of 2000 declared bytes.
            foreach (string uri in new[] { "http://127.0.0.1/x.m3u8", "https://127.0.0.1:" + cutPort + "/live/okhttp" }) {
                Assert.ThrowsAny<Exception>(() => ReadAll(activity, uri));
            }
        }

        /// <summary>
        /// Reads until Read returns zero or the negative end marker, and returns the bytes counted.
        /// </summary>
        private static int ReadAll(MainActivity activity, string uri) {
            FenleVan.DataSource source = new FenleVan.DataSource(true, new OkHttpClient(), activity);
            source.Open(new DataSpec(Android.Net.Uri.Parse(uri), 0, -1));
            byte[] buffer = new byte[4096];
            int total = 0, read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0) {
                total += read;
            }
            source.Close();
            return total;
        }

        [Fact]
        public void HeaderInterceptorAnswers999WhenTheChainThrows() {
            OkHttpClient client = new OkHttpClient.Builder().AddInterceptor(new HeaderInterceptor("v")).Build();
            // Nothing listens on loopback port 1, so the chain throws and the interceptor answers
            // with code 999 and the ErrorBody text "failed".
            Response response = client.NewCall(new Request.Builder().Url("http://127.0.0.1:1/").Build()).Execute();
            Assert.Equal((999, "failed"), (response.Code(), response.Body().String()));
        }

        [Theory]
        [InlineData(3002, "seek prepare")]
        [InlineData(2004, "prepare")]
        [InlineData(1002, "seek prepare")]
        [InlineData(2000, "")]
        public void PlayerErrorsRetryOrCapTheTracks(int code, string calls) {
            // Codes 3002 and 1002 lead to a seek then prepare, 2004 to prepare only, and 2000 to
            // no call but capped tracks.
            FakePlayer player = new FakePlayer();
            new PlayerErrorListener(player, new MainActivity()).OnPlayerError(new PlaybackException("", null, code));
            Assert.Equal(calls, string.Join(" ", player.Calls));
            TrackSelectionParameters parameters = player.TrackSelector.Parameters;
            // Only the case with no calls caps video at 1280 by 720; audio bitrate is never
            // capped.
            Assert.Equal(calls == "" ? (1280, 720, int.MaxValue) : (int.MaxValue, int.MaxValue, int.MaxValue), (parameters.MaxVideoWidth, parameters.MaxVideoHeight, parameters.MaxAudioBitrate));
        }

        [Fact]
        public void BridgeCallsTheNativeFunctionsThatTheTableNames() {
            StringBuilder first = new StringBuilder(64), second = new StringBuilder(64), third = new StringBuilder(64);
            using NativeBridge bridge = new NativeBridge();
            string text = FenleVan.Helper.NativeText(bridge.Decode(first, second, third));
            Assert.All(new[] { text, first.ToString(), second.ToString(), third.ToString() }, part => Assert.Matches("^[0-9a-f]{16}$", part));
            // The four decoded values are 16 lowercase hex digits each and all differ.
            Assert.Equal(4, new[] { text, first.ToString(), second.ToString(), third.ToString() }.Distinct().Count());
            Assert.Equal("41", bridge.Compute(1, 2));
            // A second Decode on the same bridge gives a different text.
            Assert.NotEqual(text, FenleVan.Helper.NativeText(bridge.Decode(first, second, third)));
            // The finally restores the function name, so later tests that decode keep working even
            // if the assert fails.
            Fixture.Set("DecodeFunction", "missing");
            try {
                Assert.ThrowsAny<Exception>(() => new NativeBridge().Decode(first, second, third));
            }
            finally {
                Fixture.Set("DecodeFunction", "bridge_decode");
            }
        }

        /// <summary>
        /// Records prepare and seek calls, always reports idle and owns a real TrackSelector so the
        /// listener's parameter changes can be read back.
        /// </summary>
        private class FakePlayer : IExoPlayer {
            public List<string> Calls = new List<string>();

            public int PlaybackState => IPlayer.StateIdle;

            public Tracks CurrentTracks => null;

            public TrackSelector TrackSelector { get; } = new TrackSelector();

            public TrackSelectionParameters TrackSelectionParameters => TrackSelector.Parameters;

            public void AddListener(IPlayer.IListener listener) {
            }

            public void SetMediaItem(MediaItem mediaItem) {
            }

            public void Prepare() {
                Calls.Add("prepare");
            }

            public void SeekToDefaultPosition() {
                Calls.Add("seek");
            }
        }
    }
}
