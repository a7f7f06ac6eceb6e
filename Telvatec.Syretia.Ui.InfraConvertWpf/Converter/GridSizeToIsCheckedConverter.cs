using System;
using System.Windows.Data;
using Telvatec.Syretia.Ui.ViewModels.ToolManager.Tools;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
	public class GridSizeToIsCheckedConverter : IValueConverter
	{
		/// <summary>
		/// Convert value to bool for IsChecked of ToggleButton
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both value and parameter must be GridSize; a string parameter from XAML never
			// matches and gives false.
			if (value is GridSize)
			{
				GridSize size = (GridSize)value;
				if (parameter is GridSize)
				{
					GridSize gridSize = (GridSize)parameter;
					return size == gridSize;
				}
			}

			return false;
		}

		/// <summary>
		/// Converts the bool to GridSize for IsChecked of ToggleButton
		/// </summary>
		/// <param name="value">The val.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool)
			{
				bool isChecked = (bool)value;
				if (parameter is GridSize)
				{
					GridSize gridSize = (GridSize)parameter;
					// Unchecking any button sets GridSize.None, so selections rely on the newly
					// checked button's write-back.
					return isChecked ? gridSize : GridSize.None;
				}
			}

			return GridSize.None;
		}
	}
}
