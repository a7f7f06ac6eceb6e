/*
 * Wraps a single integer Alpha; this class enforces no range.
 */
namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	public class Transparency
	{
		public int Alpha { set; get; }
	}
}
