using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Template of the CAD items description.
	/// </summary>
	public class CadStampTemplate
	{
		

		/// <summary>
		/// Global persistent identidier of a template.
		/// </summary>
		public Guid Guid { get; set; }


		/// <summary>
		/// CarCAD app assigned the handle
		/// </summary>
		public string Handle { get; set; }


		/// <summary>
		/// Object version from CarCAD app.
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// Defines a name of a template. Unique id a stamp is bound on.
		/// </summary>
		public string Name { get; set; }


		/// <summary>
		/// Gets or sets an additional description.
		/// </summary>
		public string Description { get; set; }


		/// <summary>
		/// Determinates activity of a template. Indicator.
		/// </summary>
		public bool IsActive { get; set; }


		/// <summary>
		/// Stamp style.
		/// </summary>
		public StampStyle Style { get; set; }

	}
}
