/*
 * Holds one document property's value together with the table and column metadata copied once from
 * an Aladdin property descriptor at construction. Every metadata member then returns its copied
 * field, and only Value can be replaced later. Construction either completes or throws an
 * AladdinException carrying the property and value that failed.
 */
using System;

namespace Docman2.Data
{
	public class DbValueData : ValueData
	{
		private string m_name;
		private string m_property;
		/// <summary>
		/// The only field that can change after construction, through the Value setter.
		/// </summary>
		private object m_value;
		private string m_tableName;
		private string m_fieldName;
		private string m_fieldType;
		private int m_fieldLength;
		private int m_fieldScale;
		private int m_fieldPrecision;
		private int m_unique;

		public override string Name
		{
			get {return m_name;}
		}

		public override string Property
		{
			get {return m_property;}
		}

		public override object Value
		{
			get {return m_value;}
			set {m_value = value;}
		}

		public override string Table 
		{ 
			get {return m_tableName;} 
		}

		public override string Field 
		{ 
			get {return m_fieldName;} 
		}

		public override string Type 
		{ 
			get {return m_fieldType;} 
		}

		public override int Length 
		{ 
			get {return m_fieldLength;} 
		}

		public override int Scale 
		{ 
			get {return m_fieldScale;} 
		}

		public override int Precision 
		{ 
			get {return m_fieldPrecision;} 
		}

		public override int Unique 
		{ 
			get {return m_unique;} 
		}

		public DbValueData(Aladdin.Kernel.Reflection.Property property, object value)
		{
			try
			{
				#region Проверки
				// A null or empty Code stops construction; this exception is itself caught below
				// and wrapped.
				if (property.Code == null || String.Empty == property.Code) throw new Aladdin.Services.AladdinException("Код свойства документа не задан."); 
				#endregion Проверки

				m_fieldName = property.FieldName;
				m_fieldType = property.FieldType;
				m_fieldLength = property.FieldLength;
				m_fieldPrecision = property.FieldPrecision;
				m_fieldScale = property.FieldScale;
				m_name = property.Name;
				m_property = property.Code;
				m_tableName = property.TableName;
				m_unique = property.UniqueIndexNumber;
				m_value = value;
			}
			catch (Exception e)
			{
				// Wraps every construction failure, the Code check included, so callers always
				// receive this outer exception with the original as its inner cause.
				Aladdin.Services.AladdinException ex = new Aladdin.Services.AladdinException("Значение свойства документа не загружено.", e);
				ex.AddParameter("Свойство", property);
				ex.AddParameter("Значение", value);
				throw ex;
			}
		}

		///<summary>Краткое символьное представление объекта.</summary>
		public override string ToString()
		{
			// Convert.ToString turns a null value into an empty string, giving for example "{
			// name=Sum; value=; table=DOC; field=SUM }".
			return "{ name=" + m_name + "; value=" + Convert.ToString(m_value) + "; table=" + m_tableName + "; field=" + m_fieldName + " }";
		}
	}
}
