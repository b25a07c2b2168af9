/*
 * Carries one named property value as a raw byte buffer and converts it to and from text. Each
 * typed constructor first turns the input text into the form that property uses: UTF-8 bytes, a
 * boolean, or a number through the class's numeric conversions. It then stamps the enum member
 * name and copies the result into the new object with op_Assign. The string conversion reads that
 * name back to choose how to render the bytes, so the names set by the constructors and the names
 * tested there must stay identical.
 */
using System;
using System.Text;

namespace TrueAPIAdapter
{
    public partial class TA_Property
    {
        /// <summary>
        /// Raw value bytes. op_Assign copies them with Clone, and the string conversion decodes
        /// them up to the first zero byte when no name rule applies.
        /// </summary>
        public byte[] m_TA_PropData;

        /// <summary>
        /// Count of meaningful bytes, which SetSize makes equal to the buffer length. A size of 1
        /// lets the string conversion read the value as a boolean.
        /// </summary>
        public uint m_TA_PropSize;

        /// <summary>
        /// Allocated buffer length. Zero makes the string conversion return an empty string without
        /// looking at the data.
        /// </summary>
        public uint m_TA_BufLen;

        /// <summary>
        /// Enum member name stamped by the typed constructors and compared by the string conversion
        /// against fixed names. The string-to-property conversion does not set it.
        /// </summary>
        public string m_TA_PropName;

        public TA_Property()
        {
        }

        /// <summary>
        /// Builds a card property. For example, Kind with text "3" is stored through the long
        /// conversion as the number 3, not as the UTF-8 byte 0x33.
        /// </summary>
        public TA_Property(TA_Card_Property prop, string ta_String)
        {
            // Runs for every card property, and its result is kept for members the switch does not
            // list. Null text throws ArgumentNullException here, because the string conversion
            // UTF-8-encodes it before anything else.
            TA_Property TA_Temp = (TA_Property)ta_String;

            switch (prop)
            {
                case TA_Card_Property.TA_Card_Prop_Kind:
                    {
                        unsafe
                        {
                            // Kind is parsed as a 32-bit integer and widened to long. Non-numeric
                            // text throws FormatException, and text outside the Int32 range throws
                            // OverflowException.
                            TA_Temp = ((TA_Property)((long)System.Convert.ToInt32(ta_String)));
                        }
                        break;
                    }

                case TA_Card_Property.TA_Card_Prop_Created:
                    {
                        unsafe
                        {
                            TA_Temp = ((TA_Property)(System.Convert.ToInt64(ta_String)));
                        }
                        break;
                    }

                case TA_Card_Property.TA_Card_Prop_Modified:
                    {
                        unsafe
                        {
                            TA_Temp = ((TA_Property)(System.Convert.ToInt64(ta_String)));
                        }
                        break;
                    }

                case TA_Card_Property.TA_Card_Prompt_Allowed:
                    {
                        unsafe
                        {
                            TA_Temp = ((TA_Property)(System.Convert.ToInt64(ta_String)));
                        }
                        break;
                    }

                case TA_Card_Property.TA_Card_Display_DontShow:
                    {
                        unsafe
                        {
                            // Parsed as Int32 and then cast to uint, so text above Int32.MaxValue
                            // throws even though it would fit a uint. In an unchecked context "-1"
                            // becomes 4294967295.
                            TA_Temp = ((TA_Property)((uint)System.Convert.ToInt32(ta_String)));
                        }
                        break;
                    }
            }
            // The name is set after the switch because each case replaces TA_Temp with a new
            // object. Enum.GetName returns null for a value that is not a defined member.
            TA_Temp.m_TA_PropName = System.Enum.GetName(typeof(TA_Card_Property), prop);
            // A constructor cannot swap itself for the converted object, so the temporary's fields
            // and a clone of its bytes are copied in.
            op_Assign(TA_Temp);
        }

        /// <summary>
        /// Every app property is stored through the generic text conversion, where "true" or
        /// "false" in any letter case becomes a boolean.
        /// </summary>
        public TA_Property(TA_App_Property prop, string ta_String)
        {
            TA_Property TA_Temp = (TA_Property)ta_String;
            TA_Temp.m_TA_PropName = System.Enum.GetName(typeof(TA_App_Property), prop);
            op_Assign(TA_Temp);
        }

        /// <summary>
        /// Same text-only path as the app constructor; only the recorded name differs.
        /// </summary>
        public TA_Property(TA_Macro_Property prop, string ta_String)
        {
            TA_Property TA_Temp = (TA_Property)ta_String;
            TA_Temp.m_TA_PropName = System.Enum.GetName(typeof(TA_Macro_Property), prop);
            op_Assign(TA_Temp);
        }

