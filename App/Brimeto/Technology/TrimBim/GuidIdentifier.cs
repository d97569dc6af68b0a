using System;
using System.Globalization;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An entity identified by a GUID, as IFC GlobalIds are.
    /// </summary>
    public sealed class GuidIdentifier : BaseIdentifier
    {
        private const string IfcBase64 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        public GuidIdentifier(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        /// <summary>
        /// The 22 character IFC form: the 128 bits of the GUID (in its written order) as one 2-bit
        /// digit followed by 21 6-bit digits of the IFC base-64 alphabet.
        /// </summary>
        public string AsIfcString()
        {
            var value = UInt128.Parse(Guid.ToString("N"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var chars = new char[22];
            for (var i = 21; i >= 0; i--)
            {
                chars[i] = IfcBase64[(int)(value & 63)];
                value >>= 6;
            }

            return new string(chars);
        }

        public override string ToString() => Guid.ToString();
    }
}
