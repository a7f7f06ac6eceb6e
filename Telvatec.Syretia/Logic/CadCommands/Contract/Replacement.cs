/*
 * Plain data of three strings: From, To and Description, without behaviour.
 */
namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	public class Replacement
	{
		public string From { set; get; }
		public string To { set; get; }
		public string Description { set; get; }
	}
}
