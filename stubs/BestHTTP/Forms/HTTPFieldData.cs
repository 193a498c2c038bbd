// Stand-in for BestHTTP's HTTPFieldData: one form field, text or binary.
namespace BestHTTP.Forms
{
	public class HTTPFieldData
	{
		public string Name { get; set; }
		public string FileName { get; set; }
		public string MimeType { get; set; }
		public string Text { get; set; }
		public byte[] Binary { get; set; }
	}
}
