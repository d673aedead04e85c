/*
 * Tests of small app pieces: Config.Server rotating through the servers stored in an index file,
 * Registry lookups by key or index, Channel's slash-separated text form, AppText merging parts and
 * Worker running a Job off the test thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Everywhere2;
using Xunit;

namespace Tests {
    public class SmallCallsTests {
        [Fact]
        public void ServerRotatesThroughTheIndexFileAndFallsBackToTheFirst() {
            string path = FenleVan.Helper.LocalPath("server.idx");
            // The cached server is cleared before each case so Server reads the file again.
            FieldInfo current = typeof(Config).GetField("currentServer", BindingFlags.NonPublic | BindingFlags.Static);
            // Stored n gives next (n + 1) mod 5 and server next + 1: "1" gives "2" and s3, "4"
            // gives "0" and s1; "x" falls back to s1 and leaves the file.
            foreach ((string stored, string server, string next) in new[] { ("4", "s1/", "0"), ("1", "s3/", "2"), ("x", "s1/", "x") }) {
                current.SetValue(null, "");
                File.WriteAllText(path, stored);
                Assert.Equal(Fixture.Base + server, Config.Server());
                Assert.Equal(next, File.ReadAllText(path));
            }
            // Without clearing the cache, "3" is ignored and the s1 from the last case returns.
            File.WriteAllText(path, "3");
            Assert.Equal(Fixture.Base + "s1/", Config.Server());
        }

        [Fact]
        public void RegistryFindsKeysByIndexCallsFuncsAndRunsThePayloadAction() {
            Payload handed = null;
            Registry.Keys = new List<string> { "run", "make", "plain" };
            Registry.Entries = new Dictionary<string, object> { ["run"] = new Action<Payload>(payload => handed = payload), ["make"] = new Func<object>(() => 42), ["plain"] = "text" };
            // KeyAt takes an int or its decimal text.
            Assert.Equal(("make", "make"), (Registry.KeyAt(1), Registry.KeyAt("1")));
            Assert.Equal("text", Registry.Get("plain"));
            // "1" names "make", whose Func is invoked for 42.
            Assert.Equal(42, Registry.Call("1"));
            // Index 2 names "plain", a string rather than a Func, and the call throws
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Registry.Call(2));
            Assert.Throws<FormatException>(() => Registry.KeyAt("one"));
            // Run hands a Payload with Value "value" to the Action entry.
            Registry.Run("value");
            Assert.Equal("value", handed.Value);
        }

        [Fact]
        public void ChannelTextFormRoundTripsAndRejectsBadText() {
            Channel channel = new Channel("7/News/3/http:link/img");
            // Index is parsed as int; the link keeps its colon since only "/" separates fields.
            Assert.Equal(("7", "News", 3, "http:link", "img"), (channel.Id, channel.Name, channel.Index, channel.Link, channel.Image));
            Assert.Equal("7/News/3/http:link/img", channel.ToString());
            // Three fields throw IndexOutOfRangeException; a non-number index throws
            // FormatException.
            Assert.Throws<IndexOutOfRangeException>(() => new Channel("7/News/3"));
            Assert.Throws<FormatException>(() => new Channel("7/News/x/link/img"));
        }

        [Fact]
        public void AppTextOverridesByPositionAppendsAndJoinsTheNonBlankParts() {
            AppText.UpdateParts(new List<string> { "a", "b", "c", "d", "e" });
            // Empty and null parts keep the earlier a, c and d, " " replaces b and is then dropped
            // as blank, E replaces e, and g is appended.
            AppText.UpdateParts(new List<string> { "", " ", null, "", "E", "", "g" });
            Assert.Equal("News: a / c / d / E / g", AppText.BuildText());
        }

        /// <summary>
        /// Records the thread that ran it; with Throws set it throws after recording.
        /// </summary>
        private class Probe : Job {
            public int Thread;
            public bool Throws;

            public override void Execute() {
                Thread = Environment.CurrentManagedThreadId;
                if (Throws) {
                    throw new InvalidOperationException();
                }
            }
        }

        [Fact]
        public void WorkerRunsTheJobOnItsThreadAndAThrowingJobEndsQuietly() {
            Probe job = new Probe(), failing = new Probe { Throws = true };
            Worker.Launch(job);
            Worker.Launch(failing);
            Assert.True(Fixture.Wait(() => !Java.Lang.Thread.Busy));
            Assert.NotEqual(0, job.Thread);
            Assert.NotEqual(Environment.CurrentManagedThreadId, job.Thread);
            // A non-zero thread shows the failing job ran, and its exception did not reach the
            // test.
            Assert.NotEqual(0, failing.Thread);
        }
    }
}
