using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// What an SVG export writes; the values can be combined.
	/// </summary>
	[Flags]
	public enum SvgExportFlags
	{
		ActiveLayoutWithStamps = 1,
		Color = 2
	}
}
