/*
 * Declares the COM IServiceProvider interface, derived from IUnknown. Because of PreserveSig,
 * QueryService returns its HRESULT as an int instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace IEWebSiteLogon.UI
{
    [ComImport, ComVisible(true),
    Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }
}
