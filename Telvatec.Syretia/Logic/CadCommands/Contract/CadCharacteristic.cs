using Telvatec.Syretia.CrossCutting.DataClasses;
using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Describes one characteristic block in the CAD drawing: its handle, version, guid, the
	/// elements it references and its text outline.
	/// </summary>
	public class CadCharacteristic
	{
		/// <summary>
		/// CarCAD database identifier
		/// </summary>
		public string Handle { set; get; } 


		/// <summary>
		/// Characteristic version identifier
		/// </summary>
		public int Version { get; set; }


		/// <summary>
		/// Unique guid of characteristic.
		/// </summary>
		public Guid Guid { set; get; }

		/// <summary>
		/// Handles of the CAD elements this characteristic refers to. Read alongside ViewPortIds.
		/// </summary>
		public string[] ReferencedElements { 
			set; 
			get; 
		}

		/// <summary>
		/// Viewport ids belonging to this characteristic. No default is set, so this stays null
		/// until assigned.
		/// </summary>
		public string[] ViewPortIds { set; get; }

		/// <summary>
		/// Text bounds hull.
		/// </summary>
		public ICollection<Point3D> TextBounds { set; get; }
	}
}
