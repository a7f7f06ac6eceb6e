using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
	/// <summary>
	/// Row of measurement data of a project.
	/// </summary>
	[Table("DataRows")]
	public class DataRow
	{
		/// <summary>
		/// ID
		/// </summary>
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public Guid Id { get; set; }
	}
}
