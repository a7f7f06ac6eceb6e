using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// The criteria of a filter being edited and the mode in which they act.
    /// </summary>
    public class FilterNodeViewModel : ViewModelBase
    {
        private ExportFilterNode _filter = new ExportFilterNode();
        private FilterModes _currentFilterMode = FilterModes.Lock;

        public ExportFilterNode Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        public FilterModes CurrentFilterMode
        {
            get => _currentFilterMode;
            set => SetProperty(ref _currentFilterMode, value);
        }

        /// <summary>
        /// True when the characteristic passes the filter in its current mode.
        /// </summary>
        public bool MatchFilter(Characteristic characteristic)
        {
            switch (CurrentFilterMode)
            {
                case FilterModes.Show:
                    return Filter.MatchFilter(characteristic);
                case FilterModes.Hide:
                    return !Filter.MatchFilter(characteristic);
                default:
                    return true;
            }
        }
    }
}
