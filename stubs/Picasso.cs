// Stand-in for Picasso (Square.Picasso), outside code that these machines can't have: only the members
// that the app calls. Load(...).Into(view) fetches the image's bytes on a worker thread and puts them
// into the ImageView on the UI thread.
using System.Net.Http;
using Android.Widget;

namespace Square.Picasso {
    public class Picasso {
        private readonly HttpClient http = new HttpClient();

        private Picasso() {
        }

        public RequestCreator Load(string path) {
            return new RequestCreator(http, path);
        }

        public class Builder {
            public Builder(Android.Content.Context context) {
            }

            public Picasso Build() {
                return new Picasso();
            }
        }
    }

    public class RequestCreator {
        private readonly HttpClient http;
        private readonly string path;

        internal RequestCreator(HttpClient http, string path) {
            this.http = http;
            this.path = path;
        }

        /// <summary>A failed load leaves the view without an image, as Picasso does without an error drawable.</summary>
        public void Into(ImageView target) {
            target.Source = path;
            new Java.Lang.Thread(() => {
                try {
                    byte[] image = http.GetByteArrayAsync(path).GetAwaiter().GetResult();
                    Android.OS.Looper.Post(() => target.Image = image);
                }
                catch (System.Exception) {
                }
            }).Start();
        }
    }
}
