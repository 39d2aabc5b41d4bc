/*
 * Parses a header of two flag bytes, a ushort length, that many masked bytes and a four-byte XOR
 * key, then returns the rest of the stream, inflated when the second flag is set, in a rewound
 * MemoryStream.
 */
using System.IO;
using System.IO.Compression;

internal class MaskedPayloadReader
{
	public static MemoryStream ReadMaskedPayload(Stream stream)
	{
		BinaryReader binaryReader = new BinaryReader(stream);
		binaryReader.ReadBoolean();
		bool compressed = binaryReader.ReadBoolean();
		int length = binaryReader.ReadUInt16();
		byte[] maskedBytes = new byte[length];
		binaryReader.Read(maskedBytes, 0, length);
		byte[] key = new byte[4];
		binaryReader.Read(key, 0, 4);
		for (int i = 0; i < length; i++)
		{
			// The key repeats every four bytes, so byte 5 uses key[1].
			maskedBytes[i] ^= key[i % 4];
		}
		new BinaryReader(new MemoryStream(maskedBytes, writable: false)).ReadString();
		MemoryStream memoryStream = new MemoryStream();
		if (compressed)
		{
			new DeflateStream(binaryReader.BaseStream, CompressionMode.Decompress, leaveOpen: true).CopyTo(memoryStream);
		}
		else
		{
			CopyStream(binaryReader.BaseStream, memoryStream);
		}
		// Rewinding lets callers read the payload from its start.
		memoryStream.Position = 0L;
		return memoryStream;
	}

	private static void CopyStream(Stream source, Stream destination)
	{
		byte[] buffer = new byte[4096];
		int count;
		while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
		{
			destination.Write(buffer, 0, count);
		}
	}
}
