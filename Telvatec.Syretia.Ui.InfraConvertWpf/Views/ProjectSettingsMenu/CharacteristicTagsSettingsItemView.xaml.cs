/*
 * Code-behind whose only job is loading the view's XAML-defined content.
 */
namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views.ProjectSettingsMenu;

public partial class CharacteristicTagsSettingsItemView
{
    public CharacteristicTagsSettingsItemView()
    {
        InitializeComponent();
    }
}
