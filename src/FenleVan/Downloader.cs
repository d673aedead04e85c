/*
 * Downloads a video as numbered chunk files into a per-video cache directory, then joins them into
 * one output file, running on a thread. A single static instance is managed by downloadVideo,
 * tryStart and the other static helpers, and the instance's events are forwarded to static
 * callbacks. run fetches the chunk URL list through getChunks and skips chunks already on disk.
 * Each missing chunk is streamed into a temporary file by handleDownload and then moved into the
 * cache. Once every chunk has succeeded, MergeFiles joins them. _state is shared between the
 * thread and cancel, and handleDownload polls it between reads.
 */
using System;
using HtmlAgilityPack;
using System.Net.Http;
using System.IO;
using Android.OS;
using System.Linq;
using Java.Net;
using Android.Net.Http;
using Square.OkHttp3;
using System.Security.Cryptography;
using Xamarin.Essentials;
using System.Collections.Generic;
using Everywhere2;

namespace FenleVan
{
    public class Downloader : Thread
    {
        public static Downloader instance;
        public static Action<long, long> OnProgress;
        public static Action<bool> OnDownloaded;
        public static Action<int> OnChunkDownloaded;
        public static Action OnDownload;
        /// <summary>
        /// Held as object and cast to OkHttpClient at each use. startDownload creates it lazily.
        /// </summary>
        object _http;
        PowerManager.WakeLock _wakeLock = null;
        string _output_path;
        public string cacheDir;
        public string outputFile;
        public Video video;
        int _chunkIndex;
        int _state;

        /*STATES
         1-> downloading
         0-> start
        -1-> cancel
         2-> done
        */

        public void cancel() { _state = -1; }
        bool canceled { get { return _state == -1; } }
        /// <summary>
        /// True only in state 0, which holds from construction until startDownload runs.
        /// </summary>
        bool started { get { return _state == 0; } }
        public bool isDownloading { get { return _state == 1; } }
        bool isDone { get { return _state == 2; } }

        public string OutputPath { get { return _output_path; } }

        public static string DownloadedPath { get { return instance?.outputFile; } }

        public event UpdateHandler onUpdate;
        public event ProgressHandler pOnProgress;
        public event ChunkHandler cOnChunkDone;
        public event DoneHandler cOnDone;

        public delegate void SizeHandler(long size);
        public delegate void UpdateHandler(long value);
        public delegate void ProgressHandler(long progress, long totalUnits);
        public delegate void ChunkHandler(int index);
        public delegate void DoneHandler(bool result);

        public Downloader(string outputPath = null)
        {
            // With no path given, a temporary file in local storage is used. Each chunk is written
            // here first and then moved into the cache.
            _output_path = outputPath == null ? Helper.LocalPath(Strings.Values.tempFile()) : outputPath;
        }

