/*
 * Plain data holder whose properties can all be set freely: two LicenseStatus values, a
 * LicenseDetails object and a registration key string.
 */
using Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses;


namespace Telvatec.Syretia.Logic.LicenseChecker
{
	public class LicenseResponse
	{
		public LicenseStatus Status
		{
			get;
			set;
		}

		public LicenseStatus ViewerStatus
		{
			get;
			set;
		}

		public LicenseDetails Details
		{
			get;
			set;
		}

		public string ServiceRegistrationKey
		{
			get;
			set;
		}
	}
}
