namespace Telvatec.Syretia.Logic.LicenseChecker.Contract
{
	/// <summary>
	/// Identifies the main program at the license server.
	/// </summary>
	public static class IfViewer
	{
		/// <summary>
		/// Client id of the main program in the license paths of the server.
		/// </summary>
		public const string ClientId = "IfViewer";
	}
}
