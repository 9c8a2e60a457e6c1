/*
 * Holds a configuration tree in memory, where each node keeps a name, a parent link and a child
 * collection sorted by name, so lookups by name or by backslash path use binary search. Adding a
 * child goes through the collection, which inserts it in order and points its parent link at the
 * owner; renaming removes the node and adds it again. Saving walks the tree depth first, writing
 * each node as an element whose name is "n:" plus the encoded name, and values override the open,
 * data and close steps. ForEach hands its arguments to a processor through Reset, then passes it
 * each child in order.
 */
using System;
using System.Text;
using System.Xml;

namespace Aladdin.Services
{
	public class ConfigNode
	{
		/// <summary>
		/// Key for the parent's sorted collection; change it only through Name so the sort order
		/// holds.
		/// </summary>
		protected string m_name;
		/// <summary>
		/// Set only by SetParent, which the collection's Add calls; null for a root or a clone.
		/// </summary>
		protected ConfigNode m_parent;
		protected ConfigNodeCollection m_nodes;

		/// <summary>
		/// Letters, digits, '_' and '-' pass through; any other char becomes '.' plus two hex
		/// digits of its code, e.g. "a b" gives "a.20b", or ".." plus four for a code above 0xFF,
		/// e.g. "№" gives "..2116". Shares g_nameBuilder, so calls from several threads at once
		/// can corrupt the result.
		/// </summary>
		internal static string EncodeName( string name)
		{
			g_nameBuilder.Remove(0, g_nameBuilder.Length);
			for ( int i = 0; i < name.Length; i++)
			{
				if ( ('a' <= name[i] && 'z' >= name[i])
					|| ('A' <= name[i] && 'Z' >= name[i])
					|| ('а' <= name[i] && 'я' >= name[i])
					|| ('А' <= name[i] && 'Я' >= name[i])
					|| ('0' <= name[i] && '9' >= name[i])
					|| '_' == name[i] || '-' == name[i] || 'ё' == name[i] || 'Ё' == name[i]
					)
				{
					g_nameBuilder.Append( name[i]);
				}
				else
				{
					g_nameBuilder.Append( 0xFF < name[i] ? ".." : ".");
					g_nameBuilder.Append( ((int)name[i]).ToString( 0xFF < name[i] ? "x4" : "x2"));
				}
			}

			return g_nameBuilder.ToString();
		}

		/// <summary>
		/// Reverses EncodeName by reading two hex digits after '.' and four after "..". For ".20"
		/// that gives a space.
		/// </summary>
		internal static string DecodeName( string name)
		{
			string eNumber = String.Empty;
			short number = 0x0;
			int width = 0;

			g_nameBuilder.Remove(0, g_nameBuilder.Length);

			for ( int i = 0; i < name.Length; i++)
			{
				if ( '.' == name[i])
				{
					// После ".." код символа записан четырьмя цифрами.
					width = 2;
					if ( i + 1 < name.Length && '.' == name[i+1])
					{
						width = 4;
						i++;
					}
					// Substring throws if fewer than width chars follow, so the length check
					// below never sees a short string.
					eNumber= name.Substring(i+1, width);
					if ( width == eNumber.Length) 
					{
						number = Int16.Parse( eNumber, System.Globalization.NumberStyles.HexNumber);
						g_nameBuilder.Append( (char)number);
						i+=width;
					}
				}
				else
											   
				{
					g_nameBuilder.Append( name[i]);
				}
			}

			return g_nameBuilder.ToString();
		}

		#region Properties
		public virtual ConfigNodeType NodeType
		{
			get { return ConfigNodeType.Node; }
		}

		public virtual string Name
		{
			get { return m_name; }
			set { this.SetName(value); }
		}

		public virtual string Path
		{
			get { return this.GetPath(); }
		}

		/// <summary>
		/// Follows Parent links up to the node whose Parent is null; a node without a parent
		/// returns itself.
		/// </summary>
		public virtual ConfigNode Root
		{
			get 
			{
				ConfigNode node = this;

				while (node.Parent != null)
					node = node.Parent;

				return node; 
			}
		}

		public virtual ConfigNode Parent
		{
			get { return m_parent; }
		}

		public virtual ConfigNodeCollection Nodes
		{
			get { return m_nodes; }
		}
		#endregion	

		#region Constructor
		/// <summary>
		/// Adding to parent.Nodes places the node in sorted position and sets m_parent through
		/// SetParent; if a sibling has the same name, Add throws.
		/// </summary>
		public ConfigNode(string name, ConfigNode parent)
		{
			m_name = name;

			m_nodes = new ConfigNodeCollection(this);

			parent.Nodes.Add(this);
		}

		public ConfigNode(string name)
		{
			m_name = name;

			m_nodes = new ConfigNodeCollection(this);
		}
		#endregion

		
		#region Protected
		/// <summary>
		/// Prefixes each ancestor's name with a backslash, e.g. root "XmlConfig", child "db", node
		/// "port" gives "XmlConfig\db\port", a form the collection indexer accepts.
		/// </summary>
		protected virtual string GetPath()
		{
			ConfigNode current = null;
			string path = String.Empty;

			path = m_name;

			current = m_parent;
			while (current != null)
			{
				path = current.Name + '\\' + path;
				current = current.Parent;
			}
		
			return path;
		}

