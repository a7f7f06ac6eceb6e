using System.Globalization;
using System.Text.RegularExpressions;
using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// A layer of a page to import, and whether it is imported.
    /// </summary>
    public class Layer : ViewModelBase
    {
        private static readonly Regex UnicodeEscape = new Regex(@"\\U\+([0-9A-Fa-f]{4})");

        private string _name;
        private bool _isSelected;

        /// <summary>
        /// The name as the source file gives it; CAD files write characters outside ASCII as
        /// \U+XXXX.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (SetProperty(ref _name, value))
                {
                    OnPropertyChanged(nameof(DecodedName));
                }
            }
        }

        /// <summary>
        /// The name with each \U+XXXX written as its character.
        /// </summary>
        public string DecodedName =>
            _name == null
                ? null
                : UnicodeEscape.Replace(_name, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
