using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// The filter of the characteristics shown on a document.
    /// </summary>
    public class UiFilter : ViewModelBase
    {
        private FilterNodeViewModel _root = new FilterNodeViewModel();

        public FilterNodeViewModel Root
        {
            get => _root;
            set => SetProperty(ref _root, value);
        }

        /// <summary>
        /// True when the characteristic passes the filter. With ignoreMode only the criteria
        /// count, whatever the mode of the filter.
        /// </summary>
        public bool MatchFilter(Characteristic characteristic, bool ignoreMode)
        {
            return ignoreMode ? Root.Filter.MatchFilter(characteristic) : Root.MatchFilter(characteristic);
        }
    }
}
