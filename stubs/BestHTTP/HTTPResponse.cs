// Stand-in for BestHTTP's HTTPResponse: status, reason and body of a finished request.
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		string m_DataAsText;

		internal HTTPResponse(int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message ?? "";
			Data = data ?? new byte[0];
		}

		public int StatusCode { get; }
		public string Message { get; }
		public byte[] Data { get; }

		/// <summary>2xx, or 304 (not modified).</summary>
		public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;

		public string DataAsText => m_DataAsText ??= Encoding.UTF8.GetString(Data);
	}
}
