using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Cell of a CAD table. Row and column count from zero; a merged cell spans more than one.
	/// </summary>
	public class CadTableCell
	{
		public int Row { get; set; }
		public int RowSpan { get; set; }
		public int Column { get; set; }
		public int ColumnSpan { get; set; }
		public Content Content { get; set; }
	}
}
