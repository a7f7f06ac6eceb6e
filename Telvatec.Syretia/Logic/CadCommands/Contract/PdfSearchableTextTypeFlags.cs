using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Which texts of an exported PDF can be searched.
	/// </summary>
	[Flags]
	public enum PdfSearchableTextTypeFlags
	{
		NoSearch = 0
	}
}
