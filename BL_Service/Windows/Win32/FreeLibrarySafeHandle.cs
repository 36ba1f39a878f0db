namespace Windows.Win32;

[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
internal class FreeLibrarySafeHandle : System.Runtime.InteropServices.SafeHandle
{
    private static readonly System.IntPtr INVALID_HANDLE_VALUE = new System.IntPtr(0L);

    internal FreeLibrarySafeHandle()
        : base(INVALID_HANDLE_VALUE, true)
    {
    }

    internal FreeLibrarySafeHandle(System.IntPtr preexistingHandle, bool ownsHandle = true)
        : base(INVALID_HANDLE_VALUE, ownsHandle)
    {
        SetHandle(preexistingHandle);
    }

    public override bool IsInvalid => ((long)handle) == 0;

    protected override bool ReleaseHandle() => (bool)PInvoke.FreeLibrary((Windows.Win32.Foundation.HMODULE)handle);
}
