/*
 * BinaryReader subclass whose only addition is a public method that forwards to the base reader's
 * 7-bit variable-length integer read.
 */
using System.IO;
using System.Text;

public class Base7BinaryReader : BinaryReader
{
	public Base7BinaryReader(Stream input) : base(input) { }
	public Base7BinaryReader(Stream input, Encoding encoding) : base(input, encoding) { }
	public Base7BinaryReader(Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen) { }

	public new int Read7BitEncodedInt() => base.Read7BitEncodedInt();
}
