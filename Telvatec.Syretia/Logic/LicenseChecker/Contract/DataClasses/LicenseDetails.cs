using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses
{
	/// <summary>
	/// Details of a license as the license server reports them.
	/// </summary>
	public class LicenseDetails
	{
		public string RegistrationKey { get; set; }

		public string LicenseId { get; set; }

		public IEnumerable<ProductFeature> ProductFeatures { get; set; }

		public int Quantity { get; set; }

		public string CustomerCompany { get; set; }

		public string Distributor { get; set; }

		public DateTime Expiration { get; set; }

		public bool LicenseIsAlmostExpired { get; set; }
	}
}
