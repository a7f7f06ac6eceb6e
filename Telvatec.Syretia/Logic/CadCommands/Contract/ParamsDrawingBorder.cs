/*
 * Plain data for a drawing border: column and line string arrays, two area corner points, and one
 * bool flag for each group.
 */
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	public class ParamsDrawingBorder
	{
		public string[] Columns { get; set; }
		public string[] Lines { get; set; }
		public bool ColumnLinesValid { get; set; }
		public bool AreaValid { get; set; }
		public Point3D AreaFirst { get; set; }
		public Point3D AreaSecond { get; set; }
		
	}
}
