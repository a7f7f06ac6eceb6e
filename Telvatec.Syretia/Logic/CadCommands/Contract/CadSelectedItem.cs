/*
 * Holds a selected item's handle, type and viewport id as strings.
 */
namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	public class CadSelectedItem
	{
		public string Handle { get; set;}
		public string Type { get; set; }
		public string ViewPortId { get; set; }
	}
}
