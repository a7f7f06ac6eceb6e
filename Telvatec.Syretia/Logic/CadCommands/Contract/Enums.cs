using System;

namespace Telvatec.Syretia.Logic.CadCommands.Contract
{
	/// <summary>
	/// Bit flags, so values can be combined with OR.
	/// </summary>
	[Flags]
	public enum HitTestFlags
	{
		/// <summary>
		/// Numbers used by the filters below.
		/// </summary>
		None = 0,

		/// <summary>
		/// Если объект имеет extended data registered appId, GSS_DOC,
		/// то возвращается только ID этого объекта
		/// </summary>
		Object = 1,


		/// <summary>
		/// Если объект является графическим объектом - возвращается точный hit графического элемента
		/// </summary>
		Entity = 2,


		/// <summary>
		/// Result hit in case one has Extended Data registered with appId GSS_CHARACTERISTIC_STAMP
		/// </summary>
		CharacteristicStamp = 16,


		/// <summary>
		/// Точка захвата
		/// </summary>
		GripPoint = 65536,

		/// <summary>
		/// Фильтр для элементов
		/// </summary>
		FilterEntity = 0x0000FFFF,

		/// <summary>
		/// Фильтр для всех
		/// </summary>
		FilterAll = 0x00FFFFFF
	}

	/// <summary>
	/// Kind of area hit on an annotation. None means nothing was hit.
	/// </summary>
	public enum HitType
	{
		/// <summary>
		/// Missing hit
		/// </summary>
		None = 0,

		/// <summary>
		/// Делает попадание в область перемещения объекта
		/// </summary>
		Move = 1,


		/// <summary>
		/// Производится попадание в область размера объекта
		/// </summary>
		Size = 2,


		/// <summary>
		/// Производится попадание в область поворота объекта.
		/// </summary>
		Rotate = 3
	}
}
