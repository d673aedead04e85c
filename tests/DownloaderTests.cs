/*
 * Tests of the Downloader against the loopback server that Fixture runs. Each test calls Serve,
 * which resets the Helper keys, publishes a sealed source pointing at a base64 part list, serves
 * the video's parts and registers the video with downloadVideo. Run then installs the callbacks,
 * starts the download and pumps the UI queue until no worker thread is busy, returning the part
 * and completion events in order. All tests share the Downloader's static state and the server's
 * Routes, which is why the assembly runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FenleVan;
using Xunit;

namespace Tests {
    public class DownloaderTests {
        private static readonly string[] videos = { "full", "resume", "cancel", "fail", "chunked" };

        /// <summary>
        /// Serves the encrypted source, the part list of every video and each video's parts except
        /// those left out; returns the bytes of the video's parts.
        /// </summary>
        private static List<byte[]> Serve(string watch, params int[] missing) {
            // Keys come from a fresh native bridge, as in Fixture.Sealed, so the Helper keys match
            // the ones the sealed source below is encrypted with.
            string[] keys = Fixture.Keys();
            // Zip pairs the four key builders with the four strings from Keys in order.
            foreach ((StringBuilder key, string value) in new[] { Helper.Key1, Helper.Key2, Helper.Key3, Helper.Key4 }.Zip(keys)) {
                Helper.Reset(key, value);
            }
            // The sealed source is one CSV line whose third field holds the list URL with
            // "{host}", the table's urlPlaceholder entry, whose urlValue is the loopback host and
            // port.
            Fixture.Routes[Helper.Lookup(Helper.Sources[3], "쬜쬅").ToString()] = Fixture.Sealed("list.csv\nx,y,http://{host}/list");
            // Three URLs per video, fifteen in all; the server routes by the last path segment, so
            // "v/full/0full" is answered from the route "0full".
            string list = string.Join("\n", videos.SelectMany(video => Enumerable.Range(0, 3).Select(i => Fixture.Base + "v/" + video + "/" + i + video)));
            Fixture.Routes["list"] = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(list)));
            // Part i is 5000 bytes of value i + 1, so parts joined in the wrong order fail the
            // byte comparison.
            List<byte[]> parts = Enumerable.Range(0, 3).Select(i => Enumerable.Repeat((byte)(i + 1), 5000).ToArray()).ToList();
            for (int i = 0; i < 3; i++) {
                // Removing the route also clears one of the same name set earlier, so the server
                // answers that part with 404.
                if (missing.Contains(i)) {
                    Fixture.Routes.TryRemove(i + watch, out _);
                } else {
                    Fixture.Routes[i + watch] = parts[i];
                }
            }
            // chunksCount matches the three parts served above.
            Downloader.downloadVideo(new Video { watch = watch, chunksCount = 3, durationMs = "10" });
            return parts;
        }

        /// <summary>
        /// Callbacks are replaced on every call, so a test's handlers never fire in a later one; a
        /// null progress clears the earlier handler.
        /// </summary>
        private static List<string> Run(Action<long, long> progress = null) {
            List<string> events = new List<string>();
            Downloader.OnProgress = progress;
            Downloader.OnChunkDownloaded = index => events.Add("part " + index);
            Downloader.OnDownloaded = result => events.Add("done " + result);
            Assert.True(Downloader.tryStart());
            // Waiting until no Java thread is busy, while draining the UI queue, lets the
            // callbacks posted to the UI run before the events are read.
            Assert.True(Fixture.Wait(() => !Java.Lang.Thread.Busy));
            return events;
        }

        [Fact]
        public void DownloadJoinsEveryPartOverALongerOldFileAndStartsAfreshWhenUsed() {
            List<byte[]> parts = Serve("full");
            // The old output is 100000 bytes and the joined parts 15000, so the exact match below
            // proves the file is truncated, not overwritten in place.
            File.WriteAllBytes(Downloader.instance.outputFile, new byte[100000]);
            long progressed = 0;
            Assert.Equal(new[] { "part 0", "part 1", "part 2", "done True" }, Run((progress, units) => progressed++));
            Assert.True(progressed > 0);
            Assert.Equal(parts.SelectMany(part => part), File.ReadAllBytes(Downloader.DownloadedPath));
            // A second Run on a finished download still ends with "done True" and puts a new
            // Downloader in instance.
            Downloader used = Downloader.instance;
            Assert.Equal("done True", Run().Last());
            Assert.NotSame(used, Downloader.instance);
            Assert.True(Downloader.getDownloaded());
            Downloader.removeFile();
            Assert.False(Downloader.getDownloaded());
        }

        [Fact]
        public void ResumeSkipsACachedPart() {
            List<byte[]> parts = Serve("resume");
            // A file named partA1 in cacheDir counts as part 1; one part of three gives 100 / 3 =
            // 33.
            File.WriteAllBytes(Downloader.instance.cacheDir + "partA1", parts[1]);
            Assert.Equal(33, Downloader.currentProgress());
            Downloader.clearCache();
            Assert.Equal(0, Downloader.currentProgress());
            File.WriteAllBytes(Downloader.instance.cacheDir + "partA1", parts[1]);
            Assert.Equal(new[] { "part 0", "part 2", "done True" }, Run());
            // No request for "/1resume" shows the cached part was taken from the file, not fetched
            // again.
            Assert.DoesNotContain(Fixture.Requests, request => request.Path.EndsWith("/1resume"));
            Assert.Equal(parts.SelectMany(part => part), File.ReadAllBytes(Downloader.DownloadedPath));
        }

        [Fact]
        public void CancelOrStartingAgainStopsTheRunningDownloadBetweenReads() {
            List<byte[]> parts = Serve("cancel");
            // Cancelling on the first progress report yields no part or done event and leaves the
            // cache folder empty.
            Assert.Empty(Run((progress, units) => Downloader.cancelDownload()));
            Assert.False(Downloader.getDownloaded());
            Assert.Empty(Directory.GetFiles(Downloader.instance.cacheDir));
            bool again = false;
            // again latches after the first true tryStart, so a single restart happens
            // mid-download; each part still appears once and the output is complete.
            Assert.Equal(new[] { "part 0", "part 1", "part 2", "done True" }, Run((progress, units) => again = again || Downloader.tryStart()));
            Assert.Equal(parts.SelectMany(part => part), File.ReadAllBytes(Downloader.DownloadedPath));
        }

        [Theory]
        [InlineData("fail", "part 0,done False")]
        [InlineData("chunked", "done False")]
        public void APartWithABadStatusOrNoLengthFails(string watch, string events) {
            // Part 1 gets a 404; for "chunked" every route name ends in "chunked", so even part 0
            // arrives without a length and no part event comes.
            Serve(watch, 1);
            Assert.Equal(events.Split(','), Run());
        }

        [Fact]
        public void MergeOrdersPartsByTheNumberAfterAAndFailsOnABadName() {
            string folder = Directory.CreateDirectory(Path.Combine(Fixture.Folder, "merge")).FullName, output = Path.Combine(Fixture.Folder, "merged");
            foreach (string number in new[] { "10", "2", "1" }) {
                File.WriteAllText(Path.Combine(folder, "xA" + number + ".bin"), number);
            }
            // Ordering by the number gives "1", "2", "10" and so "1210"; by file name it would be
            // "1102".
            Assert.True(Downloader.MergeFiles(folder, output, 3));
            Assert.Equal("1210", File.ReadAllText(output));
            File.WriteAllText(Path.Combine(folder, "xA1.bin"), "1");
            File.WriteAllText(Path.Combine(folder, "none.bin"), "?");
            // "none.bin" has no number after an A; two files remain, so this merge leaves its
            // inputs while the earlier one removed xA2 and xA10.
            Assert.False(Downloader.MergeFiles(folder, output, 2));
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        }
    }
}
