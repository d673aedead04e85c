// Stand-in for OkHttp (Square.OkHttp3), outside code that these machines can't have: a small working
// client on System.Net.Http with only the members that the app calls. Requests are real; the client's
// interceptors run in order before the network call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Square.OkHttp3 {
    public interface ICall {
        Response Execute();
    }

    public interface ICallFactory {
        ICall NewCall(Request request);
    }

    public interface IInterceptorChain {
        Request Request();

        Response Proceed(Request request);
    }

    public interface IInterceptor {
        Response Intercept(IInterceptorChain chain);
    }

    public sealed class Protocol {
        public static readonly Protocol Http11 = new Protocol(HttpVersion.Version11);
        public static readonly Protocol Http2 = new Protocol(HttpVersion.Version20);

        private Protocol(Version version) {
            Version = version;
        }

        internal Version Version { get; }
    }

    public sealed class MediaType {
    }

    public class Request {
        internal string Url;
        internal string Method = "GET";
        internal List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public Builder NewBuilder() {
            return new Builder { request = new Request { Url = Url, Method = Method, Headers = Headers.ToList() } };
        }

        public class Builder {
            internal Request request = new Request();

            public Builder Url(string url) {
                request.Url = url;
                return this;
            }

            public Builder Get() {
                request.Method = "GET";
                return this;
            }

            /// <summary>Replaces any value under this name.</summary>
            public Builder Header(string name, string value) {
                request.Headers.RemoveAll(header => string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase));
                return AddHeader(name, value);
            }

            public Builder AddHeader(string name, string value) {
                request.Headers.Add(new KeyValuePair<string, string>(name, value));
                return this;
            }

            public Request Build() {
                // Returns the builder's own request, so later calls on this builder change it;
                // OkHttp's build gives a separate request.
                return request;
            }
        }
    }

    public class ResponseBody : IDisposable {
        private readonly Stream stream;
        private readonly long length;

        internal ResponseBody(Stream stream, long length) {
            this.stream = stream;
            this.length = length;
        }

        public static ResponseBody Create(MediaType contentType, string content) {
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            return new ResponseBody(new MemoryStream(bytes), bytes.Length);
        }

        /// <summary>-1 when the length is not known.</summary>
        public long ContentLength() {
            return length;
        }

        public Stream ByteStream() {
            return stream;
        }

        public string String() {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8)) {
                return reader.ReadToEnd();
            }
        }

        public void Dispose() {
            stream.Dispose();
        }
    }

    public class Response : IDisposable {
        private Request request;
        private Protocol protocol;
        private int code;
        private string message;
        private ResponseBody body;
        internal IDictionary<string, IList<string>> Headers = new Dictionary<string, IList<string>>();

        public int Code() {
            return code;
        }

        public ResponseBody Body() {
            return body;
        }

        public void Close() {
            body?.Dispose();
        }

        public void Dispose() {
            Close();
        }

        public class Builder {
            private readonly Response response = new Response();

            public Builder Request(Request request) {
                response.request = request;
                return this;
            }

            public Builder Protocol(Protocol protocol) {
                response.protocol = protocol;
                return this;
            }

            public Builder Code(int code) {
                response.code = code;
                return this;
            }

            public Builder Message(string message) {
                response.message = message;
                return this;
            }

            public Builder Body(ResponseBody body) {
                response.body = body;
                return this;
            }

            internal Builder Header(string name, IEnumerable<string> values) {
                response.Headers[name] = values.ToList();
                return this;
            }

            public Response Build() {
                // No checks here, unlike OkHttp, which throws when the request, protocol or
                // message is missing or the code is negative.
                return response;
            }
        }
    }

    public class OkHttpClient : Java.Lang.Object, ICallFactory {
        private readonly List<IInterceptor> interceptors;
        private readonly HttpClient http;
        private readonly Version version;

        public OkHttpClient() : this(new Builder()) {
        }

        private OkHttpClient(Builder builder) {
            interceptors = builder.interceptors.ToList();
            version = builder.protocols.Max(protocol => protocol.Version);
            http = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true }) { Timeout = builder.timeout };
        }

        public ICall NewCall(Request request) {
            return new Call(this, request);
        }

        /// <summary>The network step at the end of the interceptor chain.</summary>
        private Response Send(Request request) {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.Method), request.Url) { Version = version, VersionPolicy = HttpVersionPolicy.RequestVersionOrLower };
            foreach (KeyValuePair<string, string> header in request.Headers) {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            HttpResponseMessage reply = http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            Response.Builder response = new Response.Builder().Request(request).Protocol(reply.Version.Major >= 2 ? Protocol.Http2 : Protocol.Http11).Code((int)reply.StatusCode).Message(reply.ReasonPhrase)
                .Body(new ResponseBody(reply.Content.ReadAsStreamAsync().GetAwaiter().GetResult(), reply.Content.Headers.ContentLength ?? -1));
            foreach (KeyValuePair<string, IEnumerable<string>> header in reply.Headers.Concat(reply.Content.Headers)) {
                response.Header(header.Key, header.Value);
            }
            return response.Build();
        }

        private class Call : ICall {
            private readonly OkHttpClient client;
            private readonly Request request;

            public Call(OkHttpClient client, Request request) {
                this.client = client;
                this.request = request;
            }

            public Response Execute() {
                return new Chain(client, 0, request).Proceed(request);
            }
        }

        private class Chain : IInterceptorChain {
            private readonly OkHttpClient client;
            private readonly int index;
            private readonly Request request;

            public Chain(OkHttpClient client, int index, Request request) {
                this.client = client;
                this.index = index;
                this.request = request;
            }

            public Request Request() {
                return request;
            }

            public Response Proceed(Request request) {
                if (index < client.interceptors.Count) {
                    return client.interceptors[index].Intercept(new Chain(client, index + 1, request));
                }
                return client.Send(request);
            }
        }

        public class Builder {
            internal readonly List<IInterceptor> interceptors = new List<IInterceptor>();
            internal IList<Protocol> protocols = new List<Protocol> { Protocol.Http2, Protocol.Http11 };
            internal TimeSpan timeout = TimeSpan.FromSeconds(100);

            public Builder AddInterceptor(IInterceptor interceptor) {
                interceptors.Add(interceptor);
                return this;
            }

            public Builder ReadTimeout(long timeout, Java.Util.Concurrent.TimeUnit unit) {
                // This sets one limit on the wait for response headers, while OkHttp limits each
                // read; body reads here have no time limit.
                this.timeout = TimeSpan.FromMilliseconds(unit.ToMillis(timeout));
                return this;
            }

            public Builder Protocols(IList<Protocol> protocols) {
                // Taken as given, unlike OkHttp, which rejects a list lacking HTTP/1.1; an empty
                // list fails only at Build here.
                this.protocols = protocols;
                return this;
            }

            public OkHttpClient Build() {
                return new OkHttpClient(this);
            }
        }
    }
}