        #region merger
        /// <summary>
        /// Orders chunk files by the integer found between the first and second 'A' of the name
        /// without extension. Example: pA12 sorts after pA3. numberOfChunks is not read.
        /// </summary>
        public static bool MergeFiles(string input_path, string output_path, int numberOfChunks)
        {
            int BUFFER_SIZE = 1024 * 5;
            bool success = false;

            try
            {
                // Every file in the directory counts as a chunk. A name without that number, or a
                // duplicated number, throws, and the merge then returns false.
                var chunks = Directory.GetFiles(input_path);

                var names = new Dictionary<int, string>();
                foreach (var file in chunks)
                {

                    string nm = Path.GetFileNameWithoutExtension(file);
                    names.Add(int.Parse(nm.Split('A')[1]), file);
                }

                // Create truncates, so an older, longer output file keeps none of its bytes.
                using FileStream fileStream = new FileStream(output_path, FileMode.Create, FileAccess.Write);

                foreach (var pair in names.OrderBy(s => s.Key))
                {
                    string file = pair.Value;
                    int n = 0;
                    byte[] buffer = new byte[BUFFER_SIZE];

                    using FileStream chunkStream = new FileStream(file, FileMode.Open, FileAccess.Read);

                    while ((n = chunkStream.Read(buffer, 0, BUFFER_SIZE)) > 0)
                    {
                        fileStream.Write(buffer, 0, n);
                    }

                    chunkStream.Close();
                }
                fileStream.Close();
                // Chunks are deleted only after the output has been fully written and closed. An
                // earlier exception leaves them in place.
                foreach (string file in chunks)
                {
                    File.Delete(file);
                }
                success = true;
            }
            catch { }

            return success;
        }
        #endregion
        public override void run()
        {
            startDownload();

            List<string> _chunks = null;
            try
            {
                // 1 means keep going, 0 means handleDownload saw a cancel, and -1 means a failure.
                int state = 1;
                long offset = 0;
                _chunkIndex = 0;
                while (state == 1 && _chunkIndex < video.chunksCount)
                {
                    string chunk = cacheDir + Strings.Values.chunkName() + _chunkIndex;
                    // A chunk already cached from an earlier run is not fetched again, but its
                    // size is still added to offset so that progress counts it.
                    if (!File.Exists(chunk))
                    {
                        if (_chunks == null)
                        {
                            // The URL list is fetched once, and only when the first missing chunk
                            // is found.
                            _chunks = getChunks(video);
                        }
                        if (_chunks != null)
                        {
                            // Indexes the list by chunk number. getChunks returns a list only when
                            // its count equals chunksCount.
                            state = handleDownload(_chunks[_chunkIndex], offset);
                        }
                        else
                        {
                            state = -1;
                        }
                        if (state == 1)
                        {
                            // The temporary file becomes a chunk only on success. A partial file
                            // stays at OutputPath until the next startDownload deletes it.
                            File.Move(OutputPath, chunk);
                            OnChunkDownloaded?.Invoke(_chunkIndex);
                        }
                    }
                    if (File.Exists(chunk))
                    {
                        offset += new FileInfo(chunk).Length;
                    }
                    _chunkIndex++;
                }
                // A cancel (0) fires no done callback. A failure reports false. Success reports
                // the merge result, which also covers the case where every chunk was already
                // cached.
                if (state != 0)
                {
                    OnDownload?.Invoke();
                    cOnDone?.Invoke(state == 1 && MergeFiles(cacheDir, outputFile, video.chunksCount));
                }
            }
            catch (Exception e)
            {
                cOnDone?.Invoke(false);
            }
            // Runs after success, failure or cancel alike, so the final state is always 2.
            stopDownload();
        }

        public object getHttp()
        {
            return _http;
        }

        /// <summary>
        /// gets chunks data url
        /// if not in cache, then downloads the list into the cache
        /// 
        /// will return null if not found
        /// </summary>
        public List<string> getChunks(Video v)
        {
            List<string> retChunks = null;
            try
            {
                // Builds the request text through Helper.Call and Helper.Lookup, then decrypts it
                // with four keys and unwraps it.
                string reqData = Helper.Call(null, null, new object[]
                {
                    Helper.Lookup(Helper.Sources[int.Parse(Strings.Values.sourceIndex())], Strings.Values.sourceName()),
                    Helper.Call(this, null, null),
                    false
                }).ToString();
                reqData = Helper.Unwrap(Helper.Decrypt(reqData,
                    Helper.Key1.ToString(),
                    Helper.Key2.ToString(),
                    Helper.Key3.ToString(),
                    Helper.Key4.ToString()));

                if (!string.IsNullOrEmpty(reqData))
                {
                    // The first record names the list file. The third field of the second record,
                    // after the placeholder is replaced, is the URL the list is downloaded from.
                    string[] reqParts = reqData.Split(new string[] { Strings.Values.recordSeparator() }, StringSplitOptions.RemoveEmptyEntries);
                    string listName = reqParts[0];
                    string reqUrl = reqParts[1]
                        .Split(new string[] { Strings.Values.fieldSeparator() }, StringSplitOptions.RemoveEmptyEntries)[2]
                        .Replace(Strings.Values.urlPlaceholder(), Strings.Values.urlValue());

                    string settingsDir = Helper.LocalPath(Strings.Values.listDir());
                    string csvFile = settingsDir + Strings.Values.pathSeparator() + listName;

                    // The list is downloaded only when it is not already cached, and its Base64
                    // body is decoded by Helper.DecodeBytes.
                    if (!File.Exists(csvFile))
                    {
                        string data = Helper.DecodeBytes(Convert.FromBase64String(
                            ((OkHttpClient)_http)
                                .NewCall(new Request.Builder().Url(reqUrl).Get().Build())
                                .Execute().Body().String()));
                        if (!string.IsNullOrEmpty(data))
                        {
                            // The whole list directory is cleared before saving, so at most one
                            // list file stays cached.
                            if (Directory.Exists(settingsDir)) Directory.Delete(settingsDir, true);
                            Helper.Save(data, csvFile);
                        }
                    }
                    if (File.Exists(csvFile))
                    {
                        string csvData = File.ReadAllText(csvFile);
                        if (csvData != null && !string.IsNullOrEmpty(csvData))
                        {
                            retChunks = new List<string>();
                            string[] csvArr = csvData.Split('\n');
                            foreach (var entry in csvArr)
                            {
                                // Keeps, in file order, the lines that contain the video's watch
                                // id wrapped in the entry prefix and suffix.
                                if (entry.Contains(Strings.Values.entryPrefix() + video.watch + Strings.Values.entrySuffix()))
                                {
                                    retChunks.Add(entry);
                                }
                            }
                            // A count mismatch returns null, which run treats as a failure. Any
                            // exception also yields null.
                            if (retChunks.Count != video.chunksCount)
                            {
                                retChunks = null;
                            }
                        }
                    }
                }
            }
            catch { }

            return retChunks;
        }

