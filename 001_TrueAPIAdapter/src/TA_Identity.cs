/*
 * Wraps a native identity handle number kept by TA_Handle. Dispose(true) calls TA_ReleaseIdentity,
 * and the copy constructor takes the source object's handle value, so both objects then hold the
 * same handle.
 */
using System;

namespace TrueAPIAdapter
{
    public partial class TA_Identity : TA_Handle, System.IDisposable
    {

        public unsafe TA_Identity(TA_Identity ta_Identity)
            :
            base(ref ta_Identity.m_TA_Handle)
        {
        }

        public unsafe TA_Identity(ref uint ta_Handle)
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
                    TA_ReleaseIdentity();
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
