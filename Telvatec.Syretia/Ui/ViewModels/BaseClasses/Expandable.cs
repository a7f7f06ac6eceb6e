using Telvatec.Syretia.Ui.SharedViewModels;

namespace Telvatec.Syretia.Ui.ViewModels.BaseClasses
{
    /// <summary>
    /// A tree item: the data and whether its children are shown.
    /// </summary>
    public class Expandable<T> : ViewModelBase
    {
        private bool _isExpanded;

        public Expandable(T data)
        {
            Data = data;
        }

        public T Data { get; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
