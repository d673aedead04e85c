/*
 * Serves bytes to ExoPlayer along one of two paths, chosen on each Open call. URIs that do not end
 * with the stream suffix go to a wrapped OkHttpDataSource. The rest are fetched with an
 * HttpWebRequest whose server certificate must also carry a pinned public key. Open stores the
 * chosen path in _isLegacy, and Read, ResponseCode, getResponseHeaders and AddListener all branch
 * on it. On the direct path, Open sets the expected byte count, Read caps each read to what
 * remains, and Close ends the transfer and releases the stream.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Com.Google.Android.Exoplayer2;
using Android.Net;
using System.Collections.Generic;
using Everywhere2;
using Com.Google.Android.Exoplayer2.Upstream;
using Android.Media;
using Java.Util;
using Square.OkHttp3;
using System.Net.Http;
using System.Linq;
using System.Net.Security;
using System.Threading;
using Java.IO;
using Java.Net;
using Com.Google.Android.Exoplayer2.Ext.Okhttp;
using Xamarin.Essentials;
using System.Security.Cryptography.X509Certificates;

namespace FenleVan
{

    /// <summary>
    /// ExoPlayer data source: URIs not ending with the stream suffix go to OkHttp, and the rest are
    /// fetched directly over connections checked by ValidateServerCertificate.
    /// </summary>
    public class DataSource : BaseDataSource
    {
        OkHttpDataSource _dash;
        int _responseCode;
        DataSpec _dataSpec;
        /// <summary>
        /// _bytesToRead is -1 when neither the request nor the response gives a length. _bytesRead
        /// counts the bytes Read has returned since the last Open.
        /// </summary>
        long _bytesToRead, _bytesRead;
        Response _response;
        Stream _file;
        /// <summary>
        /// Static, so the first instance built with a HashSource configures the handler and client,
        /// and every later instance shares them.
        /// </summary>
        static SocketsHttpHandler _handler;
        static HttpClient _client;
        public PlaybackSession session;

        public override Android.Net.Uri Uri => Android.Net.Uri.Parse(uriString);

        public string uriString;

        HashSource _hashSource;

        /// <summary>
        /// Starts true, so before any Open, ResponseCode and getResponseHeaders report the OkHttp
        /// delegate's values.
        /// </summary>
        bool _isLegacy = true;
        /// <summary>
        /// Close cancels this source and sets it to null, so a second Close skips the cancel.
        /// </summary>
        CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        bool _isActive = true;
        int _statusCode = 200;
        bool _isReady = true;
#pragma warning disable
        HttpResponseMessage _containerResponse;
#pragma warning restore

        /// <summary>
        /// Returns false if either array is null. Otherwise it compares every shared index without
        /// stopping early, and a length mismatch alone makes the result false. For example, {1,2}
        /// and {1,2,3} give false even though their first two bytes match.
        /// </summary>
        private static bool bytesEqual(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return false;
            }
            bool equal = first.Length == second.Length;
            for (int i = 0; i < first.Length && i < second.Length; i++)
            {
                equal &= first[i] == second[i];
            }
            return equal;
        }

		/// <summary>
		/// The OkHttp delegate is built for every instance. The direct path in Open reads
		/// _hashSource, which only the three-argument constructor sets.
		/// </summary>
		public DataSource(bool isNetwork, ICallFactory callFactory) : base(isNetwork)
        {
			_dash = new OkHttpDataSource(callFactory, Config.Agent);
        }

		public DataSource(bool isNetwork, ICallFactory callFactory, HashSource hashSource) : this(isNetwork, callFactory)
		{
			_hashSource = hashSource;

			if(_handler == null)
			{
				_handler = new SocketsHttpHandler();
				_handler.SslOptions.RemoteCertificateValidationCallback = ValidateServerCertificate;
				_handler.AutomaticDecompression = DecompressionMethods.All;
				_client = new HttpClient(_handler);
				_client.BaseAddress = new System.Uri(Strings.Values.baseAddress());
			}
		}

		public override long Open(DataSpec dataSpec)
		{
			uriString = dataSpec.Uri.ToString();
			// The suffix test fixes the path for this Open and for every call after it until the
			// next Open.
			_isLegacy = !uriString.EndsWith(Strings.Values.streamSuffix());

			if (_isLegacy)
			{
				return _dash.Open(dataSpec);
			}

			var position = dataSpec.Position;
			var length = dataSpec.Length;

			// Resets the counters so that a reused source does not carry counts over from its
			// previous open.
			_bytesToRead = _bytesRead = 0;

			// TransferInitializing comes before the request and TransferStarted after the
			// response, matching the listener callback order of BaseDataSource.
			TransferInitializing(dataSpec);

			// The URL is the stream scheme, then the requested URI's host, then the text of hash 0
			// without its first four characters. The requested URI's path is not part of it.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Strings.Values.streamScheme() + dataSpec.Uri.Host + Encoding.UTF8.GetString(_hashSource.getHash(0)).Substring(4));

            request.AllowReadStreamBuffering = false;

            request.Timeout = 20000;
            request.AutomaticDecompression = DecompressionMethods.GZip;

			request.ServerCertificateValidationCallback = ValidateServerCertificate;
			request.UserAgent = Config.Agent;

            if (length != -1)
            {
                // Whole-file requests with position 0 and length MaxValue send no Range
                // header. The range ends at its last byte.
                if (position != 0 || length != long.MaxValue)
                {
                    // Example: position 100 and length 50 send Range bytes=100-149.
                    request.AddRange(position, position + length - 1);
                }
            }
            else if (position != 0)
            {
                // With an unknown length (-1), the range is open-ended from position to the end of
                // the resource.
                request.AddRange(position);
            }

			// GetResponse blocks and throws WebException on error statuses, so those failures
			// surface from Open to the player.
			var response = (HttpWebResponse)request.GetResponse();
			_statusCode = (int)response.StatusCode;

			_file = response.GetResponseStream();

			var contentLength = response.ContentLength;
			// The DataSpec length wins, then the response's content length, otherwise -1. Example:
			// a DataSpec length of -1 and a ContentLength of 5000 give 5000.
			_bytesToRead = dataSpec.Length != -1 ? dataSpec.Length : contentLength != -1 ? contentLength : -1;

			TransferStarted(dataSpec);

			return _bytesToRead;
		}

        void fillResponseHeaders()
        {
            // Message headers fill the dictionary first and content headers are added after them.
            // Dictionary.Add throws if a content header key is already present.
            _responseHeaders = _containerResponse?.Headers.Select(header => header.Key).ToDictionary(key => key, CreateValueList);

            var additionalHeaders = _containerResponse?.Content.Headers.Select(header => header.Key).ToDictionary(key => key, GenerateValues);

            foreach (var kvp in additionalHeaders)
            {
                _responseHeaders.Add(kvp.Key, kvp.Value);
            }
        }

        public override int Read(byte[] buffer, int offset, int length)
        {
            if (_isLegacy)
            {
                return _dash.Read(buffer, offset, length);
            }

            // A zero-length request returns 0 before any end-of-input check.
            if (length == 0)
            {
                return 0;
            }

            if (_bytesToRead != -1)
            {
                // Example: _bytesToRead 1000 and _bytesRead 900 cap a 4096-byte request to 100
                // bytes. The next call finds 0 remaining and returns -1, meaning end of input.
                var bytesRemaining = _bytesToRead - _bytesRead;
                if (bytesRemaining == 0)
                {
                    return -1;
                }
                length = (int)Math.Min(length, bytesRemaining);
            }

            // With no stream open, returns 0 rather than -1.
            if (_file == null)
            {
                return 0;
            }

            int numbRead = _file.Read(buffer, offset, length);

            if (numbRead <= 0)
            {
                return -1;
            }

            _bytesRead += numbRead;

            BytesTransferred(numbRead);

            return numbRead;
        }

		/// <summary>
		/// Accepts the server when it passes the normal chain and name checks and any certificate in
		/// the chain has a public key whose Base64 form is in Helper.Pins.
		/// </summary>
		private bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
		{
			if (error != SslPolicyErrors.None)
				return false;
			try
			{
				foreach (X509ChainElement element in chain.ChainElements)
				{
					try
					{
						// Compares the Base64 of each certificate's raw public key bytes, walking
						// the chain in order. An exception on one element only skips that element,
						// and an exception on the chain as a whole falls through to false.
						if (Helper.Pins.Contains(Convert.ToBase64String(element.Certificate.PublicKey.EncodedKeyValue.RawData)))
							return true;
					}
					catch (Exception exp)
					{
					}
				}
			}
			catch(Exception exp)
			{
			}
			return false;
		}

		public override void Close()
        {
			// The delegate is closed on every Close, whichever path the last Open took.
			_dash.Close();

            try
            {
				if (_cancellationToken != null)
				{
					_cancellationToken.Cancel();
					_cancellationToken = null;
				}
			}
			catch(Exception e)
            {}

			// TransferEnded runs only while a direct stream is open, so it pairs with the
			// TransferStarted call in Open.
			if (_file != null)
			{
				TransferEnded();
				_file.Close();
				_file = null;
			}
		}

		public IDictionary<string, IList<string>> getResponseHeaders()
		{
			// Any exception is swallowed, and the caller then gets null.
			IDictionary<string, IList<string>> map = null;
			try
			{
				if (_isLegacy)
				{
					map = _dash.ResponseHeaders;
				}
				else
				{
					map = _responseHeaders;
				}
			}
			catch(Exception e)
			{

			}
			return map;
		}

		public int ResponseCode => _isLegacy ? _dash.ResponseCode : _statusCode;

		internal void AddListener(ITransferListener transferListener)
		{
			// On the OkHttp path, the listener is registered on both the delegate and this source.
			// On the direct path it goes only to this source, which reports through Open and Read.
			if (_isLegacy)
			{
				_dash.AddTransferListener(transferListener);
			}
			AddTransferListener(transferListener);
		}

		private IList<string> CreateValueList(string key)
		{
            return (IList<string>)_containerResponse.Headers.GetValues(key);
		}

        private IList<string> GenerateValues(string key)
        {
			return (IList<string>)_containerResponse.Content.Headers.GetValues(key);
        }

		private Dictionary<string, IList<string>> _responseHeaders;
	}
}