        protected void startDownload()
        {
            _state = 1;
            if (_http == null)
            {
                createHttp();
            }
            // Clears any temporary file left by an earlier run. File.Delete does not throw when
            // the file is missing.
            File.Delete(_output_path);
        }

        protected void stopDownload()
        {
            _state = 2;
        }

        /// <summary>
        /// Cancels and replaces the shared instance and rebinds the static callbacks to the new one.
        /// The new thread is not started here; tryStart does that.
        /// </summary>
        public static void downloadVideo(Video v)
        {
            // Setting the old instance's state to -1 stops its handleDownload at its next read.
            instance?.cancel();
            instance?.Dispose();

            instance = new Downloader(null);
            // Calls the overload that takes a Video and only sets up paths, so the new instance
            // stays in state 0.
            instance.startDownload(v);
            instance.pOnProgress += invokeOnProgress;
            instance.cOnDone += invokeOnDownload;
            instance.cOnChunkDone += invokeOnChunkDone;
        }

        static void invokeOnChunkDone(int index)
        {
            OnChunkDownloaded?.Invoke(index);
        }

        static void invokeOnDownload(bool result)
        {
            OnDownloaded?.Invoke(result);
        }

        static void invokeOnProgress(long progress, long totalUnits)
        {
            OnProgress?.Invoke(progress, totalUnits);
        }

        /// <summary>
        /// sets up the paths for the video
        /// </summary>
        void startDownload(Video v)
        {
            video = v;
            cacheDir = Helper.LocalPath(Strings.Values.cachePrefix() + v.watch + Strings.Values.separator());
            outputFile = Helper.LocalPath(Strings.Values.outputPrefix()) + Strings.Values.separator() + v.watch +
                Strings.Values.videoExtension();
            if (!Directory.Exists(cacheDir))
            {
                Directory.CreateDirectory(cacheDir);
            }
            // Parsed with the invariant culture. A value with a '.' is multiplied by 1000, so
            // "12.5" becomes 12500.
            videoDuration = double.Parse(v.durationMs,
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture);
            if (v.durationMs.Contains('.')) videoDuration *= 1000;
        }

        public void deleteFile()
        {
            if (IsDownloaded())
            {
                File.Delete(outputFile);
            }
        }

