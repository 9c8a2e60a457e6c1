using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace Aladdin.Services
{
	/// <summary>
	/// Дерево настроек, хранимое в xml файле. Корень - узел "XmlConfig"; ветви пишутся как
	/// &lt;n:ИМЯ&gt;, значения как &lt;v:ИМЯ&gt;текст&lt;/v:ИМЯ&gt;, имена кодируются EncodeName.
	/// </summary>
	public class XmlRegistry : ConfigNode
	{
		#region Constants
		private const string ROOT_NAME = "XmlConfig";
		private const string NS_NODE = "urn:xmlconfig:node";
		private const string NS_VALUE = "urn:xmlconfig:value";
		#endregion

		// файл настроек; null, пока настройки не загружены и не сохранены
		private string m_fileName;

		#region Properties
		public string FileName
		{
			get { return m_fileName; }
		}

		/// <summary>
		/// Путь реестра - это путь к его файлу.
		/// </summary>
		public override string Path
		{
			get { return m_fileName; }
		}
		#endregion

		#region Constructors
		public XmlRegistry() : base(ROOT_NAME)
		{}

		public XmlRegistry(string path) : base(ROOT_NAME)
		{
			m_fileName = path;
			this.Load();
		}
		#endregion

		#region Load
		private void Load()
		{
			XmlTextReader reader = null;

			try
			{
				reader = new XmlTextReader(m_fileName);
				// Имена вида "v:1" не годятся для разбора с пространствами имён, поэтому
				// префикс отделяет фабрика.
				reader.Namespaces = false;
				reader.MoveToContent();
				if(!reader.IsEmptyElement)
				{
					LoadChildren(this, reader);
				}
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException("Файл настроек не прочитан.", ex);
				failure.AddParameter(Const.PARM_CONFIG_FILE_PATH, m_fileName);
				throw failure;
			}
			finally
			{
				if(null != reader)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Читает дочерние элементы до закрывающего тега родителя.
		/// </summary>
		private static void LoadChildren(ConfigNode parent, XmlReader reader)
		{
			ConfigNode node = null;
			bool empty = false;

			while(reader.Read() && XmlNodeType.EndElement != reader.NodeType)
			{
				if(XmlNodeType.Element != reader.NodeType)
				{
					continue;
				}
				empty = reader.IsEmptyElement;
				node = ConfigNodeFactory.GetInstance().CreateConfigNode(parent, reader);
				if(ConfigNodeType.Node == node.NodeType && !empty)
				{
					LoadChildren(node, reader);
				}
			}
		}
		#endregion

		#region Save
		public void Save()
		{
			this.Save(m_fileName);
		}

		public void Save(string path)
		{
			XmlTextWriter writer = null;

			try
			{
				writer = new XmlTextWriter(path, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.IndentChar = '\t';
				writer.Indentation = 1;
				writer.WriteStartDocument();
				this.SaveOpen(writer);
				writer.WriteAttributeString("xmlns:n", NS_NODE);
				writer.WriteAttributeString("xmlns:v", NS_VALUE);
				this.SaveData(writer);
				this.SaveClose(writer);
				writer.WriteEndDocument();
			}
			catch(Exception ex)
			{
				AladdinException failure = new AladdinException("Файл настроек не записан.", ex);
				failure.AddParameter(Const.PARM_CONFIG_FILE_PATH, path);
				throw failure;
			}
			finally
			{
				if(null != writer)
				{
					writer.Close();
				}
			}
			m_fileName = path;
		}
		#endregion

		#region Misc
		/// <summary>
		/// Копия хранит тот же файл.
		/// </summary>
		public override ConfigNode Clone()
		{
			XmlRegistry clone = new XmlRegistry();

			clone.m_fileName = m_fileName;
			m_nodes.ForEach(new CloneBuilder(), clone);

			return clone;
		}

		/// <summary>
		/// Открывает настройки в редакторе.
		/// </summary>
		public void Edit(bool modal)
		{
			FConfigEditor editor = new FConfigEditor(this);

			if(modal)
			{
				editor.ShowDialog();
			}
			else
			{
				editor.Show();
			}
		}
		#endregion
	}
}