        /// <summary>
        /// Starts from null and converts exactly once per case, with unlisted shortcut properties
        /// taking the text conversion in default.
        /// </summary>
        public TA_Property(TA_Shortcut_Property prop, string ta_String)
        {
            TA_Property TA_Temp = null;
            switch (prop)
            {
                case TA_Shortcut_Property.TA_Shortcut_Prop_Index:
                    {
                        unsafe
                        {
                            // Index is signed, so text such as "-2" is accepted. The string
                            // conversion reads it back as int.
                            TA_Temp = ((TA_Property)(System.Convert.ToInt32(ta_String)));
                        }
                        break;
                    }

                case TA_Shortcut_Property.TA_Shortcut_Prop_Ratio:
                    {
                        unsafe
                        {
                            // Ratio and Frequency are unsigned, so negative text makes
                            // Convert.ToUInt32 throw OverflowException.
                            TA_Temp = ((TA_Property)(System.Convert.ToUInt32(ta_String)));
                        }
                        break;
                    }

                case TA_Shortcut_Property.TA_Shortcut_Prop_Frequency:
                    {
                        unsafe
                        {
                            TA_Temp = ((TA_Property)(System.Convert.ToUInt32(ta_String)));
                        }
                        break;
                    }

                default:
                    {
                        TA_Temp = ((TA_Property)(ta_String));
                        break;
                    }
            }
            TA_Temp.m_TA_PropName = System.Enum.GetName(typeof(TA_Shortcut_Property), prop);
            op_Assign(TA_Temp);
        }

        /// <summary>
        /// There is no default case, so unlisted identity properties keep the text conversion done
        /// before the switch.
        /// </summary>
        public TA_Property(TA_Identity_Property prop, string ta_String)
        {
            TA_Property TA_Temp = (TA_Property)ta_String;
            switch (prop)
            {
                case TA_Identity_Property.TA_Id_Subscription:
                    {
                        unsafe
                        {
                            TA_Temp = ((TA_Property)(System.Convert.ToUInt32(ta_String)));
                        }
                        break;
                    }

                case TA_Identity_Property.TA_Id_Discovery_Allowed:
                    {
                        unsafe
                        {
                            // Both discovery flags are parsed as 64-bit numbers, not booleans, so
                            // "true" first becomes a boolean at the line above and then throws
                            // FormatException here.
                            TA_Temp = ((TA_Property)(System.Convert.ToInt64(ta_String)));
                        }
                        break;
                    }

                case TA_Identity_Property.TA_Id_VIP_Discovery_Allowed:
                    {
                        unsafe
                        {
                            TA_Temp = ((TA_Property)(System.Convert.ToInt64(ta_String)));
                        }
                        break;
                    }
            }
            TA_Temp.m_TA_PropName = System.Enum.GetName(typeof(TA_Identity_Property), prop);
            op_Assign(TA_Temp);
        }

        public TA_Property(TA_API_Context_Property prop, string ta_String)
        {
            TA_Property TA_Temp = null;
            switch (prop)
            {
                case TA_API_Context_Property.TA_API_HasSensor:
                case TA_API_Context_Property.TA_API_AllowWindowsPassword:
                case TA_API_Context_Property.TA_API_PbaEnabled:
                case TA_API_Context_Property.TA_API_SsoEnabled:
                    {
                        unsafe
                        {
                            // Convert.ToBoolean accepts "True" or "False" in any case. It throws
                            // FormatException for "1" or "0".
                            TA_Temp = ((TA_Property)(System.Convert.ToBoolean(ta_String)));
                        }
                        break;
                    }

                case TA_API_Context_Property.TA_API_LastError:
                    {
                        unsafe
                        {
                            // Enum.Parse is case-sensitive and accepts a member name or a numeric
                            // string, so "5" parses even without a matching member. Other text
                            // throws ArgumentException.
                            TA_Temp = ((TA_Property)((TA_ErrorKinds)(System.Enum.Parse(typeof(TA_ErrorKinds), ta_String))));
                        }
                        break;
                    }

                case TA_API_Context_Property.TA_API_Authenticated:
                    {
                        unsafe
                        {
                            TA_Temp = ((TA_Property)(System.Convert.ToInt64(ta_String)));
                        }
                        break;
                    }

                case TA_API_Context_Property.TA_API_ParentWindowHandle:
                    {
                        unsafe
                        {
                            // Parsed as UInt64 so any value up to UInt64.MaxValue fits; negative
                            // text throws OverflowException.
                            TA_Temp = ((TA_Property)(System.Convert.ToUInt64(ta_String)));
                        }
                        break;
                    }

                case TA_API_Context_Property.TA_API_UserEnrollmentCount:
                case TA_API_Context_Property.TA_API_PbaType:
                case TA_API_Context_Property.TA_API_OTP_Type:
                case TA_API_Context_Property.TA_API_EventMask:
                case TA_API_Context_Property.TA_API_VerifyTimeoutSecs:
                case TA_API_Context_Property.TA_API_BiometricAttemptLimit:
                case TA_API_Context_Property.TA_API_PasswordAttemptLimit:
                case TA_API_Context_Property.TA_API_SkinIndex:
                    {
                        unsafe
                        {
                            // These eight properties share one unsigned 32-bit path, and the
                            // string conversion reads each of them back as uint by name.
                            TA_Temp = ((TA_Property)(System.Convert.ToUInt32(ta_String)));
                        }
                        break;
                    }

                default:
                    {
                        TA_Temp = ((TA_Property)(ta_String));
                        break;
                    }
            }
            TA_Temp.m_TA_PropName = System.Enum.GetName(typeof(TA_API_Context_Property), prop);
            op_Assign(TA_Temp);
        }
        
