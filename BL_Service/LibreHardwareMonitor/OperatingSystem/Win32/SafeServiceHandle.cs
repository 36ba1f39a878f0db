/*
 * Wraps a Windows service or service-manager handle so it is closed through CloseServiceHandle,
 * with zero and minus one treated as invalid.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace LibreHardwareMonitor.OperatingSystem.Win32;

public sealed class SafeServiceHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool CloseServiceHandle(nint hSCObject);

    /// <summary>
    /// Passing true means this wrapper owns the handle and releases it.
    /// </summary>
    private SafeServiceHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
        return CloseServiceHandle(handle);
    }
}
