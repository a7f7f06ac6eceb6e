/*
 * Orders CharacteristicViewModel items by natural string comparison of one text property, chosen
 * by Type.
 */
using System;
using System.Collections;
using Telvatec.Syretia.Ui.ViewModels;


namespace Telvatec.Syretia.Ui.InfraConvertWpf.Comparer
{
	public class CharacteristicViewModelNaturalComparer : IComparer
	{
		/// <summary>
		/// Selects which text property is compared.
		/// </summary>
		public enum CompareType
		{
			SortNumber,
			StampNumber,
			StampNumberFull,
			Title
		}

		/// <summary>
		/// Defaults to SortNumber, the enum's first value.
		/// </summary>
		public CompareType Type { get; set; }


		public int Compare(object x, object y)
		{
			// Objects of any other type become null and are compared as empty text.
			var xCharacteristicViewModel = x as CharacteristicViewModel;
			var yCharacteristicViewModel = y as CharacteristicViewModel;

			return Compare(xCharacteristicViewModel, yCharacteristicViewModel);
		}

		public int Compare(CharacteristicViewModel x, CharacteristicViewModel y)
		{
			var xText = string.Empty;
			var yText = string.Empty;

			// A missing item or text counts as "". Because the string comparer returns the length
			// difference, "" sorts before any non-empty text.
			switch (Type)
			{
				case CompareType.SortNumber:
					xText = x?.SortNumber ?? string.Empty;
					yText = y?.SortNumber ?? string.Empty;
					break;
				case CompareType.StampNumber:
					xText = x?.StampNumber ?? string.Empty;
					yText = y?.StampNumber ?? string.Empty;
					break;
				case CompareType.StampNumberFull:
					xText = x?.StampNumberFull ?? string.Empty;
					yText = y?.StampNumberFull ?? string.Empty;
					break;
				case CompareType.Title:
					xText = x?.Title ?? string.Empty;
					yText = y?.Title ?? string.Empty;
					break;
			}

			// A new comparer is created on each call.
			var comparer = new StringNaturalComparer();

			return comparer.Compare(xText, yText);
		}
	}
}
