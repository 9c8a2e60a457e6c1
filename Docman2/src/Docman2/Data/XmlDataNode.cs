using System;
using System.Collections;
using Aladdin.Services;

namespace Docman2.Data
{
	internal class XmlDataNode : DataNode
	{
		private ConfigNode m_type;
		private ConfigNode m_node;
		private ValueData[] m_values;
		private XmlDataNode m_parent;
		private ExternalData m_tag;
		private WriterBehavior m_processing;

		/// <summary> Содержит краткое наименование документа. </summary>
		public override string DisplayName
		{
			get { return m_node.GetString("#display_name"); }
		}

		/// <summary> Содержит полное наименование документа. Условие not null. </summary>
		public override string Name
		{
			get { return m_node.GetString("item_name"); }
		}

		/// <summary>
		/// Содержит наименование статуса. Может равняться null если нет t_items.
		/// </summary>
		public override string State
		{
			get 
			{
				if (m_node.Nodes.Contains("item_state"))
					return m_node.GetString("item_state");
				return null;
			}
		}

		/// <summary>
		/// Содержит комментарий. Может равняться null если нет t_items.
		/// </summary>
		public override string Remark
		{
			get
			{
				if (m_node.Nodes.Contains("item_remark"))
					return m_node.GetString("item_remark");
				return null;
			}
		}

		/// <summary> Возвращает TRUE если документ информационный. </summary>
		public override bool IsItem
		{
			// A value node named "item_remark" is written only for item documents; the check is by
			// node name, as in Remark.
			get { return m_node.Nodes.ContainsValue("item_remark"); }
		}

		/// <summary> Содержит идентификатор документа. </summary>
		public override string Id
		{
			get { return m_node.GetString("id"); }
		}
		
		/// <summary>
		/// Содержит корневой тип документа.
		/// </summary>
		public override string Code
		{
			get { return m_node.Name; }
		}

		public override DataNode Parent
		{
			get { return m_parent; }
		}

		public override string Type
		{
			get { return m_type.Name; }
		}

		/// <summary> Содержит имя типа. </summary>
		public override string TypeName
		{
			get { return m_type.GetString("TYPE_NAME"); }
		}

		/// <summary> Содержит поведение. </summary>
		public override WriterBehavior Processing
		{
			get { return m_processing; }
			set { m_processing = value; }
		}

		public override ValueData[] Values
		{
			get { return m_values; }
		}

		public override ExternalData Tag
		{
			get { return m_tag; }
		}


		public XmlDataNode(ConfigNode type, DataNode parent, ConfigNode recordNode)
		{
			ConfigValue val;
			ArrayList values = null;

			try
			{
				values = new ArrayList(recordNode.Nodes.Count);

				// A parent of any other DataNode type makes this cast throw, and the whole record
				// fails to load.
				m_parent = (parent == null) ? null : (XmlDataNode) parent;
				m_type = type;
				m_node = recordNode;

				foreach (ConfigNode node in recordNode.Nodes)
					// значения
					if (ConfigNodeType.Value == node.NodeType)
					{
						val = node as ConfigValue;
						// не системные
						if (! val.Name.StartsWith("^") && ! val.Name.StartsWith("#"))
						{
							// не идентификатор, наименование, состояние, комментарий
							switch (val.Name)
							{
								case "id":
								case "item_name":
								case "item_state":
								case "item_remark":
									continue;
								default:
									values.Add(new XmlValueData(m_type, val));
									break;
							}
						}
					}

				m_values = (ValueData[]) values.ToArray(typeof(ValueData));

				// поведение документа из атрибута #processing
				m_processing = (WriterBehavior) Enum.Parse(typeof(WriterBehavior), recordNode.GetString("#processing"));

				LoadExternalData();
			}
			catch (Exception exception)
			{
				AladdinException aladdinException = new AladdinException("Документ из Xml файла не загружен.", exception);
				aladdinException.AddParameter("Тип документа", type);
				aladdinException.AddParameter("Родительский документ", parent);
				aladdinException.AddParameter("Узел документа", recordNode);
				throw aladdinException;
			}
		}
		
		/// <summary> Подгружает данные внешнего приложения, если они есть. </summary>
		private void LoadExternalData()
		{
			ConfigNode root = null;
			ConfigNode all = null;
			ConfigNode current = null;
			ConfigNode data = null;

				// перейти к секции файла
				root = m_node.Root;

				// перейти к совокупности
				all = root.Nodes["TAGS"];

				// перейти к папке
				if (all.Nodes.Contains(m_node.Parent.Name))
				{
					current = all.Nodes[m_node.Parent.Name];

					// перейти к документу
					if (current.Nodes.Contains(m_node.Name))
					{
						data = current.Nodes[m_node.Name];

						// создать объект загрузки
						m_tag = new ExternalData(
							data.GetString("actionText"),
							data.GetString("dwLibrary"),
							data.GetString("dwName"),
							data.GetString("dwComment"),
							data.GetString("dwText"));
					}
				}
		}

		/// <summary> Возвращает строку в формате компонентов.  </summary>
		public override string ToString()
		{
			return "{ id=" + Id + "; name=" + Name + "; code=" + Code + "; type=" + Type + "; state=" + State + " }";
		}
	}
}
