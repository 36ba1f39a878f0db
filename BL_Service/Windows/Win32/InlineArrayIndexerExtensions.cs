using System;

namespace Windows.Win32;

[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
internal static class InlineArrayIndexerExtensions
{
    internal static ReadOnlySpan<char> SliceAtNull(this ReadOnlySpan<char> value)
    {
        int i = value.IndexOf((char)0);
        return i < 0 ? value : value.Slice(0, i);
    }
}
