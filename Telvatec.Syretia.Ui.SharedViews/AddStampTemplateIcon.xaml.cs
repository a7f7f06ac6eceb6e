namespace Telvatec.Syretia.Ui.SharedViews.Icons
{
    /// <summary>
    /// A stamp with a plus, for buttons that add a stamp template.
    /// </summary>
    public partial class AddStampTemplateIcon
    {
        public AddStampTemplateIcon()
        {
            InitializeComponent();
        }
    }
}
