/*
 * Abstract contract for a document property value paired with the storage column it maps to:
 * display name, property code, table, field, type, sizes and unique index number. Only Value is
 * settable, and the protected constructor limits creation to subclasses.
 */
using System;

namespace Docman2.Data
{
	#region ValueData

	public abstract class ValueData
	{
		public abstract string Name {get;}

		public abstract string Property {get;}

		public abstract object Value {get; set;}

		/// <summary>Имя таблицы.</summary>
		public abstract string Table { get;}
		/// <summary>Имя поля.</summary>
		public abstract string Field { get;}
		/// <summary>Тип поля.</summary>
		public abstract string Type { get;}
		/// <summary>Длина поля.</summary>
		public abstract int Length { get; }
		/// <summary>Точность поля.</summary>
		public abstract int Scale { get; }
		/// <summary>Ширина поля.</summary>
		public abstract int Precision { get;}
		/// <summary>Уникальный индекс.</summary>
		public abstract int Unique { get;}

		protected ValueData()
		{
		}
	}

	#endregion ValueData
}
