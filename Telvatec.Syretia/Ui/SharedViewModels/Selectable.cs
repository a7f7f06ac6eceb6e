namespace Telvatec.Syretia.Ui.SharedViewModels
{
    /// <summary>
    /// An item with a check box: the data and whether it is selected.
    /// </summary>
    public class Selectable<T> : ViewModelBase
    {
        private bool? _isSelected = false;

        public Selectable(T data)
        {
            Data = data;
        }

        public T Data { get; }

        public bool? IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
