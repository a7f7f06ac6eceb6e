namespace Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses
{
	/// <summary>
	/// A session of a user that holds a license at the license server.
	/// </summary>
	public class Session
	{
		public string UserName { get; set; }

		public string MachineName { get; set; }

		public LicenseMode Mode { get; set; }
	}
}