        /// <summary>
        /// Copies the name, both sizes and a cloned data array, so this object never shares a
        /// buffer with the source. The source must have a non-null data array because Clone is
        /// called on it. Returns this.
        /// </summary>
        public unsafe TA_Property op_Assign(TA_Property ta_Property)
        {
            m_TA_PropName = ta_Property.m_TA_PropName;
            m_TA_PropSize = ta_Property.m_TA_PropSize;
            m_TA_BufLen = ta_Property.m_TA_BufLen;
            unsafe
            {
                m_TA_PropData = ((byte[])(ta_Property.m_TA_PropData.Clone()));
                return (this);
            }
        }
        
        /// <summary>
        /// Allocates a fresh zero-filled buffer, dropping any old bytes, and sets both lengths to
        /// match. For example, SetSize(5) gives five zero bytes with BufLen and PropSize both 5. A
        /// negative length throws OverflowException from the allocation.
        /// </summary>
        public unsafe void SetSize(int length)
        {
            m_TA_PropData = new byte[length];
            unsafe
            {
                m_TA_BufLen = ((uint)(length));
                m_TA_PropSize = m_TA_BufLen;
            }
        }
        
        /// <summary>
        /// Anything other than "true" or "false" becomes its UTF-8 bytes with no zero terminator.
        /// For example, "AB" gives two bytes and size 2. The property name is left unset.
        /// </summary>
        public static implicit operator TA_Property(string ta_String)
        {
            TA_Property TA_Output = new TA_Property();
            System.Text.UTF8Encoding myEncoding = new System.Text.UTF8Encoding();
            // Encoding runs before the boolean checks, so a null string throws
            // ArgumentNullException here.
            byte[] myData = myEncoding.GetBytes(ta_String);
            int byteIndex = 0;
            if (ta_String.ToLower() == "false")
            {
                unsafe
                {
                    return ((TA_Property)(false));
                }
            }
            if (ta_String.ToLower() == "true")
            {
                unsafe
                {
                    return ((TA_Property)(true));
                }
            }
            TA_Output.SetSize(myData.Length);
            foreach (byte byt in myData)
            {
                TA_Output.m_TA_PropData[byteIndex] = byt;
                byteIndex = (byteIndex + 1);
            }
            unsafe
            {
                return TA_Output;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: empty text for a null object, null buffer or zero length;
        /// then one-byte booleans; then a rendering chosen by name; and otherwise UTF-8 text.
        /// </summary>
        public static implicit operator string(TA_Property ta_Property)
        {
            if (object.ReferenceEquals(ta_Property, null))
                return string.Empty;
            else if (ta_Property.m_TA_PropData == null)
                return string.Empty;
            else if (ta_Property.m_TA_BufLen == 0)
                return string.Empty;

            // A one-byte payload of 0 or 1 reads as "False" or "True" whatever the name, so these
            // checks have to stay ahead of the name dispatch. Other one-byte values fall through.
            if ((ta_Property.m_TA_PropSize == 1u) && (ta_Property.m_TA_PropData[0] == 0u))
                return "False";

            if ((ta_Property.m_TA_PropSize == 1u) && (ta_Property.m_TA_PropData[0] == 1u))
                return "True";

            // Each name below is read through the same numeric type its constructor used for
            // parsing. Names not matched here fall to the text rendering at the end.
            if (ta_Property.m_TA_PropName == "TA_API_Version")
            {
                TA_API_Version_Number version;
                unsafe
                {
                    version = ((TA_API_Version_Number)(ta_Property));
                }
                // Enum.GetName returns null when the stored number has no member, so this path can
                // return null rather than an empty string.
                return System.Enum.GetName(typeof(TA_API_Version_Number), version);
            }
            if (ta_Property.m_TA_PropName == "TA_Card_Prop_Kind")
            {
                TA_Card_Kind kind;
                unsafe
                {
                    // Kind is read back as int before the enum cast, while the constructor stored
                    // it through the long conversion.
                    kind = ((TA_Card_Kind)((int)(ta_Property)));
                }
                return System.Enum.GetName(typeof(TA_Card_Kind), kind);
            }
            if (ta_Property.m_TA_PropName == "TA_API_HasSensor")
            {
                return System.Convert.ToString((bool)ta_Property);
            }
            if (ta_Property.m_TA_PropName == "TA_Card_Macro_Activated")
            {
                return System.Convert.ToString((bool)ta_Property);
            }
            if (ta_Property.m_TA_PropName == "TA_Id_User_Enrolled")
            {
                return System.Convert.ToString((bool)ta_Property);
            }
            if (ta_Property.m_TA_PropName == "TA_API_AllowWindowsPassword")
            {
                return System.Convert.ToString((bool)ta_Property);
            }
            if (ta_Property.m_TA_PropName == "TA_API_LastError")
            {
                TA_ErrorKinds lastError;
                unsafe
                {
                    lastError = ((TA_ErrorKinds)(ta_Property));
                }
                return System.Enum.GetName(typeof(TA_ErrorKinds), lastError);
            }
            if (ta_Property.m_TA_PropName == "TA_Id_Discovery_Allowed")
            {
                unsafe
                {
                    return System.Convert.ToString((long)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_Id_VIP_Discovery_Allowed")
            {
                unsafe
                {
                    return System.Convert.ToString((long)ta_Property);
                }
            }
            // These two names share one uint rendering because both constructors produce a uint
            // value for them.
            if ((ta_Property.m_TA_PropName == "TA_Id_Subscription") || (ta_Property.m_TA_PropName == "TA_Card_Display_DontShow"))
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_Card_Prop_Created")
            {
                unsafe
                {
                    return System.Convert.ToString((long)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_Card_Prop_Modified")
            {
                unsafe
                {
                    return System.Convert.ToString((long)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_Card_Prompt_Allowed")
            {
                unsafe
                {
                    return System.Convert.ToString((long)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_Authenticated")
            {
                unsafe
                {
                    return System.Convert.ToString((long)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_ParentWindowHandle")
            {
                unsafe
                {
                    return System.Convert.ToString((ulong)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_PasswordAttemptLimit")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_BiometricAttemptLimit")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_VerifyTimeoutSecs")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_UserEnrollmentCount")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_SkinIndex")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_EventMask")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_PbaType")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_OTP_Type")
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_API_PbaEnabled")
            {
                return System.Convert.ToString((bool)ta_Property);
            }
            if (ta_Property.m_TA_PropName == "TA_API_SsoEnabled")
            {
                return System.Convert.ToString((bool)ta_Property);
            }
            if ((ta_Property.m_TA_PropName == "TA_Shortcut_Prop_Ratio") || (ta_Property.m_TA_PropName == "TA_Shortcut_Prop_Frequency"))
            {
                unsafe
                {
                    return System.Convert.ToString((uint)ta_Property);
                }
            }
            if (ta_Property.m_TA_PropName == "TA_Shortcut_Prop_Index")
            {
                unsafe
                {
                    return System.Convert.ToString((int)ta_Property);
                }
            }
            // The text ends at the first zero byte, so the terminator and anything after it are
            // dropped. Example: bytes 41 42 00 43 give length 2, and the text is "AB".
            int byteCounter = ta_Property.m_TA_PropData.Length;
            System.Text.UTF8Encoding myEncoding = new System.Text.UTF8Encoding();
            int byteIndex = 0;
            foreach (byte byt in ta_Property.m_TA_PropData)
            {
                if (byt == 0)
                {
                    byteCounter = byteIndex;
                    break;
                }
                byteIndex = (byteIndex + 1);
            }
            // Decodes only the bytes before the terminator. This UTF8Encoding replaces invalid
            // byte sequences with U+FFFD instead of throwing.
            return myEncoding.GetString(ta_Property.m_TA_PropData, 0, byteCounter);
        }
    }
}
