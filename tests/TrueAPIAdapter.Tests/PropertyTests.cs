using System;
using TrueAPIAdapter;
using Xunit;

public class PropertyTests
{
    /// <summary>
    /// Picks the constructor overload from the runtime enum type. Anything else is cast to
    /// TA_API_Context_Property, which throws InvalidCastException for other types.
    /// </summary>
    static TA_Property Make(object prop, string text)
    {
        if (prop is TA_Card_Property c) return new TA_Property(c, text);
        if (prop is TA_App_Property a) return new TA_Property(a, text);
        if (prop is TA_Macro_Property m) return new TA_Property(m, text);
        if (prop is TA_Shortcut_Property s) return new TA_Property(s, text);
        if (prop is TA_Identity_Property i) return new TA_Property(i, text);
        return new TA_Property((TA_API_Context_Property)prop, text);
    }

    [Fact]
    public void TextBecomesNativeNumberAndReadsBack()
    {
        TA_Property p = new TA_Property(TA_Card_Property.TA_Card_Prop_Created, "258");
        // Example: 258 is 0x0102, stored as eight little-endian bytes 2, 1, 0, 0, 0, 0, 0, 0.
        Assert.Equal(new byte[] { 2, 1, 0, 0, 0, 0, 0, 0 }, p.m_TA_PropData);
        Assert.Equal("258", (string)p);
    }

    /// <summary>
    /// The native size comes from the property and is 8, 4, 1 or 0 bytes. Untyped properties keep
    /// the raw text, and a trailing zero byte is dropped on read. A 4-byte "-1" reads back
    /// unsigned. Enum-typed values read back as member names.
    /// </summary>
    [Theory]
    [InlineData(TA_Card_Property.TA_Card_Prop_Kind, "2", 8, "TA_Card_Kind_App")]
    [InlineData(TA_Card_Property.TA_Card_Display_DontShow, "-1", 4, "4294967295")]
    [InlineData(TA_Card_Property.TA_Card_Macro_Activated, "TRUE", 1, "True")]
    [InlineData((TA_App_Property)0, "AB\0", 3, "AB")]
    [InlineData((TA_Macro_Property)0, "", 0, "")]
    [InlineData(TA_Shortcut_Property.TA_Shortcut_Prop_Index, "-3", 4, "-3")]
    [InlineData(TA_Shortcut_Property.TA_Shortcut_Prop_Frequency, "7", 4, "7")]
    [InlineData(TA_Identity_Property.TA_Id_Subscription, "5", 4, "5")]
    [InlineData(TA_Identity_Property.TA_Id_VIP_Discovery_Allowed, "-6", 8, "-6")]
    [InlineData(TA_Identity_Property.TA_Id_User_Enrolled, "false", 1, "False")]
    [InlineData(TA_API_Context_Property.TA_API_SsoEnabled, "True", 1, "True")]
    [InlineData(TA_API_Context_Property.TA_API_LastError, "2", 4, "TA_Err_HandleReleased")]
    [InlineData(TA_API_Context_Property.TA_API_Authenticated, "-9", 8, "-9")]
    [InlineData(TA_API_Context_Property.TA_API_ParentWindowHandle, "18446744073709551615", 8, "18446744073709551615")]
    [InlineData(TA_API_Context_Property.TA_API_SkinIndex, "12", 4, "12")]
    public void EachKindHasItsNativeSizeAndReadsBackByName(object prop, string text, int size, string back)
    {
        TA_Property p = Make(prop, text);
        // The stored name is the enum member's name.
        Assert.Equal(Enum.GetName(prop.GetType(), prop), p.m_TA_PropName);
        Assert.Equal((uint)size, p.m_TA_PropSize);
        Assert.Equal(size, p.m_TA_PropData.Length);
        Assert.Equal(back, (string)p);
    }

    [Theory]
    [InlineData(TA_Shortcut_Property.TA_Shortcut_Prop_Index, "x", typeof(FormatException))]
    [InlineData(TA_Shortcut_Property.TA_Shortcut_Prop_Ratio, "-1", typeof(OverflowException))]
    [InlineData(TA_API_Context_Property.TA_API_HasSensor, "yes", typeof(FormatException))]
    [InlineData(TA_API_Context_Property.TA_API_LastError, "TA_Nothing", typeof(ArgumentException))]
    public void BadTextForTypedKindThrows(object prop, string text, Type error)
    {
        Assert.Throws(error, () => Make(prop, text));
    }

    [Fact]
    public void VersionAndOneByteValuesReadBackByName()
    {
        TA_Property version = 2;
        // The name is set after the implicit int conversion, so read-back uses the version form.
        version.m_TA_PropName = "TA_API_Version";
        Assert.Equal("TA_API_Version_2", (string)version);
        // A single byte 1 in an untyped property reads back as a boolean.
        Assert.Equal("True", (string)new TA_Property((TA_App_Property)0, "\u0001"));
        // A null property reads back as an empty string, not null.
        Assert.Equal("", (string)(TA_Property)null);
    }
}
