namespace Telvatec.Syretia.Logic.LicenseChecker.Contract.DataClasses
{
	/// <summary>
	/// A feature that a license unlocks.
	/// </summary>
	public class ProductFeature
	{
		public string Name { get; set; }
	}
}
