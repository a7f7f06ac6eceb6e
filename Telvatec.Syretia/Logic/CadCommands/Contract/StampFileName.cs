/*
 * Pairs a Guid identifier with a file name string, without logic.
 */
using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	public class StampFileName
	{
		public Guid Id { get; set; }
		public string FileName { get; set; }
	}
}
