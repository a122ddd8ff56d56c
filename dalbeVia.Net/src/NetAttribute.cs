using System;

namespace dalbeVia.Net
{
	/// <summary>
	/// Описывает заметку метода, который сможет обработать входящие данные.
	/// Если результат обработки == false, то пакет будет удален безусловно.
	/// </summary>
	public abstract class NetAttribute : Attribute
	{
		/// <summary>
		/// Название метода для проверки.
		/// Метод должен принимать два параметра:
		/// - NetPeer - Пир.
		/// - NetMessage - Данные.
		/// </summary>
		public string ConditionMethod;
		
		/// <summary>
		/// Abstract with a protected constructor, so only derived attributes can mark handler
		/// methods.
		/// </summary>
		protected NetAttribute() { }
	}
}
