using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Characteristic found again in the drawing. Handles and Viewports describe its elements.
	/// </summary>
	public class RefoundCharacteristic
	{
		/// <summary>
		/// Идентификатор исходного блока характеристик
		/// </summary>
		public Guid CharacteristicId { get; set; }


		/// <summary>
		/// Список элементов CAD в блоке характеристик
		/// </summary>
		public string[] Handles { get; set; }


		/// <summary>
		/// Видовые экраны с которыми сооответствуют элементы CAD в блоке характеристик
		/// </summary>
		public string[] Viewports { get; set; }
	}
}
