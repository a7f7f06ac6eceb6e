using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Result of a hit test on an annotation. HitType says which handle area was hit: move, size or
	/// rotate.
	/// </summary>
	public class AnnotationHit
	{
		/// <summary>
		/// Mtext handle.
		/// </summary>
		public string Handle { get; set; }

		/// <summary>
		/// Type of hit on annotation object.
		/// </summary>
		public HitType HitType { get; set; }

		/// <summary>
		/// Factor allocation to shifted selection triangle.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// Rotation ange.
		/// </summary>
		public double Angle { get; set; }

		/// <summary>
		/// Location in 2 dimensions.
		/// </summary>
		public Point3D Position { get; set; }

		/// <summary>
		/// Font size in T-CAD Basket coordinates
		/// </summary>
		public double FontSize { get; set; }

		/// <summary>
		/// Stamp gabarites (to widen, high).
		/// </summary>
		public Point3D Size { get; set; }
	}
}
