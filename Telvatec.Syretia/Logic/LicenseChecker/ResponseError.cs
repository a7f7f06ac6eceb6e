/*
 * Pairs a message string with a LicenseServerResponseCodes value; both properties can be set
 * freely.
 */
namespace Telvatec.Syretia.Logic.LicenseChecker
{
	public class ResponseError
	{
		public string Message
		{
			get;
			set;
		}

		
		public LicenseServerResponseCodes Code
		{
			get;
			set;
		}
	}
}
