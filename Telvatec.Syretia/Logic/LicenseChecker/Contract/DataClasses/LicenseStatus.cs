namespace Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses
{
	/// <summary>
	/// Status of the license as the client sees it. Only HasLicense and Self are valid.
	/// </summary>
	public enum LicenseStatus
	{
		/// <summary>
		/// No answer from the license server yet.
		/// </summary>
		NotValid,
		HasLicense,
		/// <summary>
		/// The viewer runs inside the main program and uses its license.
		/// </summary>
		Self,
		DevelopmentLicense,
		ForbiddenLicense,
		InvalidResponse,
		InvalidContent,
		Error,
		AttemptedLimitReached,
		Expired,
		LicenseFileNotFound
	}
}
