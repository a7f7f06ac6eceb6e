/*
 * Numbering settings: settable prefix, postfix and start number, read-only start bounds, and a
 * WPF-bindable reset command.
 */
using System.Windows.Input;

namespace Telvatec.Syretia.Logic
{
    public interface ICharacteristicNumberService
    {
        string Prefix { get; set; }
        int MinStartNumber { get; }
        int MaxStartNumber { get; }
        int StartNumber { get; set; }
        string Postfix { get; set; }
        ICommand ResetStartNumberCommand { get; }
    }
}
