namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views.ApplicationSettings
{
    using System.Windows;
    using System.Windows.Controls;
    using Telvatec.Syretia.CrossCutting.DataModel;
    using Telvatec.Syretia.Ui.ViewModels.ApplicationSettings;

    public partial class ApplicationSettingsImportView : UserControl
    {
        /// <summary>
        /// Named XAML elements are null until InitializeComponent has run.
        /// </summary>
        public ApplicationSettingsImportView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A tag box of a row shows whether the row's ICP id gets that tag.
        /// </summary>
        private void TagCheckBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox box && box.Tag is CategoryMapperListItemViewModel row && box.DataContext is CharacteristicTag tag)
            {
                box.IsChecked = row.IsTagAssigned(tag);
            }
        }

        /// <summary>
        /// Assigns the tag to the row's ICP id or takes it away.
        /// </summary>
        private void TagCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox box && box.Tag is CategoryMapperListItemViewModel row && box.DataContext is CharacteristicTag tag)
            {
                row.SetTagAssigned(tag, box.IsChecked == true);
            }
        }
    }
}
