using System;
using System.Collections.Generic;

namespace Telvatec.Syretia.Logic.StartParameterProcessor.Contract
{
	/// <summary>
	/// Tags and special category to give a characteristic ("Update").
	/// </summary>
	public class CharacteristicParameter
	{
		public string Action { get; set; }

		public Guid CharacteristicId { get; set; }

		/// <summary>
		/// Ids of the tags the characteristic gets, null to keep its tags.
		/// </summary>
		public IEnumerable<Guid> CharacteristicTags { get; set; }

		/// <summary>
		/// Id of the special category the characteristic gets, null to keep it.
		/// </summary>
		public Guid? SpecialCategory { get; set; }
	}
}
