namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Compression of PRC data in an exported PDF.
	/// </summary>
	public enum PrcCompressionLevelEnum
	{
		A3DLooseCompression
	}
}
