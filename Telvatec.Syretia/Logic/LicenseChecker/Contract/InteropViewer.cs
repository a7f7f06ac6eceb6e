namespace Telvatec.Syretia.Logic.LicenseChecker.Contract
{
	/// <summary>
	/// Identifies the viewer at the license server.
	/// </summary>
	public static class InteropViewer
	{
		/// <summary>
		/// Client id of the viewer in the license paths of the server.
		/// </summary>
		public const string ClientId = "InteropViewer";

		/// <summary>
		/// Module name of the main program; a viewer hosted in it uses the main program's license.
		/// </summary>
		public const string ViewerInIcModuleName = "Telvatec.Syretia.Ui.InfraConvertWpf.exe";
	}
}