		/// <summary>
		/// Removes the node under its old name and re-adds it so the parent's sorted order and
		/// uniqueness hold. Re-adding throws if a sibling already has the new name; the node then
		/// goes back under its old name.
		/// </summary>
		protected virtual void SetName(string name)
		{
			string oldName = m_name;

			if ( m_parent != null)
				m_parent.Nodes.Remove(m_name);
			
			m_name = name;

			if ( m_parent != null)
			{
				try
				{
					m_parent.Nodes.Add(this);
				}
				catch
				{
					m_name = oldName;
					m_parent.Nodes.Add(this);
					throw;
				}
			}
		}

		protected static StringBuilder g_nameBuilder = new StringBuilder();
		#endregion

		#region Save
		/// <summary>
		/// One processor is shared by every Save; a nested SaveData resets it with the same writer,
		/// so the outer ForEach keeps writing to the right target.
		/// </summary>
		protected static NodeWriter g_writer = new NodeWriter();

		protected class NodeWriter : ConfigNodeCollection.INodeProcessor
		{
			private XmlWriter m_writer;

			public NodeWriter()
			{}

			public void Reset( object[] args)
			{
				m_writer = args[0] as XmlWriter;
			}

			public void ProcessNode( ConfigNode node)
			{
				node.Save(m_writer);
			}
		}
		
		protected virtual void SaveOpen( XmlWriter target)
		{
			target.WriteStartElement("n:" + EncodeName( m_name));
		}

		protected virtual void SaveData( XmlWriter target)
		{
			m_nodes.ForEach(g_writer, target);
		}

		protected virtual void SaveClose( XmlWriter target)
		{
			target.WriteEndElement();
		}

		/// <summary>
		/// Steps run in this order; children are written by SaveData, so they land inside the
		/// element opened by SaveOpen.
		/// </summary>
		internal virtual void Save( XmlWriter target)
		{
			this.SaveOpen(target);
			this.SaveData(target);
			this.SaveClose(target);
		}
		#endregion
 
		#region Misc
		/// <summary>
		/// Drops the node from its old parent's list by name before linking the new parent, so a
		/// node moved by Add sits in only one collection.
		/// </summary>
		internal virtual void SetParent( ConfigNode parent)
		{
			if ( m_parent != null)
			{
				m_parent.Nodes.Remove( m_name);
			}

			m_parent = parent;
		}

		/// <summary>
		/// The path goes through the collection indexer; if it finds nothing or a plain node, the
		/// cast gives null and the call throws NullReferenceException. The getters below behave the
		/// same way.
		/// </summary>
		public virtual bool IsNull( string path)
		{
			return (m_nodes[path] as ConfigValue).IsNull();
		}
		
		public virtual string GetString( string path)
		{
			return (m_nodes[path] as ConfigValue).GetString();
		}

		public virtual int GetInt32( string path)
		{
			return (m_nodes[path] as ConfigValue).GetInt32();
		}

		public virtual bool GetBoolean( string path)
		{
			return (m_nodes[path] as ConfigValue).GetBoolean();
		}
		#endregion

		#region Clone
		protected class CloneBuilder : ConfigNodeCollection.INodeProcessor
		{
			private ConfigNode parent;

			public CloneBuilder()
			{}

			public void Reset( object[] args)
			{
				parent = args[0] as ConfigNode;
			}

			public void ProcessNode( ConfigNode node)
			{
				parent.Nodes.Add(node.Clone());
			}
		}
		
		/// <summary>
		/// Deep copy: the clone has no parent, and CloneBuilder adds a clone of each child to it,
		/// recursing through each child's own Clone.
		/// </summary>
		public virtual ConfigNode Clone()
		{
			CloneBuilder builder = null;
			ConfigNode clone = null;

			clone = new ConfigNode(m_name);
			
			builder = new CloneBuilder();
			m_nodes.ForEach( builder, clone);

			return clone;
		}
		#endregion

		#region Implementation
		public override string ToString()
		{
			return this.GetPath();
		}

		/// <summary>
		/// Equal by name only, to another node or to a plain string, so same-named nodes under
		/// different parents compare equal; GetHashCode uses the same name.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool cr = false;

			if ( obj is ConfigNode)
				cr = ((ConfigNode)obj).Name == m_name;
			else	if ( obj is String)
						cr = (String)obj == m_name;
			
			return cr;
		}

