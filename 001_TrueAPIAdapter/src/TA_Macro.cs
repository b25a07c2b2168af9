/*
 * Wraps a native macro handle number kept by TA_Handle. Calling Dispose runs TA_ReleaseMacro
 * through the virtual Dispose(bool) and then suppresses finalization for the object.
 */
using System;

namespace TrueAPIAdapter
{
    public partial class TA_Macro : TA_Handle, System.IDisposable
    {

        public unsafe TA_Macro(ref uint ta_Handle)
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
                    TA_ReleaseMacro();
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
