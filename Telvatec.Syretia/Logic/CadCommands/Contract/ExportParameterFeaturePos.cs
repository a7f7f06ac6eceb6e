namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Pixel size and resolution for a feature-position export. All values are unsigned and default
	/// to 0.
	/// </summary>
	public class ExportParameterFeaturePos
	{
		/// <summary>
		/// Width in pix.
		/// </summary>
		public uint Width { get; set; }

		/// <summary>
		/// Height in pix.
		/// </summary>
		public uint Height { get; set; }

		/// <summary>
		/// Resolution in points per inch.
		/// </summary>
		public uint Dpi { get; set; }
	}
}
