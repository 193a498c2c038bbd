// Stand-in for BestHTTP's HTTPRequest, over System.Net.Http: sends on a worker and calls back on the main thread
// (through the frame pump). Only this machine is reached: a request to another host than a loopback one (localhost,
// 127.x.x.x, ::1) goes to the local stand-in of the game's servers (GameServerAddress: <base><host>/<path>?<query>),
// which is started in this process when nothing listens there; anything that would leave the machine fails at once
// with an "offline" error response. Redirects are not followed; file:// addresses are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Forms;
using PlatformStubs;

namespace BestHTTP
{
	/// <summary>
	/// Only Get and Post exist in this stub, while BestHTTP's HTTPMethods also has Head, Put,
	/// Delete, Patch and other verbs; ToHttpMethod therefore maps anything that is not Post to Get.
	/// </summary>
	public enum HTTPMethods
	{
		Get,
		Post,
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);
	public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);

	public class HTTPRequest
	{
		const int ChunkSize = 64 * 1024;

		/// <summary>
		/// This client never stores or sends cookies, while BestHTTP keeps a cookie jar by default.
		/// It also never follows redirects, while BestHTTP does by default, so a 3xx reply reaches
		/// the callback as it came.
		/// </summary>
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false, UseCookies = false })
		{
			Timeout = System.Threading.Timeout.InfiniteTimeSpan,
		};

		readonly List<HTTPFieldData> m_Fields = new List<HTTPFieldData>();

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
		}

		public Uri Uri { get; set; }
		public HTTPMethods MethodType { get; set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public OnDownloadProgressDelegate OnProgress;
		public OnUploadProgressDelegate OnUploadProgress;
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
		public HTTPFormUsage FormUsage { get; set; } = HTTPFormUsage.Automatic;

		public void AddField(string fieldName, string value)
			=> m_Fields.Add(new HTTPFieldData { Name = fieldName, Text = value ?? "" });

		public void AddBinaryData(string fieldName, byte[] content) => AddBinaryData(fieldName, content, null, null);

		public void AddBinaryData(string fieldName, byte[] content, string fileName) => AddBinaryData(fieldName, content, fileName, null);

		public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
			=> m_Fields.Add(new HTTPFieldData { Name = fieldName, FileName = fileName, MimeType = mimeType ?? "application/octet-stream", Binary = content ?? new byte[0] });

		public List<HTTPFieldData> GetFormFields() => m_Fields;

		public HTTPRequest Send()
		{
			MainThreadPump.EnsureRunning();
			Uri target = GameServerAddress.ToLocal(Uri);
			if (target == null)
			{
				UnityEngine.Debug.LogWarning("HTTP request not sent (offline: only this machine is reached): " + Uri);
				MainThreadPump.Post(() => Callback?.Invoke(this, new HTTPResponse(0, "offline", null)));
				return this;
			}
			Task.Run(() => Run(target));
			return this;
		}

		async Task Run(Uri target)
		{
			string error;
			try
			{
				HTTPResponse response = target.IsFile ? await ReadFile(target) : await SendHttp(target);
				MainThreadPump.Post(() => Callback?.Invoke(this, response));
				return;
			}
			catch (OperationCanceledException)
			{
				error = "timed out after " + Timeout;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			// A request that got no reply (refused, timed out) answers with no response, as the caller expects.
			MainThreadPump.Post(() =>
			{
				UnityEngine.Debug.LogWarning("HTTP request failed: " + Uri + " - " + error);
				Callback?.Invoke(this, null);
			});
		}

		async Task<HTTPResponse> ReadFile(Uri target)
		{
			byte[] data = await File.ReadAllBytesAsync(target.LocalPath);
			ReportDownload(data.Length, data.Length);
			return new HTTPResponse(200, "OK", data);
		}

		/// <summary>Sends once; when nothing listens on the game servers' local base, starts their stand-in and retries once.</summary>
		async Task<HTTPResponse> SendHttp(Uri target)
		{
			try
			{
				return await SendHttpOnce(target);
			}
			catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError && GameServerAddress.IsOnBase(target))
			{
				LocalGameServer.TryStart();
				return await SendHttpOnce(target);
			}
		}

		async Task<HTTPResponse> SendHttpOnce(Uri target)
		{
			using var cancel = new CancellationTokenSource(Timeout);
			using var message = new HttpRequestMessage(ToHttpMethod(MethodType), target);
			if (m_Fields.Count > 0 && MethodType != HTTPMethods.Get)
				message.Content = await BuildContent(cancel.Token);

			using HttpResponseMessage reply = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
			long length = reply.Content.Headers.ContentLength ?? -1;
			using Stream stream = await reply.Content.ReadAsStreamAsync(cancel.Token);
			var body = new MemoryStream();
			var buffer = new byte[ChunkSize];
			int read;
			while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
			{
				body.Write(buffer, 0, read);
				ReportDownload(body.Length, length >= 0 ? length : body.Length);
			}
			return new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, body.ToArray());
		}

		static HttpMethod ToHttpMethod(HTTPMethods method) => method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get;

		/// <summary>The fields as a form (multipart or url-encoded), buffered so that upload progress can be reported.</summary>
		async Task<HttpContent> BuildContent(CancellationToken token)
		{
			bool multipart = FormUsage == HTTPFormUsage.Multipart
				|| (FormUsage == HTTPFormUsage.Automatic && m_Fields.Exists(f => f.Binary != null));
			HttpContent form;
			if (multipart)
			{
				var parts = new MultipartFormDataContent();
				foreach (HTTPFieldData field in m_Fields)
				{
					if (field.Binary != null)
					{
						var part = new ByteArrayContent(field.Binary);
						part.Headers.ContentType = MediaTypeHeaderValue.Parse(field.MimeType);
						parts.Add(part, field.Name, field.FileName ?? field.Name);
					}
					else
					{
						parts.Add(new StringContent(field.Text), field.Name);
					}
				}
				form = parts;
			}
			else
			{
				var pairs = new List<KeyValuePair<string, string>>();
				foreach (HTTPFieldData field in m_Fields)
					pairs.Add(new KeyValuePair<string, string>(field.Name, field.Text ?? ""));
				form = new FormUrlEncodedContent(pairs);
			}
			byte[] data = await form.ReadAsByteArrayAsync(token);
			var upload = new UploadContent(data, (sent, total) => ReportUpload(sent, total));
			upload.Headers.ContentType = form.Headers.ContentType;
			form.Dispose();
			return upload;
		}

		void ReportUpload(long uploaded, long total)
		{
			if (OnUploadProgress != null)
				MainThreadPump.Post(() => OnUploadProgress?.Invoke(this, uploaded, total));
		}

		void ReportDownload(long downloaded, long total)
		{
			if (OnProgress != null)
				MainThreadPump.Post(() => OnProgress?.Invoke(this, downloaded, total));
		}

		sealed class UploadContent : HttpContent
		{
			readonly byte[] m_Data;
			readonly Action<long, long> m_Progress;

			public UploadContent(byte[] data, Action<long, long> progress)
			{
				m_Data = data;
				m_Progress = progress;
			}

			protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
			{
				int sent = 0;
				while (sent < m_Data.Length)
				{
					int count = Math.Min(ChunkSize, m_Data.Length - sent);
					await stream.WriteAsync(m_Data, sent, count);
					sent += count;
					m_Progress(sent, m_Data.Length);
				}
			}

			protected override bool TryComputeLength(out long length)
			{
				length = m_Data.Length;
				return true;
			}
		}
	}
}
