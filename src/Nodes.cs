namespace Welririx.Core.Filter
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Globalization;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Summary description for Nodes.
	/// </summary>
	/// 

	[Serializable]
	[TypeConverter(typeof(Welririx.Core.Filter.NodesConverter))]
	public class Nodes
	{
		/// <summary>
		/// Children starts empty and has no setter, so the list object is never replaced.
		/// </summary>
		private NodesCollection     m_nChildNodes		= new NodesCollection();
		private string				m_sID;
		private string				m_sCondition;
		private string				m_sCompareValue;
		private string				m_sColumnPath;
		private string				m_sOperator;
		private string				m_sBusinessObject;
		private string				m_sObjectType;
		private string				m_sParent;
		private string				m_sSystemType;
		private NodeType			m_eOpType;
		/// <summary>
		/// Null when the node has no families. The converter reads an empty families field back as
		/// null, so an empty list also comes back as null.
		/// </summary>
		private ArrayList			m_aProductFamilies;

		public string ID 
		{
			get { return m_sID; }
			set { m_sID = value; }
		}

		public string BusinessObject 
		{
			get { return m_sBusinessObject; }
			set { m_sBusinessObject = value; }
		}

		public string ColumnPath 
		{
			get { return m_sColumnPath; }
			set { m_sColumnPath = value; }
		}

		public string Condition 
		{
			get { return m_sCondition; }
			set { m_sCondition = value; }
		}

		public string ObjectType 
		{
			get { return m_sObjectType; }
			set { m_sObjectType = value; }
		}

		public string Operator 
		{
			get { return m_sOperator; }
			set { m_sOperator = value; }
		}

		public string CompareValue 
		{
			get { return m_sCompareValue; }
			set { m_sCompareValue = value; }
		}

		public string Parent 
		{
			get { return m_sParent; }
			set { m_sParent = value; }
		}

		public string SystemType 
		{
			get { return m_sSystemType; }
			set { m_sSystemType = value; }
		}

		public NodeType Type 
		{
			get { return m_eOpType; }
			set { m_eOpType = value; }
		}

		public ArrayList ProductFamilies 
		{
			get { return m_aProductFamilies; }
			set { m_aProductFamilies = value; }
		}

		public NodesCollection Children 
		{
			get { return m_nChildNodes; }
		}

		public Nodes()
		{
		}

		/// <summary>
		/// The argument order matches the field order of the NodesConverter string form, which
		/// passes the fields to this constructor by position.
		/// </summary>
		public Nodes(string businessObject, string columnPath, string compareValue, string sID, string objectType, string sOperator, ArrayList families, NodeType type, string condition, string parent, string systemType)
		{
			m_sBusinessObject = businessObject;
			m_sColumnPath	  = columnPath;
			m_sCompareValue	  = compareValue;
			m_sID			  = sID;
			m_sObjectType	  = objectType;
			m_sOperator		  = sOperator;
			m_aProductFamilies= families;
			m_eOpType		  = type;
			m_sCondition	  = condition;
			m_sParent		  = parent;

			m_sSystemType     = systemType;
		}

		/// <summary>
		/// Copy a node.
		/// </summary>
		/// <param name="node">The node to copy.</param>
		public void Copy(Nodes node)
		{
			this.BusinessObject	= node.BusinessObject;
			this.ColumnPath		= node.ColumnPath;
			this.CompareValue	= node.CompareValue;
			this.Condition		= node.Condition;
			this.ID				= node.ID;
			this.ObjectType		= node.ObjectType;
			this.Operator		= node.Operator;
			this.Parent			= node.Parent;
			// Only the reference is copied, so both nodes then share one families list.
			this.ProductFamilies= node.ProductFamilies;
			this.SystemType		= node.SystemType;
			this.Type			= node.Type;
			
			// Copying a node onto itself skips this step, because clearing Children first would
			// empty the list being read.
			if (node != this)
			{
				this.Children.Clear();
				foreach(Nodes childNode in node.Children)
				{
					// Child nodes are added by reference, so both nodes share the same nested
					// nodes.
					this.Children.Add(childNode);
				}
			}
		}

		/// <summary>
		/// Whether one of the nodes, or one of their nested nodes, has an ID.
		/// </summary>
		/// <param name="nodes">The nodes to look through.</param>
		/// <param name="id">The ID.</param>
		public static bool ContainsID(IEnumerable nodes, string id)
		{
			// Depth-first search that stops at the first match. An empty collection gives false.
			foreach (Nodes node in nodes)
			{
				if (node.ID == id || ContainsID(node.Children, id))
				{
					return true;
				}
			}
			return false;
		}
	}

	[Serializable]
	[TypeConverter(typeof(Welririx.Core.Filter.NodesConverter))]
	public class NodesCollection : CollectionBase
	{	
		public Nodes this[int i]
		{
			get { return (Nodes) this.List[i]; }
			set { this.List[i] = value; }
		}

		public void Add(Nodes node)
		{
			this.List.Add(node);
		}

		public void Remove(Nodes node)
		{
			this.List.Remove(node);
		}
	}

	/// <summary>
	/// The string form is 11 fields separated by ';' in constructor order. Product families are
	/// joined by ':' inside field 6.
	/// </summary>
	class NodesConverter : TypeConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the
		/// type of this converter, using the specified context.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that
		/// provides a format context.</param>
		/// <param name="sourceType">A System.Type that represents the type you wish to
		/// convert from.</param>
		/// <returns>True if this converter can perform the conversion; otherwise, false.</returns>

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
		{
			// IsAssignableFrom is called on sourceType, so this is true for string and for the
			// types string derives from, such as object.
			return sourceType.IsAssignableFrom(typeof(string));
		}

		/// <summary>
		/// Returns whether this converter can convert the object to the specified type,
		/// using the specified context.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that
		/// provides a format context.</param>
		/// <param name="destinationType">A System.Type that represents the type you wish 
		///	to convert to.</param>
		/// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
		{
			// True only for string, since string is sealed.
			return typeof(string).IsAssignableFrom(destinationType);
		}

		/// <summary>
		/// Converts the given object to the type of this converter, using the specified
		/// context and culture information.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that
		/// provides a format context.</param>
		/// <param name="culture">The System.Globalization.CultureInfo to use as the 
		/// current culture.</param>
		/// <param name="value">The System.Object to convert.</param>
		/// <param name="destinationType">The System.Type to convert the value parameter to.</param>
		/// <returns>An System.Object that represents the converted value.</returns>

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			string sResult = null;
			// value must not be null, because GetType is called on it. Any type not derived from
			// Nodes throws NotSupportedException.
			if (typeof(Nodes).IsAssignableFrom(value.GetType())) 
			{
				Nodes node = value as Nodes;

				// Null fields are written as empty. Type is written by enum name, e.g.
				// "NestedAnd", which GetNodeType reads back. A ColumnPath of "A;B" is written as
				// "A%3BB".
				sResult = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10}", Escape(node.BusinessObject), 
					Escape(node.ColumnPath), 
					Escape(node.CompareValue), 
					Escape(node.ID), 
					Escape(node.ObjectType), 
					Escape(node.Operator), 
					GetProductFamilies(node.ProductFamilies), 
					node.Type, 
					Escape(node.Condition), 
					Escape(node.Parent), 
					Escape(node.SystemType));

				return sResult;
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Converts the given value to the type of this converter, using the specified
		/// context and culture information.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that
		/// provides a format context.</param>
		/// <param name="culture">An optional System.Globalization.CultureInfo. If not 
		/// supplied, the current culture is assumed.</param>
		/// <param name="value">The System.Object to convert.</param>
		/// <returns>An System.Object that represents the converted value.</returns>

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
		{
			if (value.GetType().IsAssignableFrom(typeof(string))) 
			{
				string stringValue = value as string;
				Nodes node;
				// Escape keeps ';' out of every field, so the split yields the 11 fields. A string
				// with fewer fields throws IndexOutOfRangeException.
				string[] nodes = stringValue.Split(new Char[] {';'});
				// Empty entries are dropped, so an empty families field leaves aProductFamilies
				// null.
				string[] families = nodes[6].Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);

				ArrayList aProductFamilies = null;

				foreach(string family in families)
				{
					if (aProductFamilies != null)
					{
						aProductFamilies.Add(Unescape(family));
					}
					else
					{
						aProductFamilies = new ArrayList();
						aProductFamilies.Add(Unescape(family));
					}
				}

				NodeType nType = GetNodeType(nodes[7]);
				// Fields that were null when written come back as empty strings.
				node = new Nodes(Unescape(nodes[0]), Unescape(nodes[1]), Unescape(nodes[2]), Unescape(nodes[3]), Unescape(nodes[4]), Unescape(nodes[5]), aProductFamilies, nType, Unescape(nodes[8]), Unescape(nodes[9]), Unescape(nodes[10]));

				return node;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Null for a null list or an empty list, which string.Format then writes as an empty
		/// field.
		/// </summary>
		private string GetProductFamilies(ArrayList productFamilies)
		{
			string result = null;

			if (productFamilies == null)
			{
				return result;
			}

			foreach (string family in productFamilies)
			{
				if (result != null)
				{
					// E.g. "A" and "B:C" give "A:B%3AC". Escaping keeps the ':' inside a name
					// apart from the separator.
					result = result + ":" +  Escape(family);
				}
				else
				{
					result = Escape(family);
				}
			}

			return result;
		}

		/// <summary>
		/// Escapes the separators of the string form in a field: % as %25, ; as %3B and : as %3A.
		/// </summary>
		/// <param name="field">A field of a node.</param>
		/// <returns>The field without separators.</returns>
		private static string Escape(string field)
		{
			// '%' is escaped first. Otherwise the '%' added by %3B or %3A would itself turn into
			// %25. E.g. "50%;x" gives "50%25%3Bx".
			return field == null ? null : field.Replace("%", "%25").Replace(";", "%3B").Replace(":", "%3A");
		}

		/// <summary>
		/// Reads back a field that Escape wrote.
		/// </summary>
		/// <param name="field">An escaped field.</param>
		/// <returns>The field as it was.</returns>
		private static string Unescape(string field)
		{
			// The replacements run in reverse order, with %25 last. A field that held "%3B" was
			// written as "%253B", and this order brings it back as "%3B", not ";".
			return field.Replace("%3A", ":").Replace("%3B", ";").Replace("%25", "%");
		}

		private NodeType GetNodeType(string type)
		{
			// Any text not listed below, including "Where", gives Where.
			NodeType result = NodeType.Where;

			switch(type)
			{
				case "And":
					result = NodeType.And;
					break;
				case "Or":
					result = NodeType.Or;
					break;
				case "NestedAnd":
					result = NodeType.NestedAnd;
					break;
				case "NestedOr":
					result = NodeType.NestedOr;
					break;
				case "ProductFamilyRoot":
					result = NodeType.ProductFamilyRoot;
					break;
				case "ProductFamily":
					result = NodeType.ProductFamily;
					break;
				case "OperativeRoot":
					result = NodeType.OperativeRoot;
					break;
				case "Operative":
					result = NodeType.Operative;
					break;
				case "FilterRoot":
					result = NodeType.FilterRoot;
					break;
			}

			return result;
		}
	}
}
