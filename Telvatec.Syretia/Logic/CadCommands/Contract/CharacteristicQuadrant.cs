using System;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Drawing field (row and column of the drawing frame) in which the stamp of a characteristic
	/// lies, as reported by the CAD document.
	/// </summary>
	public class CharacteristicQuadrant
	{
		public Guid CharacteristicId { get; set; }
		public Coordinate Coordinates { get; set; }
	}
}
