/*
 * Shared small types: MainActivity answers HashSource with its Hashes entries as UTF-8 bytes, and
 * Thread routes Java's Run into an overridable run(), so subclasses override run() and call
 * start().
 */
namespace FenleVan
{
    public interface HashSource
    {
        byte[] getHash(int index);
    }

    public class Video
    {
        public string watch;
        public int chunksCount;
        public string durationMs;
    }

    public class PlaybackSession
    {
    }

    /// <summary>
    /// A Java thread whose body is run().
    /// </summary>
    public class Thread : Java.Lang.Thread
    {
        public virtual void run()
        {
        }

        public void start()
        {
            Start();
        }

        public override void Run()
        {
            run();
        }
    }
}
