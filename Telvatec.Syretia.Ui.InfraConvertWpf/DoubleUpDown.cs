using System;

namespace Telvatec.Syretia.Ui.InfraConvertWpf;

public class DoubleUpDown : Xceed.Wpf.Toolkit.DoubleUpDown
{
	/// <summary>
	/// Commas become dots before parsing, so "1,5" and "1.5" give the same value.
	/// </summary>
	protected override double? ConvertTextToValue(string text)
	{
		// Besonderheiten in bestimmten .NET-Versionen umgehen
		return base.ConvertTextToValue(text.Replace(',', '.'));
	}

	protected override double DecrementValue(double value, double increment)
	{
		// Sicherstellen, dass der Wert nicht nur kleiner als der eingegebene Wert ist, sondern auch genau
		// ganzzahlig durch die Schrittgrösse teilbar ist. Floating-Point-Stuss beachten.
		var decrementedValue = Math.Ceiling((value - increment) / increment) * increment;

		// If snapping leaves the value unchanged (within 1e-10), the base step is used so the
		// value still moves.
		return Math.Abs(value - decrementedValue) < 1.0E-10 ? base.DecrementValue(value, increment) : decrementedValue;
	}

	protected override double IncrementValue(double value, double increment)
	{
		// Sicherstellen, dass der Wert nicht nur grösser als der eingegebene Wert ist, sondern auch genau
		// ganzzahlig durch die Schrittgrösse teilbar ist. Floating-Point-Stuss beachten.
		var incrementedValue = Math.Floor((value + increment) / increment) * increment;

		return Math.Abs(value - incrementedValue) < 1.0E-10 ? base.IncrementValue(value, increment) : incrementedValue;
	}
}
