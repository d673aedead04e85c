/*
 * Tests of starting MainActivity against the loopback server. Start seals a settings line and a
 * second-phase response into Routes and calls PerformCreate; WriteLookups writes the local groups,
 * labels and links files under HOME. The tests then wait on the UI queue for the lists, titles,
 * ticker and status view, found by tag. BuildGroups is called through reflection to check its
 * parsing alone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Views;
using Android.Widget;
using Everywhere2;
using Xunit;

namespace Tests {
    public class StartTests {
        public static string Settings(string identity = "", string version = "1") {
            // Thirteen "|" fields; tests swap identity (4th) and version (5th), PlaybackTests the
            // pins "pin1,pin2" and the "hash:" entry, and "p1#p2" becomes the ticker text.
            return string.Join("|", "phase2", "pin1,pin2", "a,b", identity, version, "five", "six", "p1#p2", "eight", "hash:" + Fixture.Port + "/live/direct", "c#d", "10x", "1");
        }

        /// <summary>
        /// Starts the activity as the host does, with these settings on the server.
        /// </summary>
        public static MainActivity Start(string settings) {
            // Replaces any settings route left by another test.
            Fixture.Routes["settings"] = Fixture.Sealed(settings);
            Fixture.Routes["phase2"] = Fixture.Sealed("041001100210031004");
            MainActivity activity = new MainActivity();
            activity.PerformCreate(null);
            return activity;
        }

        public static T Find<T>(MainActivity activity, string tag) where T : View {
            return (T)activity.Window.DecorView.FindViewWithTag(tag);
        }

        public static void WriteLookups(string links) {
            // Groups are id#name#image and labels id#name, each entry ending in "@".
            File.WriteAllText(Helper("groups.txt"), "1#News#" + Fixture.Base + "one.png@2#Sports#" + Fixture.Base + "two.png@");
            File.WriteAllText(Helper("labels.txt"), "1#Alpha@2#Beta@3#Gamma@");
            // Deleted first, so with null the app finds no links file and copies its bundled one.
            File.Delete(Helper("links.txt"));
            if (links != null) {
                File.WriteAllText(Helper("links.txt"), links);
            }
        }

        private static string Helper(string name) {
            return FenleVan.Helper.LocalPath(name);
        }

        [Fact]
        public void StartShowsTheScheduleWithNamesLinksAndImages() {
            WriteLookups(null);
            Fixture.Routes["one.png"] = new byte[] { 1, 2, 3 };
            // Items pair label ids, so 1-2 shows as "Alpha - Beta"; group 9 is not in groups.txt
            // and adds nothing to the grid.
            Fixture.Routes["1002"] = Fixture.Sealed("Today-Tomorrow-Later$1_1|1-2|2-3@9_1|1-2$2_2|3-1$1_3|2-1");
            MainActivity activity = Start(Settings());
            GridView grid = Find<GridView>(activity, "list0");
            // Images load on a worker thread and are posted to the UI queue, so the wait covers
            // them as well.
            Assert.True(Fixture.Wait(() => grid.ChildCount == 2 && Enumerable.Range(0, 2).All(i => grid.GetChildAt(i).FindViewById<ImageView>(2131361813).Image != null)));
            Assert.Equal(new[] { "Alpha - Beta", "Beta - Gamma" }, Enumerable.Range(0, 2).Select(i => grid.GetChildAt(i).FindViewById<TextView>(2131361862).Text));
            Assert.Equal(new byte[] { 1, 2, 3 }, grid.GetChildAt(0).FindViewById<ImageView>(2131361813).Image);
            Assert.Equal(Fixture.Base + "one.png", grid.GetChildAt(0).FindViewById<ImageView>(2131361813).Source);
            // The missing links file is copied from the bundled asset; the local groups file stays.
            Assert.Equal("https://example.com/live/news", ((ChannelAdapter)grid.Adapter).Items()[0].Link);
            Assert.Equal(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Assets", "links.txt")), File.ReadAllText(Helper("links.txt")));
            ListView second = Find<ListView>(activity, "list1");
            // The second section, 2_2 with 3-1, gives the one item "Gamma - Alpha".
            Assert.Equal("Gamma - Alpha", ((ChannelAdapter)second.Adapter).Items().Single().Name);
            Assert.NotNull(second.GetChildAt(0).FindViewById(2131361955).Background);
            Assert.Equal("Beta - Alpha", ((ChannelAdapter)Find<ListView>(activity, "list2").Adapter).Items().Single().Name);
            Assert.Equal(new[] { "Today", "Tomorrow", "Later" }, Enumerable.Range(0, 3).Select(i => Find<TextView>(activity, "title" + i).Text));
            Assert.StartsWith("News: p1 / p2", Find<TextView>(activity, "ticker").Text);
            Assert.Equal(new[] { "pin1", "pin2" }, FenleVan.Helper.Pins);
            Assert.Equal(1003, SettingsStep.Defaults.쬜쬅);
            // The status view stays hidden when every step succeeds.
            Assert.Equal(ViewStates.Gone, Find<TextView>(activity, "status").Visibility);
        }

        [Theory]
        [InlineData("stranger", "1")]
        [InlineData("known-id", "2")]
        public void UnknownIdentityOrNewerVersionRejects(string identity, string version) {
            MainActivity activity = Start(Settings(identity, version));
            Assert.True(Fixture.Wait(() => Find<TextView>(activity, "status").Text == "rejected (-1)"));
        }

        [Fact]
        public void ShortOrUndecryptableSettingsAndAFailedScheduleShowTheirMessage() {
            // Two fields are too few; later, text that is not the sealed form gets the same
            // message, and a missing schedule route gives "schedule failed (0)".
            MainActivity activity = Start("phase2|pins");
            Assert.True(Fixture.Wait(() => Find<TextView>(activity, "status").Text == "settings failed (0)"));
            Fixture.Routes["settings"] = System.Text.Encoding.UTF8.GetBytes("garbage");
            activity = new MainActivity();
            activity.PerformCreate(null);
            Assert.True(Fixture.Wait(() => Find<TextView>(activity, "status").Text == "settings failed (0)"));
            Fixture.Routes.TryRemove("1002", out _);
            activity = Start(Settings());
            Assert.True(Fixture.Wait(() => Find<TextView>(activity, "status").Text == "schedule failed (0)"));
        }

        [Fact]
        public void BuildGroupsDropsUnknownGroupsAndIncompleteItemsAndReadsTheThirdField() {
            // Private static, so it is reached through reflection with data, group lines, links by
            // id and labels by id.
            MethodInfo build = typeof(ScheduleLoad).GetMethod("BuildGroups", BindingFlags.NonPublic | BindingFlags.Static);
            Item.쬎[42] = "forty-two";
            // "1-3" has no label 3 and is dropped; groups 7 and the 1_6 section with no link 6 add
            // nothing.
            string data = "1_5|1-2|1-3|1-2-fr42|1-2-12de|1-2-fr|1-2-eng|1-2-1ab~\ncd~\nef@7_5|1-2@1_6|1-2";
            List<Group> groups = (List<Group>)build.Invoke(null, new object[] { data, new[] { "1#News#img" }, new Dictionary<ulong, string> { [5] = "link5" }, new Dictionary<int, string> { [1] = "A", [2] = "B" } });
            Group group = Assert.Single(groups);
            Assert.Equal(("1", "News", "img"), (group.Id, group.Name, group.Image));
            // Each item's Id joins its two label ids with its link id 5.
            Assert.All(group.Items, item => Assert.Equal(("A", "B", "link5", "1-2-5"), (item.FirstLabel, item.SecondLabel, item.Link, item.Id)));
            // Third field examples: "fr42" gives "forty-two" and "FR", "12de" gives "12h" and
            // "DE", "eng" gives "three" and "Eng", "1ab~\ncd~\nef" gives "1h", "AB~" and "CD~~EF".
            Assert.Equal(new[] { ("", "", ""), ("forty-two", "FR", ""), ("12h", "DE", ""), ("two", "FR", ""), ("three", "Eng", ""), ("1h", "AB~", "CD~~EF") },
                group.Items.Select(item => (item.쬰, item.쫣, item.쬀)));
        }
    }
}
