using System;
using System.Text;
using TrueAPIAdapter;
using Xunit;

public class StringErrorTests
{
    /// <summary>
    /// The native buffers hold sbyte, so the UTF-8 bytes are reinterpreted one by one.
    /// </summary>
    static sbyte[] Utf8(string s) { return Array.ConvertAll(Encoding.UTF8.GetBytes(s), b => (sbyte)b); }

    [Fact]
    public void StringGoesToUtf8BufferAndBack()
    {
        // Non-ASCII text checks multi-byte UTF-8, since ü and ß take two bytes each.
        TA_String s = "Grüße";
        Assert.Equal(Utf8("Grüße"), (sbyte[])s);
        Assert.Equal("Grüße", (string)s);
        Assert.Equal("Grüße, π", (string)(s + ", π"));
        // For a non-empty string, the native bytes are the same array the cast returns.
        Assert.Same((sbyte[])s, TA_String.ToNativeBytes(s));
    }

    [Fact]
    public void NativeBytesOfNullAreOneZeroByte()
    {
        // Null becomes a single zero byte, which is only a terminator.
        Assert.Equal(new sbyte[1], TA_String.ToNativeBytes(null));
    }

    [Fact]
    public void DefaultCertificateIsOneZeroByteNatively()
    {
        Assert.Empty((sbyte[])TA_TrueAPI._TA_CERTIFICATE_DEFAULT);
        // The empty managed buffer still goes native as one zero byte.
        Assert.Equal(new sbyte[1], TA_String.ToNativeBytes(TA_TrueAPI._TA_CERTIFICATE_DEFAULT));
    }

    [Fact]
    public void ErrorCodeReadsAsBoolShortAndName()
    {
        TA_Error e = NativeAPI.TA_ErrorKinds.TA_Err_HandleReleased;
        // Any nonzero code reads as true, meaning an error is present.
        Assert.True((bool)e);
        Assert.Equal((short)2, (short)e);
        Assert.Equal("TA_Err_HandleReleased", (string)e);
        Assert.Equal("TA_Err_HandleReleased", new TA_Exception(TA_ErrorKinds.TA_Err_HandleReleased).Message);
    }

    [Fact]
    public void SuccessIsFalseAndUnknownCodeHasNoName()
    {
        Assert.False((bool)(TA_Error)TA_ErrorKinds.TA_Success);
        short code = 99;
        // A code with no enum member gives a null name.
        Assert.Null((string)new TA_Error(ref code));
    }
}
