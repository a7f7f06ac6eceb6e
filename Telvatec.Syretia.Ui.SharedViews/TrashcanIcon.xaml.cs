namespace Telvatec.Syretia.Ui.SharedViews.Icons
{
    /// <summary>
    /// A waste bin, for delete buttons.
    /// </summary>
    public partial class TrashcanIcon
    {
        public TrashcanIcon()
        {
            InitializeComponent();
        }
    }
}
