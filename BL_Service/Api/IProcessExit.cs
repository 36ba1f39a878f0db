namespace BL_Service.Api;

/// <summary>
/// Ends the running process; the restart endpoint goes through it.
/// </summary>
public interface IProcessExit
{
    void Exit(int exitCode);
}