        /// <summary>
        /// Removes the files but keeps the directory.
        /// </summary>
        public void deleteCache()
        {
            if (Directory.Exists(cacheDir))
            {
                var files = Directory.GetFiles(cacheDir);
                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
        }

        public static bool getDownloaded()
        {
            return instance != null && instance.IsDownloaded();
        }

        private bool IsDownloaded()
        {
            return File.Exists(outputFile);
        }
        public long currentSize = -1;
        double videoDuration = 892;

        public int getProgress()
        {
            double prog = 0;

            try
            {
                if (Directory.Exists(cacheDir))
                {
                    // Example: 3 files for 12 chunks gives 25. A ratio above 1 resets to 0, and
                    // any exception gives 0.
                    prog = Directory.GetFiles(cacheDir).Length;

                    double chunksCount = video.chunksCount;
                    prog /= chunksCount;
                    if (prog > 1) prog = 0;
                }
            }
            catch { }
            return (int)(prog * 100);
        }

        private void createHttp()
        {
            _http = Helper.CreateClient(Helper.CreateBuilder(Helper.ClientTimeout, Helper.ClientProtocols));
        }

        /// <summary>
        /// Returns 1 on success, 0 when cancelled during the read loop, and -1 on any failure.
        /// </summary>
        public int handleDownload(string chunk_url, long offset = 0)
        {
            var call = ((OkHttpClient)_http).NewCall(new Request.Builder().AddHeader(Strings.Values.userAgent(), Config.Agent).Url(chunk_url).Get().Build());
            Response response = null;
            Stream stream = null;
            Java.IO.OutputStream fos = null;
            int ret = 1;

            try
            {
                URL url = new URL(chunk_url);
                response = call.Execute();

                // A status other than 200 marks failure, but the length is still read. The loop
                // then does not run because it tests ret first.
                if (response.Code() != 200)
                {
                    ret = -1;
                }
                currentSize = response.Body().ContentLength();

                if (currentSize > 0)
                {
                    stream = response.Body().ByteStream();
                    fos = new Java.IO.FileOutputStream(_output_path);
                }
                else
                {
                    // When there is no positive length, the stream stays null. The ret test in the
                    // loop keeps it from being read.
                    ret = -1;
                }

                var data = new byte[4096];
                int count;

                while (ret == 1 && (count = stream.Read(data)) > 0)
                {
                    // Cancel is checked after each read, so the block just read is dropped and the
                    // file is left partial.
                    if (canceled)
                    {
                        stream.Close();
                        ret = 0;
                        break;
                    }
                    offset += count;
                    // Integer megabytes over videoDuration, as a percent capped at 99. Example:
                    // offset 250,000,000 and videoDuration 1000 give 25. totalUnits is 250, capped
                    // at videoDuration.
                    long progress = (long)(offset / 1000000L / videoDuration * 100);
                    if (progress > 99)
                    {
                        progress = 99;
                    }
                    long totalUnits = offset / 1000000;
                    if (totalUnits > videoDuration)
                    {
                        totalUnits = (long)videoDuration;
                    }
                    try
                    {
                        pOnProgress?.Invoke(progress, totalUnits);
                    }
                    catch (Exception e)
                    {

                    }
                    fos.Write(data, 0, count);
                }

            }
            catch
            {
                ret = -1;
            }
            finally
            {
                try
                {
                    if (fos != null)
                    {
                        fos.Close();
                    }
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    fos?.Dispose();
                    stream?.Dispose();
                }
                catch
                {
                }
                // Closed in its own try, so a failure closing the streams does not stop the
                // response from being closed.
                try
                {
                    response?.Close();
                    response?.Dispose();
                }
                catch
                {
                }
            }
            return ret;
        }

        public static bool tryStart()
        {
            bool result = false;
            if (instance != null)
            {
                // An instance that has left state 0 (running, cancelled or finished) is replaced
                // by a fresh one for the same video before start.
                if (!instance.started)
                {
                    downloadVideo(instance.video);
                }
                instance.start();
                result = true;
            }
            return result;
        }

        public static void clearCache()
        {
            instance?.deleteCache();
        }

        public static void removeFile()
        {
            instance?.deleteFile();
        }

        internal static int currentProgress()
        {
            if (instance != null)
            {
                return instance.getProgress();
            }
            return 0;
        }

        internal static void cancelDownload()
        {
            instance?.cancel();
        }
    }
}
