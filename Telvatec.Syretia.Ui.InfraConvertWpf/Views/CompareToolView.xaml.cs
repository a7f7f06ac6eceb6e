/*
 * Code-behind for a user control that passes its ComparedCharacteristicsList to any
 * CompareToolViewModel set as its data context, and reports an offset measured between two
 * transfer buttons.
 */
using System.Windows;
using System.Windows.Controls;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Views
{
    /// <summary>
    /// Interaction logic for CompareToolView.xaml
    /// </summary>
    public partial class CompareToolView : UserControl
    {
        public CompareToolView()
        {
            this.InitializeComponent();
            // Runs on every data context change, and a context of another type is ignored.
            this.DataContextChanged += (sender, args) =>
            {
                var vmdl = this.DataContext as CompareToolViewModel;
                if (vmdl != null)
                {
                    vmdl.LView = this.ComparedCharacteristicsList;
                }
            };
        }

        /// <summary>
        /// Gives TransferAllButton's origin in BigTransferAllButton's coordinates, moved left by
        /// that button's width less 70. For example, a width of 100 subtracts 30 from X.
        /// ActualWidth is 0 until layout has run.
        /// </summary>
        public Point Offset => TransferAllButton.TransformToVisual(BigTransferAllButton).Transform(new Point(0, 0)) -
                               new Vector(BigTransferAllButton.ActualWidth - 70, 0);
    }
}
