/*
 * BinaryWriter subclass whose only addition is a public method that forwards to the base writer's
 * 7-bit variable-length integer write.
 */
using System.IO;
using System.Text;

public class Base7BinaryWriter : BinaryWriter
{
	public Base7BinaryWriter(Stream output) : base(output) { }
	public Base7BinaryWriter(Stream output, Encoding encoding) : base(output, encoding) { }
	public Base7BinaryWriter(Stream output, Encoding encoding, bool leaveOpen) : base(output, encoding, leaveOpen) { }

	public new void Write7BitEncodedInt(int value) => base.Write7BitEncodedInt(value);
}
