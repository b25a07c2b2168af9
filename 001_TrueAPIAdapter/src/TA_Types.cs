/*
 * Defines the adapter's small value and handle wrappers. TA_String keeps text as UTF-8 bytes in a
 * signed-byte array for native calls. TA_Error keeps a 16-bit result code and converts it to an
 * enum name or a boolean. TA_Handle keeps a 32-bit native handle number, which the card, app and
 * context wrappers inherit and release in Dispose. TA_TrueAPI holds a shared default certificate
 * string set in its static constructor.
 */
using System;
using System.Text;

namespace TrueAPIAdapter
{
    public partial class TA_String
    {
        /// <summary>
        /// Stored bytes, with no terminator. ToNativeBytes substitutes a single zero byte only when
        /// this is null or empty.
        /// </summary>
        protected unsafe sbyte[] m_TA_String;
        
        /// <summary>
        /// Each UTF-8 byte is reinterpreted as signed, so bytes from 0x80 up become negative; for
        /// example, 0xC3 becomes -61. A null string throws ArgumentNullException.
        /// </summary>
        public TA_String(string ta_String)
        {
            System.Text.UTF8Encoding myEncoding = new System.Text.UTF8Encoding();
            
            byte[] myData = myEncoding.GetBytes(ta_String);
            
            int byteIndex = 0;
            m_TA_String = new sbyte[myData.Length];
            foreach (byte byt in myData)
            {
                m_TA_String[byteIndex] = (sbyte)byt;
                byteIndex = (byteIndex + 1);
            }
        }
        
        public TA_String(TA_String ta_String)
        {
            unsafe
            {
                // Takes the source's array reference through the sbyte[] conversion, so both
                // objects share one array.
                m_TA_String = ((sbyte[])(ta_String));
            }
        }
        
        /// <summary>
        /// Keeps the caller's array without copying, so later changes to that array show through
        /// this object.
        /// </summary>
        public unsafe TA_String(sbyte[] ta_String)
        {
            m_TA_String = ta_String;
        }
        
        public static TA_String operator +(TA_String ta_left, TA_String ta_right)
        {
            unsafe
            {
                // The result gets its own freshly encoded array, so neither operand is changed.
                return new TA_String((string)ta_left + (string)ta_right);
            }
        }
        
        public static unsafe implicit operator sbyte[](TA_String ta_String)
        {
            unsafe
            {
                // Returns the stored array itself, not a copy. A null instance throws
                // NullReferenceException.
                return ta_String.m_TA_String;
            }
        }

        /// <summary>
        /// Never returns an empty array: a null instance, a null array or zero-length text gives one
        /// zero byte, so native code always gets a terminated buffer. No terminator is added to
        /// non-empty text.
        /// </summary>
        public static unsafe sbyte[] ToNativeBytes(TA_String ta_String)
        {
            if (object.ReferenceEquals(ta_String, null))
            {
                return new sbyte[1];
            }
            else if (ta_String.m_TA_String == null || ta_String.m_TA_String.Length == 0)
            {
                return new sbyte[1];
            }
            else
            {
                return ta_String.m_TA_String;
            }
        }
        
        public static unsafe implicit operator TA_String(string ta_String)
        {
            unsafe
            {
                return new TA_String(ta_String);
            }
        }
        
        public static unsafe implicit operator TA_String(sbyte[] ta_String)
        {
            unsafe
            {
                return new TA_String(ta_String);
            }
        }
    }
    
    /// <summary>
    /// Holds a 16-bit error code, built from either error enum and readable as a short, an enum
    /// name or a bool.
    /// </summary>
    public class TA_Error
    {
        protected unsafe short m_TA_Error;
        
        public TA_Error(TA_Error ta_Error)
        {
            unsafe
            {
                m_TA_Error = ((short)(ta_Error));
            }
        }
        
        public unsafe TA_Error(ref short ta_Error)
        {
            m_TA_Error = ta_Error;
        }
        
        /// <summary>
        /// A C# conversion operator cannot take a ref parameter, so this is an ordinary static
        /// method that callers must name explicitly.
        /// </summary>
        public static unsafe TA_Error op_Implicit(ref short ta_Error)
        {
            unsafe
            {
                return new TA_Error(ref ta_Error);
            }
        }

