namespace library.data
{
	using System;
	using System.IO;
	
	/// <summary>
	/// Reads what EndianWriter writes: with the flag set, ReadInt32 reverses the four bytes it reads.
	/// </summary>
	internal class EndianReader : BinaryReader
	{
		private bool littleEndian;
		public EndianReader(Stream stream, bool littleEndian) : base(stream)
		{
			this.littleEndian = littleEndian;
		}
		
		public override int ReadInt32()
		{
			if (this.littleEndian)
			{
				byte[] bytes = this.ReadBytes(4);
				Array.Reverse(bytes);
				return BitConverter.ToInt32(bytes, 0);
			}
			return base.ReadInt32();
		}
	}
}
