// Stand-in for BestHTTP's HTTPFormUsage: how a request's fields are sent.
namespace BestHTTP.Forms
{
	public enum HTTPFormUsage
	{
		/// <summary>Multipart when binary data was added, url-encoded otherwise.</summary>
		Automatic,
		UrlEncoded,
		Multipart,
	}
}
