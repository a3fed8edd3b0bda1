/*
 * A BinaryWriter whose WriteEndian writes an int either as BitConverter bytes reversed, when the
 * constructor's flag is set, or through the base Write(int).
 */
namespace library.data
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	
	internal class EndianWriter : BinaryWriter
	{
		private bool littleEndian;
		public EndianWriter(Stream stream, bool littleEndian) : base(stream)
		{
			this.littleEndian = littleEndian;
		}
		
		public void WriteEndian(int number)
		{
			if (this.littleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(number);
				Array.Reverse(bytes);
				this.Write(bytes);
			}
			else
			{
				this.Write(number);
			}
		}
	}
}
