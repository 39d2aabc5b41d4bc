using System.IO;

internal class MaskedPayloadReader
{
	public static MemoryStream ReadMaskedPayload(Stream x)
	{
		BinaryReader binaryReader = new BinaryReader(x);
		binaryReader.ReadBoolean();
		bool c = binaryReader.ReadBoolean();
		int num = binaryReader.ReadUInt16();
		byte[] array = new byte[num];
		binaryReader.Read(array, 0, num);
		byte[] key = new byte[4];
		binaryReader.Read(key, 0, 4);
		for (int num4 = 0; num4 < num; num4++)
		{
			array[num4] ^= key[num4 % 4];
		}
		new BinaryReader(new MemoryStream(array, writable: false)).ReadString();
		MemoryStream memoryStream = new MemoryStream();
		if (c)
		{
			StringTable.mp(binaryReader.BaseStream, memoryStream);
		}
		else
		{
			CopyStream(binaryReader.BaseStream, memoryStream);
		}
		memoryStream.Position = 0L;
		return memoryStream;
	}

	private static void CopyStream(Stream x, Stream s)
	{
		byte[] array = new byte[4096];
		int count;
		while ((count = x.Read(array, 0, array.Length)) > 0)
		{
			s.Write(array, 0, count);
		}
	}
}
