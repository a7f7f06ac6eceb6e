using System;

namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// Names a stamp by its id or the id of its compare source.
	/// </summary>
	public class ZoomToStampGuid
	{
		public Guid Id { get; set; }
	}
}