        public static implicit operator TA_Error(TA_ErrorKinds ta_ErrorKind)
        {
            short shortedKind;
            unsafe
            {
                shortedKind = ((short)(ta_ErrorKind));
                return new TA_Error(ref shortedKind);
            }
        }
        
        /// <summary>
        /// The NativeAPI enum's number is stored as is, and the string conversion later names it
        /// through TA_ErrorKinds.
        /// </summary>
        public static implicit operator TA_Error(NativeAPI.TA_ErrorKinds ta_ErrorKind)
        {
            short shortedKind;
            unsafe
            {
                shortedKind = ((short)(ta_ErrorKind));
                return new TA_Error(ref shortedKind);
            }
        }
        
        public static unsafe implicit operator short(TA_Error ta_Error)
        {
            unsafe
            {
                return ta_Error.m_TA_Error;
            }
        }

        public static unsafe implicit operator string(TA_Error ta_Error)
        {
            unsafe
            {
                // Enum.GetName returns null for a code with no TA_ErrorKinds member.
                return System.Enum.GetName(typeof(TA_ErrorKinds), (TA_ErrorKinds)ta_Error.m_TA_Error);
            }
        }
        
        public static unsafe implicit operator bool(TA_Error ta_Error)
        {
            unsafe
            {
                // True for any nonzero code and false only for 0, so an instance can be tested
                // directly in an if.
                return ta_Error.m_TA_Error != 0;
            }
        }
    }
    
    public class TA_Exception : System.Exception
    {
        
        /// <summary>
        /// The message is the member name. For an undefined value GetName gives null, and Exception
        /// then falls back to its default message.
        /// </summary>
        public TA_Exception(TA_ErrorKinds ta_ErrorKind)
                    : 
            base(System.Enum.GetName(typeof(TA_ErrorKinds), ta_ErrorKind))
        {
        }
    }
    
    /// <summary>
    /// Base for the handle wrappers. The handle number is copied in at construction, and no member
    /// here changes it.
    /// </summary>
    public class TA_Handle
    {
        protected unsafe uint m_TA_Handle;
        
        /// <summary>
        /// The ref only passes the caller's variable. Its value is copied, so later changes to that
        /// variable do not reach this object.
        /// </summary>
        public unsafe TA_Handle(ref uint ta_Handle)
        {
            m_TA_Handle = ta_Handle;
        }
        
        /// <summary>
        /// Lets a wrapper be passed wherever a raw uint handle is expected. A null wrapper throws
        /// NullReferenceException.
        /// </summary>
        public static unsafe implicit operator uint(TA_Handle ta_Handle)
        {
            unsafe
            {
                return ta_Handle.m_TA_Handle;
            }
        }
    }
    
    public partial class TA_Card : TA_Handle, System.IDisposable
    {
        
        public unsafe TA_Card(ref uint ta_Handle)
                    : 
            base(ref ta_Handle)
        {
        }
        
        /// <summary>
        /// Only the disposing path calls TA_ReleaseCard; passing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                unsafe
                {
                    TA_ReleaseCard();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
    
    public partial class TA_App : TA_Handle, System.IDisposable
    {
        public TA_App(ref uint ta_Handle) 
            : base(ref ta_Handle)
        {
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                unsafe
                {
                    TA_ReleaseApp();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
    
    public partial class TA_Context : TA_Handle, System.IDisposable
    {
        
        /// <summary>
        /// Copies the source's handle number, so both objects hold the same handle, and disposing
        /// either one calls TA_ReleaseTrueAPIAdapterInstance.
        /// </summary>
        public unsafe TA_Context(TA_Context ta_Context)
                    : 
            base(ref ta_Context.m_TA_Handle)
        {
        }
        
        public unsafe TA_Context(ref uint ta_Handle)
                    : 
            base(ref ta_Handle)
        {
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                unsafe
                {
                    TA_ReleaseTrueAPIAdapterInstance();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    public class TA_TrueAPI
    {
        /// <summary>
        /// Public and writable, so any caller can replace the shared default.
        /// </summary>
        public static TA_String _TA_CERTIFICATE_DEFAULT;

        public TA_TrueAPI()
        {
        }

        /// <summary>
        /// Runs once, before the class's static field is first read or an instance is first
        /// created.
        /// </summary>
        static TA_TrueAPI()
        {
            unsafe
            {
                _TA_CERTIFICATE_DEFAULT = ((TA_String)(""));
            }
        }
    }
}
