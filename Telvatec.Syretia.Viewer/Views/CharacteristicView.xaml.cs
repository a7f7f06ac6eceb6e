using Telvatec.Syretia.Viewer.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Telvatec.Syretia.Viewer.Views
{
  /// <summary>
  /// Represents the characteristic view.
  /// </summary>
  internal partial class CharacteristicView : UserControl
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="CharacteristicView" /> class.
    /// </summary>
    public CharacteristicView()
    {
      // Creates the "ViewModel" resource declared in XAML; Model reads it from Resources and fails
      // its cast before this call.
      this.InitializeComponent();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Forwards the bound value, null included, into the resource view model, which the XAML binds
    /// to instead of the DataContext.
    /// </summary>
    private static void OnCharacteristicChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      ((CharacteristicView)obj).Model.Characteristic = (CharacteristicViewModel)args.NewValue;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the property backing field.
    /// </summary>
    public static readonly DependencyProperty CharacteristicProperty =
      DependencyProperty.Register(nameof(Characteristic), typeof(CharacteristicViewModel), typeof(CharacteristicView), new PropertyMetadata(null, OnCharacteristicChanged));

    /// <summary>
    /// Gets or sets the characteristic.
    /// </summary>
    /// <value>The characteristic.</value>
    public CharacteristicViewModel Characteristic
    {
      get { return (CharacteristicViewModel)this.GetValue(CharacteristicProperty); }
      set { this.SetValue(CharacteristicProperty, value); }
    }

    /// <summary>
    /// Gets the model.
    /// </summary>
    public CharacteristicDetailsViewModel Model => (CharacteristicDetailsViewModel)this.Resources["ViewModel"];

    #endregion
  }
}
