using System;
using System.Windows.Data;
using Telvatec.Syretia.Ui.ViewModels;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Ui.InfraConvertWpf.Converter
{
	/// <summary>
	/// Converter for CharacteristicTagViewModel Id
	/// </summary>
	public class GuidEmptyToNullConverter : IValueConverter
	{

		/// <summary>
		/// Converts the value to itself.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Passes the source value through unchanged; only the write-back direction filters.
			return value;
		}

		/// <summary>
		/// Converts Guid.Empty to null.
		/// </summary>
		/// <param name="value">The ViewModel</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A tag or category whose Id is Guid.Empty is written back as null, so such
			// placeholders never reach the source as a selection.
			CharacteristicTagViewModel viewModel = value as CharacteristicTagViewModel;
			if (viewModel != null)
			{
				// return the viewModel only if it is not an empty tag => I can't delete empty tags!!
				if (!viewModel.CharacteristicTag.Id.Equals(Guid.Empty))
					return value;

				return null;
			}

			SpecialCategoryViewModel categoryViewModel = value as SpecialCategoryViewModel;
			if (categoryViewModel != null)
			{
				//the same as above
				if (!categoryViewModel.SpecialCategory.Id.Equals(Guid.Empty))
					return value;

				return null;
			}

			// Other values, including null, are written back unchanged.
			return value;
		}
	}
}
