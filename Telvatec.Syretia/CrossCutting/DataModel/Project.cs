/*
 * Holds one project row from the "Projects" table: its key, title, description and custom
 * properties, its collections of plan versions, characteristic classes, special categories, tags
 * and stamp templates, and three optional table-and-column pairs. The persistence mapping reads
 * the attributes to map the class, its key and which member it leaves out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
	[Table("Projects")]
	public class Project
	{
		/// <summary>
		/// The database generates the key when the row is inserted, so a new instance does not need
		/// to set it.
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid Id { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public string CustomProperties { get; set; }


		public ICollection<InspectionPlanVersion>           InspectionPlanVersions { get; set; }
		
		public ICollection<CharacteristicClass>             CharacteristicClasses { get; set; }
		
		public ICollection<SpecialCategory>                 SpecialCategories { get; set; }
		
		public ICollection<CharacteristicTag>               CharacteristicTags { get; set; }
		
		public ICollection<StampTemplate>                   StampTemplates { get; set; }


		/// <summary>
		/// Length, angle and roundness each take a nullable table id followed by a column name; a
		/// null id means no table is set.
		/// </summary>
		public Guid?                                        LengthTable { get; set; }

		public string                                       LengthColumn { get; set; }

		public Guid?                                        AngleTable { get; set; }

		public string                                       AngleColumn { get; set; }

		public Guid?                                        RoundnessTable { get; set; }

		public string                                       RoundnessColumn { get; set; }

		/// <summary>
		/// Reference frame of the measurements. Not stored in the project.
		/// </summary>
		[NotMapped]
		public ReferenceFrame                               ReferenceFrame { get; set; }
	}
}
