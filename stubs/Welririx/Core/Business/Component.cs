// Stand-in for the Welririx component model (Welririx.Core.Business): components read and write database rows. Not the real product.
namespace Welririx.Core.Business
{
	using System;
	using System.Collections;
	using System.Data;
	using Welririx.Core;
	using Welririx.Core.Data;
	using Welririx.Core.Security;

	/// <summary>
	/// A business component.
	/// </summary>
	public interface IComponent
	{
	}

	/// <summary>
	/// A component that can be loaded.
	/// </summary>
	public interface IReadOnlyComponent : IComponent
	{
		Result Load();
	}

	/// <summary>
	/// A component that holds other components.
	/// </summary>
	public interface IComponentCollection : IComponent
	{
	}

	/// <summary>
	/// A component stored as one row of a table, found by an int key.
	/// </summary>
	public abstract class Component : IComponent
	{
		private string		m_sTable;
		private string		m_sKeyColumn;
		private int			m_nKey;
		private User		m_User;
		private DataRow		m_Row;
		private Hashtable	m_Values = new Hashtable();
		private Hashtable	m_Children = new Hashtable();

		protected Component(string table, string keyColumn)
		{
			m_sTable		= table;
			m_sKeyColumn	= keyColumn;
		}

		/// <summary>
		/// Joins the component to the user whose database it uses.
		/// </summary>
		public void InitComponent(User user)
		{
			m_User = user;
		}

		internal DataProvider GetProvider()
		{
			return m_User.GetProvider();
		}

		/// <summary>
		/// The user the component works for.
		/// </summary>
		protected User User
		{
			get { return m_User; }
		}

		public object PrimaryKey
		{
			get { return m_nKey; }
			set { m_nKey = Converter.CastToInt(value); }
		}

		internal string KeyColumn
		{
			get { return m_sKeyColumn; }
		}

		internal string TableName
		{
			get { return m_sTable; }
		}

		/// <summary>
		/// Loads the row whose key is PrimaryKey.
		/// </summary>
		public Result LoadByKey()
		{
			DataRow[] rows = GetProvider().Select(m_sTable, m_sKeyColumn + " = '" + m_nKey + "'", null);
			if (rows.Length == 0)
			{
				return new Result(44010, ResultSeverity.ERR_SEVERE, m_sTable + " " + m_nKey + " does not exist");
			}
			Attach(rows[0]);
			return Result.Success;
		}

		/// <summary>
		/// Takes a loaded row as this component's row.
		/// </summary>
		internal void Attach(DataRow row)
		{
			m_Row		= row;
			m_nKey		= Converter.CastToInt(row[m_sKeyColumn]);
			m_Values.Clear();
		}

		/// <summary>
		/// A column's value: the one set and not yet saved, else the row's.
		/// </summary>
		protected string GetValue(string column)
		{
			if (m_Values.Contains(column))
			{
				return (string)m_Values[column];
			}
			if (m_Row == null || !m_Row.Table.Columns.Contains(column) || m_Row[column] is DBNull)
			{
				return null;
			}
			return (string)m_Row[column];
		}

		protected void SetValue(string column, object value)
		{
			m_Values[column] = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A child collection: the rows that hold this component's key in a column; loaded once, then the same objects.
		/// </summary>
		protected ComponentCollection GetChildren(ComponentCollection children, string parentKeyColumn)
		{
			string name = children.TableName + "." + parentKeyColumn;
			if (!m_Children.Contains(name))
			{
				children.InitComponent(m_User);
				children.SetFilter(parentKeyColumn + " = '" + m_nKey + "'");
				children.Load();
				m_Children[name] = children;
			}
			return (ComponentCollection)m_Children[name];
		}

		/// <summary>
		/// Stores the component as a new row with the next key.
		/// </summary>
		protected Result Add()
		{
			DataRow row = GetProvider().NewRow(m_sTable, m_sKeyColumn);
			Hashtable values = new Hashtable(m_Values);
			Attach(row);
			m_Values = values;
			return Update();
		}

		/// <summary>
		/// Writes the values set since the last load or save to the row.
		/// </summary>
		protected Result Update()
		{
			if (m_Row == null)
			{
				return new Result(44011, ResultSeverity.ERR_SEVERE, m_sTable + " is not loaded");
			}
			foreach (DictionaryEntry entry in m_Values)
			{
				GetProvider().SetValue(m_Row, (string)entry.Key, entry.Value);
			}
			m_Values.Clear();
			return Result.Success;
		}

		/// <summary>
		/// Removes the component's row.
		/// </summary>
		protected Result Delete()
		{
			if (m_Row == null)
			{
				return new Result(44012, ResultSeverity.ERR_SEVERE, m_sTable + " is not loaded");
			}
			m_Row.Table.Rows.Remove(m_Row);
			m_Row = null;
			return Result.Success;
		}
	}

	/// <summary>
	/// The rows of a table that match a filter, as components of one type.
	/// </summary>
	public class ComponentCollection : Component, IComponentCollection, IReadOnlyComponent, IEnumerable
	{
		private Type		m_ItemType;
		private string		m_sFilter;
		private string		m_sOrderBy;
		private ArrayList	m_Items = new ArrayList();

		public ComponentCollection(string table, string keyColumn, Type itemType)
			: base(table, keyColumn)
		{
			m_ItemType = itemType;
		}

		/// <summary>
		/// Limits the collection to the rows that match a filter expression.
		/// </summary>
		protected internal void SetFilter(string filter)
		{
			m_sFilter = filter;
		}

		public Result SetOrderBy(string column, OrderByDirection direction)
		{
			m_sOrderBy = column + (direction == OrderByDirection.Ascending ? " ASC" : " DESC");
			return Result.Success;
		}

		/// <summary>
		/// The rows that match the collection's filter and another one.
		/// </summary>
		public DataRow[] Select(string filter)
		{
			string all = m_sFilter;
			if (filter != null && filter.Length > 0)
			{
				all = all == null ? filter : "(" + all + ") AND (" + filter + ")";
			}
			return GetProvider().Select(TableName, all, m_sOrderBy);
		}

		/// <summary>
		/// Loads one component for each matching row.
		/// </summary>
		public Result Load()
		{
			m_Items.Clear();
			foreach (DataRow row in Select(null))
			{
				Component item = (Component)Activator.CreateInstance(m_ItemType);
				item.InitComponent(User);
				item.Attach(row);
				m_Items.Add(item);
			}
			return Result.Success;
		}

		public int Count
		{
			get { return m_Items.Count; }
		}

		protected object GetItem(int index)
		{
			return m_Items[index];
		}

		public IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}
}
