using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Telvatec.Syretia.Ui.ViewModels;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
	/// <summary>
	/// Ermittelt, ob keine, alle oder nur einige Ebenen ausgewählt sind.
	/// </summary>
	public class SelectedLayersToBooleanConverter : IMultiValueConverter
	{
		/// <summary>
		/// Converts the specified value.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>
		/// true Alle Ebenen sind ausgewählt;
		/// false Keine Ebene ist ausgewählt;
		/// null Nur einige Ebenen sind ausgewählt.
		/// </returns>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only values[0] is read; the remaining bindings serve only to re-trigger conversion
			// when selection changes.
			ObservableCollection<Layer> layers = values[0] as ObservableCollection<Layer>;

			if (layers != null)
			{
				var selectedInLayers = layers.Count(c => c.IsSelected);
				// An empty collection has zero selected layers and returns false, not true.
				if (selectedInLayers == 0)
					return false;

				if (selectedInLayers.Equals(layers.Count()))
					return true;

				// Here the count is always above zero, so partial selection returns null for a
				// three-state check box.
				if (selectedInLayers > 0)
					return null;
			}
			// A non-collection or a layer list of another collection type shows unchecked.
			return false;
		}

		/// <summary>
		/// Converts the back.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetTypes">The target types.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		/// <exception cref="System.NotImplementedException"></exception>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();// die methode wird nicht benutzt
		}
	}
}
