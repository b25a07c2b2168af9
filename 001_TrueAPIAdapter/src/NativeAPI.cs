using System.Runtime.InteropServices;

namespace TrueAPIAdapter
{
    /// <summary>
    /// The native TrueAPI library's release calls; each takes the handle and returns the error
    /// kind, zero on success.
    /// </summary>
    public class NativeAPI
    {
        /// <summary>
        /// These numbers must match TrueAPIAdapter.TA_ErrorKinds, since Check carries a kind across
        /// to that enum by number, not by name.
        /// </summary>
        public enum TA_ErrorKinds
        {
            TA_Success = 0,
            TA_Err_InvalidHandle = 1,
            TA_Err_HandleReleased = 2
        }

        /// <summary>
        /// The native calls return their enum as a plain integer.
        /// </summary>
        [DllImport("TrueAPI.dll")]
        public static extern TA_ErrorKinds TA_ReleaseCard(uint ta_Handle);

        [DllImport("TrueAPI.dll")]
        public static extern TA_ErrorKinds TA_ReleaseApp(uint ta_Handle);

        [DllImport("TrueAPI.dll")]
        public static extern TA_ErrorKinds TA_ReleaseTrueAPIAdapterInstance(uint ta_Handle);

        [DllImport("TrueAPI.dll")]
        public static extern TA_ErrorKinds TA_ReleaseIdentity(uint ta_Handle);

        [DllImport("TrueAPI.dll")]
        public static extern TA_ErrorKinds TA_ReleaseMacro(uint ta_Handle);

        [DllImport("TrueAPI.dll")]
        public static extern TA_ErrorKinds TA_ReleaseShortcut(uint ta_Handle);

        /// <summary>
        /// Turns a nonzero result into a TA_Exception of that kind.
        /// </summary>
        internal static void Check(TA_ErrorKinds ta_ErrorKind)
        {
            TA_Error ta_Error = ta_ErrorKind;
            if (ta_Error)
            {
                // The public enum value is made from the native one's number, so an unknown number
                // passes through as an undefined kind.
                throw new TA_Exception((TrueAPIAdapter.TA_ErrorKinds)((short)(ta_Error)));
            }
        }
    }

    public partial class TA_Card
    {
        /// <summary>
        /// A failed release throws, so the caller's code after this call does not run.
        /// </summary>
        protected void TA_ReleaseCard()
        {
            NativeAPI.Check(NativeAPI.TA_ReleaseCard(m_TA_Handle));
        }
    }

    public partial class TA_App
    {
        protected void TA_ReleaseApp()
        {
            NativeAPI.Check(NativeAPI.TA_ReleaseApp(m_TA_Handle));
        }
    }

    public partial class TA_Context
    {
        /// <summary>
        /// The context is released through the adapter-instance call, not a context-named one.
        /// </summary>
        protected void TA_ReleaseTrueAPIAdapterInstance()
        {
            NativeAPI.Check(NativeAPI.TA_ReleaseTrueAPIAdapterInstance(m_TA_Handle));
        }
    }

    public partial class TA_Identity
    {
        protected void TA_ReleaseIdentity()
        {
            NativeAPI.Check(NativeAPI.TA_ReleaseIdentity(m_TA_Handle));
        }
    }

    public partial class TA_Macro
    {
        protected void TA_ReleaseMacro()
        {
            NativeAPI.Check(NativeAPI.TA_ReleaseMacro(m_TA_Handle));
        }
    }

    public partial class TA_Shortcut
    {
        protected void TA_ReleaseShortcut()
        {
            NativeAPI.Check(NativeAPI.TA_ReleaseShortcut(m_TA_Handle));
        }
    }
}
