/*
 * Outcome codes for a command: Success is zero, Error is one.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    public enum CommandResultEnum
    {
        Success = 0,
        Error = 1
    }
}
