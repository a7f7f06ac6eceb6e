namespace Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses
{
	/// <summary>
	/// What a client uses the license for; sent as number in the session.
	/// </summary>
	public enum LicenseMode
	{
		/// <summary>
		/// The main program.
		/// </summary>
		Client,
		/// <summary>
		/// The viewer.
		/// </summary>
		Viewer,
		/// <summary>
		/// Only checks the license server.
		/// </summary>
		Check
	}
}
