using System;
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Stamp description passed between components. The nullable members can be left unset, unlike
	/// the plain bool and int ones.
	/// </summary>
	public class CadStamp
	{
		/// <summary>
		/// Stamp handle.
		/// </summary>
		public string Handle { get; set; }


		/// <summary>
		/// The version of permissions for making changes CarCAD.
		/// </summary>
		public int Version { get; set; }


		/// <summary>
		/// Stamp unique identifier.
		/// </summary>
		public Guid? Guid { set; get; }

		/// <summary>
		/// Characteristic handle.
		/// </summary>
		public string CharacteristicHandle { set; get; }

		/// <summary>
		/// Stamp center.
		/// </summary>
		public Point3D Center { set; get; }

		/// <summary>
		/// Point the stamp is placed at, as opposed to its Center. No default is set.
		/// </summary>
		public Point3D Destination { set; get; }

		/// <summary>
		/// Minimum coordinate field content stamp.
		/// </summary>
		public Point3D ViewExtentsMin{ set; get; }

		/// <summary>
		/// Maximum coordinate field content stamp.
		/// </summary>
		public Point3D ViewExtentsMax { get; set;  }


		/// <summary>
		/// When this feature is disabled extends are evaluated automatically.
		/// </summary>
		public bool IsCustomViewExtents { get; set; }

		/// <summary>
		/// Handle parent block CAD-file
		/// </summary>
		public string ParentCadBlockId { set; get; }

		/// <summary>
		/// Annotation of stamp.
		/// </summary>
		public string Caption { set; get; }

		/// <summary>
		/// Stamp style.
		/// </summary>
		public StampStyle Style { get; set;  }

		/// <summary>
		/// Template handle.
		/// </summary>
		public string TemplateHandle { get; set; }

		/// <summary>
		/// Stamp flags.
		/// </summary>
		public UseTemplateBitFlags? TemplateBitFlags { get; set; }

		/// <summary>
		/// Add stamp flags.
		/// </summary>
		public UseTemplateBitFlags? AddTemplateBitFlags { get; set; }

		/// <summary>
		/// Clear stamp flags.
		/// </summary>
		public UseTemplateBitFlags? ClearTemplateBitFlags { get; set; }

		/// <summary>
		/// Stamp visibility indicator.
		/// </summary>
		public bool? Visible { get; set; }

		/// <summary>
		/// Hide referense elements indicator.
		/// </summary>
		public bool? HideReferencedElements { get; set; }


		/// <summary>
		/// Outline points around the destination. This is a reference, so it is shared by copies
		/// made with ShallowCopy.
		/// </summary>
		public List<Point3D> DestinationBounds { get; set; }

		/// <summary>
		/// Target point used for the stamp. It is set separately from Destination and is not
		/// derived from it here.
		/// </summary>
		public Point3D EffectiveTarget { get; set; }


		/// <summary>
		/// MemberwiseClone copies fields one level deep. Style, DestinationBounds and other
		/// reference-type members stay shared with the source, so changing them through one copy
		/// changes the other.
		/// </summary>
		public CadStamp ShallowCopy()
		{
			return MemberwiseClone() as CadStamp;
		}

	}
}
