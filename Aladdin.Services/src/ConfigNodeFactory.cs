/*
 * Builds one tree node per call from the element an XmlReader is on, linking it to the given
 * parent. It accepts "node" and "value" elements with a name attribute, or element names prefixed
 * "n:" or "v:" whose rest goes through DecodeName.
 */
using System;
using System.Xml;

namespace Aladdin.Services
{
	internal class ConfigNodeFactory
	{
		private static ConfigNodeFactory g_instance = new ConfigNodeFactory();

		private ConfigNodeFactory()
		{}

		public static ConfigNodeFactory GetInstance()
		{
			return g_instance;
		}

		/// <summary>
		/// Joins the Value of each node read up to the closing tag and leaves the reader there. An
		/// empty element gives null, while &lt;v:x&gt;&lt;/v:x&gt; gives "", so null values come
		/// back as null.
		/// </summary>
		private string ParseValue( XmlReader reader)
		{
			string cr = String.Empty;

			if ( !reader.IsEmptyElement)
			{
				while ( XmlNodeType.EndElement != reader.NodeType)
				{
					reader.Read();
					cr += reader.Value;
				}
			}
			else
			{
				cr = null;
			}

			return cr;
		}

		public ConfigNode CreateConfigNode( ConfigNode parent, XmlReader reader)
		{
			string name = String.Empty;
			string prefix = String.Empty;
			string nodeValue = String.Empty;
			ConfigNode node = null;

			if ( "node" == reader.Name &&  reader.HasAttributes)
			{
				node = new ConfigNode( reader.GetAttribute("name"), parent);
			}
			else
				if ( "value" == reader.Name &&  reader.HasAttributes)
			{
				name = reader.GetAttribute("name");
				nodeValue = ParseValue(reader);
			
				node = new ConfigValue( name, parent, nodeValue);
			}
			else
			{
				// Префикс отделяется от имени здесь: файл читается без пространств имён.
				name = ConfigNode.DecodeName(reader.Name.Substring(reader.Name.IndexOf(':') + 1));
				// Without a colon, IndexOf gives -1, the prefix is empty and the default case
				// throws.
				prefix = reader.Name.Substring(0, Math.Max(0, reader.Name.IndexOf(':')));

				switch (prefix)
				{
					case "n":
						node = new ConfigNode( name, parent);					
						break;

					case "v":
						nodeValue = ParseValue(reader);
						node = new ConfigValue( name, parent, nodeValue);
						break;

					default:
						throw new Exception("Unknown namespace prefix '" + prefix + "', 'n' or 'v' required.");
				}
			}

			return node;
		}
	}
}