		public override int GetHashCode()
		{
			return m_name.GetHashCode();
		}
		#endregion
	}

	/// <summary>
	/// Lookups rely on the order kept by Add, so inserting through List or InnerList directly would
	/// break them.
	/// </summary>
	public class ConfigNodeCollection : System.Collections.CollectionBase
	{
		private ConfigNode m_owner;

		#region Properties
		public ConfigNode this[string name]
		{
			get { return this.GetNode(name); }
		}

		public ConfigNode this[int index]
		{
			get { return List[index] as ConfigNode; }
		}

		public System.Collections.ICollection Values
		{
			get { return List; }
		}
		#endregion
		
		#region Contructor
		internal ConfigNodeCollection( ConfigNode owner)
		{
			m_owner = owner;
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Strips one leading backslash and a leading "XmlConfig\", then resolves one segment at a
		/// time: "XmlConfig\db\port" becomes "db\port", finds "db" here and asks its Nodes for
		/// "port". Returns null when a segment is missing.
		/// </summary>
		private ConfigNode GetNode( string name)
		{
			ConfigNode current = null;
			ConfigNode branch = null;
			int index = 0;
			int resBin = 0;

			if ( name.StartsWith(@"\"))
			{
				name = name.Remove(0,1);
			}

			if ( name.StartsWith(@"XmlConfig\"))
			{
				name = name.Remove(0,10);
			}

			if ( -1 == name.IndexOf(@"\"))
			{
				resBin = InnerList.BinarySearch(name, ConfigNodeComparer.GetComparer());
				if ( 0 > resBin)
				{
					current = null;
				}
				else
				{
					current = this[resBin];
				}
			}
			else
			{
				index = name.IndexOf(@"\");
				branch = this[name.Substring( 0, index)];
				if ( null == branch)
				{
					current = null;
				}
				else
				{
					current = branch.Nodes[name.Substring( index+1)];
				}
			}

			return current;
		}

		/// <summary>
		/// CollectionBase calls this before List inserts and sets, so only non-null ConfigNode
		/// objects enter the list.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if ( null == value || !(value is ConfigNode)) 
				throw new Exception("Value is null or value is not ConfigNode");
		}
		#endregion

		#region Collection
		/// <summary>
		/// When the name is absent, BinarySearch returns the bitwise complement of the insertion
		/// point: with "a" and "c" stored, adding "b" gives ~1, so the node goes in at index 1 and
		/// 1 is returned.
		/// </summary>
		public int Add( ConfigNode node)
		{
			int index = 0;
			
			index = InnerList.BinarySearch( node, ConfigNodeComparer.GetComparer());

			if ( 0 <= index)
			{
				throw new Exception("Key already contained in collection - '" +
					node.Name + "'.");
			}
			else
			{
				List.Insert( ~index, node);
			
				// Skipped when the node already points here, as during the re-add in SetName;
				// SetParent would otherwise remove it by name from this same list.
				if ( m_owner != node.Parent)
				{
					node.SetParent(m_owner);
				}

				return ~index;
			}
		}

		public bool Contains( string name)
		{
			int index = 0;
			bool cr = false;

			index = InnerList.BinarySearch( name, ConfigNodeComparer.GetComparer());

			if ( 0 <= index)
			{
				cr = true;
			}

			return cr;
		}

		public bool ContainsNode( string name)
		{
			return this.Contains(name) && ( ConfigNodeType.Node == this[name].NodeType);
		}

		public bool ContainsValue( string name)
		{
			return this.Contains(name) && ( ConfigNodeType.Value == this[name].NodeType);
		}

		/// <summary>
		/// Does nothing if the name is absent, and leaves the removed node's Parent link unchanged.
		/// </summary>
		public void Remove( string name)
		{
			int index = 0;
			
			index = InnerList.BinarySearch( name, ConfigNodeComparer.GetComparer());

			if ( 0 <= index)
				List.RemoveAt(index);
		}
		#endregion

		#region Misc
		public ConfigValue Value( string name)
		{
			return this[name] as ConfigValue;
		}
		#endregion

		#region ForEach
		/// <summary>
		/// Reset receives ForEach's extra arguments once before the walk; ProcessNode is then
		/// called for each child in list order.
		/// </summary>
		internal interface INodeProcessor
		{
			void ProcessNode( ConfigNode node);
			void Reset( object[] args);
		}

		internal void ForEach( INodeProcessor processor, params object[] args)
		{
			processor.Reset(args);
			foreach ( ConfigNode node in List)
			{
				processor.ProcessNode(node);
			}
		}
		#endregion
	}

	internal class ConfigNodeComparer : System.Collections.IComparer
	{
		public static System.Collections.IComparer GetComparer()
		{
			return g_nodeComparer;
		}
		
		#region Constructors
		private ConfigNodeComparer()
		{}
		#endregion

		#region IComparer Members
		/// <summary>
		/// Takes nodes or strings on either side, so BinarySearch can compare a string key against
		/// stored nodes; both sides reduce to names compared with String.CompareTo.
		/// </summary>
		public int Compare(object x, object y)
		{
			string name1;
			string name2;
		
			if ( x is ConfigNode)
				name1 = (x as ConfigNode).Name;
			else
				if ( x is string)
					name1 = x as string;
				else
					name1 = null;

			if ( y is ConfigNode)
				name2 = (y as ConfigNode).Name;
			else
				if ( y is string)
					name2 = y as string;
				else
					name2 = null;

			return name1.CompareTo( name2);
		}

		private static ConfigNodeComparer g_nodeComparer = new ConfigNodeComparer();
		#endregion
	}
}
