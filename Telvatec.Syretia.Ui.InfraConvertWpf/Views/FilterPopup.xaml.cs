/*
 * A popup view that gets its own FilterPopupViewModel from the IoC container and pushes its bound
 * Filter and MetaData properties into that model whenever they change. It stops mouse presses from
 * travelling on, focuses the name text box when that box appears, re-reads the stored filters each
 * time their drop-down opens, and discards pending name edits on losing focus.
 */
using System.Windows;
using System.Windows.Input;
using Telvatec.Syretia.Infrastructure;
using Telvatec.Syretia.Ui.SharedViewModels;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views;

/// <summary>
/// Interaktionslogik für FilterPopup.xaml
/// </summary>
public partial class FilterPopup
{
    /// <summary>
    /// The callback forwards only non-null filters, so clearing the property leaves the model's
    /// previous filter in place.
    /// </summary>
    public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
        nameof(Filter), typeof(UiFilter), typeof(FilterPopup), new PropertyMetadata(OnFilterChanged));

    /// <summary>
    /// As with Filter, a null value is not forwarded to the model.
    /// </summary>
    public static readonly DependencyProperty MetaDataProperty = DependencyProperty.Register(
        nameof(MetaData), typeof(FilterMetaData), typeof(FilterPopup), new PropertyMetadata(OnMetaDataChanged));

    /// <summary>
    /// Created by a field initializer, so the model exists before InitializeComponent runs and the
    /// XAML bindings can reach it.
    /// </summary>
    public FilterPopupViewModel Model { get; } = IocKernel.Get<FilterPopupViewModel>();

    public FilterPopup()
    {
        InitializeComponent();
    }

    private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FilterPopup popup && e.NewValue is UiFilter f)
        {
            popup.Model.Filter = f;
        }
    }

    /// <summary>
    /// The filter to display.
    /// </summary>
    public UiFilter Filter
    {
        get => (UiFilter)GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }

    private static void OnMetaDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FilterPopup popup && e.NewValue is FilterMetaData m)
        {
            popup.Model.FilterMetaData = m;
        }
    }

    /// <summary>
    /// The filter's meta data to display. Fits to <see cref="Filter"/>.
    /// </summary>
    public FilterMetaData MetaData
    {
        get => (FilterMetaData)GetValue(MetaDataProperty);
        set => SetValue(MetaDataProperty, value);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // do not bubble down to Document
        e.Handled = true;

        // Marking the event handled first still lets the base handler run.
        base.OnMouseDown(e);
    }

    private void EditFilterNameTextBox_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is bool v)
        {
            // Focus moves only when the box becomes visible; hiding it does nothing.
            if (v)
            {
                Keyboard.Focus(sender as System.Windows.Controls.TextBox);
            }
        }
    }

    /// <summary>
    /// The stored filters are a plain list, so the box reads it again each time it opens.
    /// </summary>
    private void StoredFiltersBox_OnDropDownOpened(object sender, System.EventArgs e)
    {
        StoredFiltersBox.Items.Refresh();
    }

    private void FilterPopup_OnLostFocus(object sender, RoutedEventArgs e)
    {
        // Runs the model's discard command with no parameter and no CanExecute check.
        Model.DiscardNameChangesCommand.Execute(null);
    }
}
