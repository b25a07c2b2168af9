/*
 * Wraps a native shortcut handle number held by TA_Handle. Dispose passes true to the virtual
 * Dispose(bool), which calls TA_ReleaseShortcut, and then suppresses finalization for the object.
 */
using System;

namespace TrueAPIAdapter
{
    public partial class TA_Shortcut : TA_Handle, System.IDisposable
    {

        public unsafe TA_Shortcut(ref uint ta_Handle)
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
                    TA_ReleaseShortcut();
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
