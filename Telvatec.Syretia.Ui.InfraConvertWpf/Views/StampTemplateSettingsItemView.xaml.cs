using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.InfraConvertWpf.Selectors;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    public partial class StampTemplateSettingsItemView : UserControl
    {
        //the content controls that contains the correct stamp form for a stamp template are added
        //to this list, their ContentTemplateSelector is renewed when the selection changes
        private readonly List<ContentControl> _controlsWithStampForms = new List<ContentControl>();

        public StampTemplateSettingsItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every text change, so each comma typed becomes a point at once. Setting Text
        /// raises this handler again, but the second pass finds no comma and leaves the text as it
        /// is.
        /// </summary>
        private void TextBox_ReplaceCommaWithPoint(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Setting Text moves the caret to the start; the caret index is kept to put it
                // back. One comma replaced by one point keeps the length, so the old index still
                // fits.
                var selectionStart = tb.CaretIndex;
                tb.Text = tb.Text.Replace(",", ".");
                tb.CaretIndex = selectionStart;
            }
        }

        private void Selector_OnSelected(object sender, RoutedEventArgs e)
        {
            foreach (var control in _controlsWithStampForms)
            {
                // A fresh selector instance makes each form pick its template again for the new
                // print option.
                control.ContentTemplateSelector = new StampFormTemplateSelector();
            }
        }

        private void StampFormControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            _controlsWithStampForms.Add(sender as ContentControl);
        }
    }
}
