using System.Collections.Generic;
using Telvatec.Syretia.Ui.ViewModels.BaseClasses;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// One title pattern of the settings, and for a class mapping the localized class it applies
    /// to.
    /// </summary>
    public class TitlePatternViewModel : ViewModel
    {
        private string _pattern;
        private string _class;
        private List<string> _classes;

        public TitlePatternViewModel(string pattern)
        {
            _pattern = pattern;
        }

        public string Pattern
        {
            get => _pattern;
            set => SetProperty(ref _pattern, value);
        }

        public string Class
        {
            get => _class;
            set => SetProperty(ref _class, value);
        }

        public List<string> Classes
        {
            get => _classes;
            set => SetProperty(ref _classes, value);
        }
    }
}
