using System.IO;
using System.IO.Compression;

internal class StringTable
{
	/// <summary>
	/// Copies the deflate-compressed stream x into s, decompressed
	/// </summary>
	public static void mp(Stream x, Stream s)
	{
		using (DeflateStream deflateStream = new DeflateStream(x, CompressionMode.Decompress, leaveOpen: true))
		{
			deflateStream.CopyTo(s);
		}
	}
}
