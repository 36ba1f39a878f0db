// Stand-in for System.IO.Pipes.NamedPipeServerStreamAcl off Windows, where the real Create throws
// PlatformNotSupportedException even with no ACL. Compiled into the service only off Windows: it
// creates a plain NamedPipeServerStream with the same arguments (.NET serves it as a Unix domain
// socket in the temp folder) and ignores the ACL, which such a socket can't carry.
using System.IO.Pipes;

namespace BL_Service;

internal static class NamedPipeServerStreamAcl
{
    public static NamedPipeServerStream Create(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
        PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize,
        PipeSecurity? pipeSecurity) =>
        new(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize);
}
