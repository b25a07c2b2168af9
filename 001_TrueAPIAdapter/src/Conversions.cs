using System;

namespace TrueAPIAdapter
{
    public partial class TA_String
    {
        /// <summary>
        /// Decodes the UTF-8 bytes back to text; the + operator joins through this.
        /// </summary>
        public static implicit operator string(TA_String ta_String)
        {
            // Each element is cast to byte before decoding, so only its low eight bits are kept.
            // Byte runs that are not valid UTF-8 decode to replacement characters instead of
            // throwing.
            return new System.Text.UTF8Encoding().GetString(Array.ConvertAll(ta_String.m_TA_String, b => (byte)b));
        }
    }

    /// <summary>
    /// Typed values in their native binary form: little-endian, long and ulong eight bytes, int,
    /// uint and the error kind four, bool the one byte 0 or 1.
    /// </summary>
    public partial class TA_Property
    {
        private static TA_Property FromBytes(byte[] bytes)
        {
            TA_Property TA_Output = new TA_Property();
            // SetSize must leave m_TA_PropData at least bytes.Length long, or CopyTo throws.
            TA_Output.SetSize(bytes.Length);
            bytes.CopyTo(TA_Output.m_TA_PropData, 0);
            return TA_Output;
        }

        public static implicit operator TA_Property(long v) { return FromBytes(BitConverter.GetBytes(v)); }

        public static implicit operator TA_Property(int v) { return FromBytes(BitConverter.GetBytes(v)); }

        public static implicit operator TA_Property(uint v) { return FromBytes(BitConverter.GetBytes(v)); }

        public static implicit operator TA_Property(ulong v) { return FromBytes(BitConverter.GetBytes(v)); }

        public static implicit operator TA_Property(bool v) { return FromBytes(BitConverter.GetBytes(v)); }

        /// <summary>
        /// The error kind is stored through int, so it takes four bytes like any int.
        /// </summary>
        public static implicit operator TA_Property(TA_ErrorKinds v) { return (int)v; }

        /// <summary>
        /// These reads need at least as many bytes as the type's size, or BitConverter throws.
        /// Reading int from an eight-byte value gives its low half.
        /// </summary>
        public static explicit operator int(TA_Property p) { return BitConverter.ToInt32(p.m_TA_PropData, 0); }

        public static explicit operator long(TA_Property p) { return BitConverter.ToInt64(p.m_TA_PropData, 0); }

        public static explicit operator uint(TA_Property p) { return BitConverter.ToUInt32(p.m_TA_PropData, 0); }

        public static explicit operator ulong(TA_Property p) { return BitConverter.ToUInt64(p.m_TA_PropData, 0); }

        /// <summary>
        /// Any nonzero first byte reads as true. An empty value throws.
        /// </summary>
        public static explicit operator bool(TA_Property p) { return p.m_TA_PropData[0] != 0; }

        public static explicit operator TA_ErrorKinds(TA_Property p) { return (TA_ErrorKinds)(int)p; }

        /// <summary>
        /// Values outside 1 to 3 come back unchecked as undefined enum values.
        /// </summary>
        public static explicit operator TA_API_Version_Number(TA_Property p) { return (TA_API_Version_Number)(int)p; }
    }
}
