/*
 * A leaf that stores its data as a string or null, converting input with ToString and mapping
 * DBNull to null. Its save steps write a null value as an empty element, which ConfigNodeFactory
 * reads back as null.
 */
using System;
using System.Xml;

namespace Aladdin.Services
{
	public class ConfigValue : ConfigNode
	{
		private string m_value;

		public override ConfigNodeType NodeType
		{
			get { return ConfigNodeType.Value; }
		}

		public object Value
		{
			get { return m_value; }
			set 
			{ 
				m_value = ( System.DBNull.Value == value)
					? null
					: ( null == value) ? null : Convert.ToString(value);
			}
		}

		/// <summary>
		/// Returns null, so code walking Nodes needs to check NodeType first.
		/// </summary>
		public override ConfigNodeCollection Nodes
		{
			get { return null; }
		}

		public ConfigValue(string name, ConfigNode parent, object value) : base( name, parent)
		{
			m_value = (null == value || System.DBNull.Value == value) ? null : value.ToString();
		}

		public ConfigValue(string name, ConfigNode parent) : base( name, parent)
		{}

		public ConfigValue(string name) : base( name)
		{}

		public ConfigValue(string name, object value) : base(name)
		{
			m_value = ( null == value || System.DBNull.Value == value) ? null : value.ToString();
		}

		protected override void SaveOpen( XmlWriter target)
		{
			if ( this.IsNull())
			{
				target.WriteElementString("v:" + EncodeName( m_name), null, null);
			}
			else
			{
				target.WriteStartElement("v:" + EncodeName( m_name));
			}
		}

		protected override void SaveData( XmlWriter target)
		{
			if ( !this.IsNull())
			{
				target.WriteString(m_value);
			}
		}

		protected override void SaveClose( XmlWriter target)
		{
			if ( !this.IsNull())
			{
				base.SaveClose(target);
			}
		}

		public bool IsNull()
		{
			return ( null == this.m_value);
		}

		public string GetString()
		{
			return this.m_value;
		}
 
		public int GetInt32()
		{
			// Uses Int32.Parse, so a null value or non-numeric text throws.
			return Int32.Parse(m_value);
		}

		public bool GetBoolean()
		{
			// Only the exact string "1" is true; "true", "0" or null give false.
			return ("1" == m_value);
		}

		public override ConfigNode Clone()
		{
			return new ConfigValue( m_name, m_value);
		}

		public override string ToString()
		{
			// E.g. "XmlConfig\db\port|5432"; a null value leaves nothing after the bar.
			return this.GetPath() + '|' + m_value;
		}
	}
}
