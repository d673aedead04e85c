// Stand-in for the Android host's part, for running the app here: it creates the launcher activity,
// calls OnCreate, drains the UI queue while the app's workers run (until idle or a time-out), and
// prints the screen as a view tree.
//   --strings FILE  the app's string table, a JSON array of strings by index
//   --click N       clicks item N of the first list, then prints the screen again
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.Json;
using Android.Views;
using Android.Widget;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.UI;
using Everywhere2;

static class Program {
    static int Main(string[] args) {
        int option = Array.IndexOf(args, "--strings");
        int click = Array.IndexOf(args, "--click");
        int size = new[] { typeof(Texts), typeof(Everywhere2.Strings), typeof(FenleVan.Strings) }.Sum(type => type.GetMethods().Count(method => method.ReturnType == typeof(string) && method.DeclaringType == type && method.GetParameters().Length == 0));
        StringData.StringTable.cache = option >= 0 ? JsonSerializer.Deserialize<string[]>(File.ReadAllText(args[option + 1])) : Enumerable.Repeat(string.Empty, size).ToArray();
        // Android loads an app's native libraries from the app's own folder.
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, name), out IntPtr handle) ? handle : IntPtr.Zero;
        MainActivity activity = new MainActivity();
        activity.PerformCreate(null);
        Settle();
        Print(activity.Window.DecorView, 0);
        if (click >= 0) {
            ViewGroup root = activity.Window.DecorView;
            AdapterView list = (AdapterView)root.FindViewWithTag("list0");
            list.PerformItemClick(null, int.Parse(args[click + 1]), 0);
            Settle();
            Console.WriteLine();
            Print(root, 0);
        }
        return 0;
    }

    /// <summary>Runs the UI queue until nothing is queued and no worker runs, or 30 seconds pass.</summary>
    static void Settle() {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed < TimeSpan.FromSeconds(30)) {
            if (Android.OS.Looper.Drain() == 0 && !Java.Lang.Thread.Busy && Android.OS.Looper.Drain() == 0) {
                return;
            }
            System.Threading.Thread.Sleep(20);
        }
    }

    static void Print(View view, int depth) {
        string line = new string(' ', depth * 2) + view.GetType().Name;
        if (view.Id != -1) {
            line += " id=" + view.Id;
        }
        if (view.Tag != null) {
            line += " tag=" + view.Tag;
        }
        if (view.Visibility != ViewStates.Visible) {
            line += " " + view.Visibility.ToString().ToLowerInvariant();
        }
        if (view is TextView text && !string.IsNullOrEmpty(text.Text)) {
            line += " text=\"" + text.Text + "\"";
        }
        if (view is ImageView image && image.Source != null) {
            line += " image=" + image.Source + (image.Image != null ? " (" + image.Image.Length + " bytes)" : " (not loaded)");
        }
        if (view is StyledPlayerView player && player.Player is ExoPlayerImpl exo) {
            line += " player: state=" + exo.PlaybackState + " read=" + exo.CurrentPosition + " bytes";
        }
        Console.WriteLine(line);
        if (view is ViewGroup group) {
            for (int i = 0; i < group.ChildCount; i++) {
                Print(group.GetChildAt(i), depth + 1);
            }
        }
    }
}
