using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Table read from the CAD document: title, size and the cells with their text.
	/// </summary>
	public class TableData
	{
		public string Title { get; set; }
		public int Rows { get; set; }
		public int Columns { get; set; }
		public ICollection<CadTableCell> Cells { get; set; }
	}
}
