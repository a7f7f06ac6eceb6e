using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Input for rebuilding a text from CAD elements. It holds the original handles, the original
	/// text, its position and its bounds.
	/// </summary>
	public class ParamsRepairIcpInput
	{
		public string[] OriginalCadElements { get; set; }
		public string OriginalText { get; set; }
		/// <summary>
		/// Координата.
		/// </summary>
		public Point3D TextPosition { set; get; }

		/// <summary>
		/// Габарит в координатах первоначальных данных.
		/// </summary>
		public Point3D[] BoundingBox { get; set; }
	}
}
