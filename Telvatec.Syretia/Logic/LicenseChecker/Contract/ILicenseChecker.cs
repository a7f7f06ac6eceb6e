using System;
using System.Threading.Tasks;
using Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses;

namespace Telvatec.Syretia.Logic.LicenseChecker.Contract
{
	/// <summary>
	/// Checks, takes and frees the licence of this client at the licence server.
	/// </summary>
	public interface ILicenseChecker : IDisposable
	{
		/// <summary>
		/// Event raised when status of license changed.
		/// </summary>
		event EventHandler<LicenseStatus> StatusChanged;

		/// <summary>
		/// Event raised when session killed on license server.
		/// </summary>
		event EventHandler<LicenseStatus> SessionDied;

		/// <summary>
		/// Status of the license.
		/// </summary>
		LicenseStatus Status { get; }

		/// <summary>
		/// Runs the program in demo mode.
		/// </summary>
		bool IsDemo { get; set; }

		/// <summary>
		/// True if the Pro option is licensed.
		/// </summary>
		bool HasProOption { get; }

		/// <summary>
		/// True if the IGES option is licensed.
		/// </summary>
		bool HasIgesOption { get; }

		/// <summary>
		/// True if the status allows working.
		/// </summary>
		bool StatusValid { get; }

		/// <summary>
		/// Details of the license, null if none.
		/// </summary>
		LicenseDetails License { get; }

		/// <summary>
		/// Set calling client to use license. Reserves license in license server.
		/// </summary>
		/// <returns>True if license server allowed using license.</returns>
		bool UseLicense();

		/// <summary>
		/// Set calling client to use license. Reserves license in license server.
		/// </summary>
		/// <returns>True if license server allowed using license.</returns>
		Task<bool> UseLicenseAsync();

		/// <summary>
		/// Free calling license from license server.
		/// </summary>
		void FreeLicense();

		/// <summary>
		/// Free calling license from license server.
		/// </summary>
		Task FreeLicenseAsync();

		/// <summary>
		/// Ping server.
		/// </summary>
		/// <returns>Status of the license reported by the server.</returns>
		LicenseStatus TryContactLicenseServer(string address);
	}
}
