/*
 * Immutable kernel warning that, unlike the document warning, names no document; it holds only the
 * message and its group name.
 */
namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// A warning of the kernel.
    /// </summary>
    public class CadKernelWarningEvent
    {
        public CadKernelWarningEvent(string message, string groupName)
        {
            Message = message;
            GroupName = groupName;
        }

        public string Message { get; }

        public string GroupName { get; }
    }
}
