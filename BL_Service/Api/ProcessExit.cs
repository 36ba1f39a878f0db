using System;

namespace BL_Service.Api;

/// <summary>
/// Ends the running process with the given exit code.
/// </summary>
public sealed class ProcessExit : IProcessExit
{
    public void Exit(int exitCode)
    {
        // Does not return; the process ends without unwinding this call.
        Environment.Exit(exitCode);
    }
}
