using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BL_Service;

/// <summary>
/// Who may connect to the per-device pipes.
/// </summary>
public static class PipeAcl
{
    /// <summary>
    /// Full control for the service's own account, SYSTEM and Administrators; read and write for
    /// authenticated users. Null where the platform has no ACLs.
    /// </summary>
    public static PipeSecurity? Create()
    {
        if (!OperatingSystem.IsWindows())
            return null;

        var security = new PipeSecurity();
        using (WindowsIdentity self = WindowsIdentity.GetCurrent())
        {
            security.AddAccessRule(new PipeAccessRule(self.User!, PipeAccessRights.FullControl, AccessControlType.Allow));
        }
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
            PipeAccessRights.FullControl, AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
            PipeAccessRights.FullControl, AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
            PipeAccessRights.ReadWrite, AccessControlType.Allow));
        return security;
    }
}
