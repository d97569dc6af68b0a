/// <summary>
/// An RGBA colour with one byte per channel, engine-free so event data can carry it.
/// </summary>
public class VBColor32
{
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public static VBColor32 White => new VBColor32(255, 255, 255, 255);

    public VBColor32(byte r, byte g, byte b, byte a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}
