// Stand-in for the Welririx metadata module (Welririx.MetaData): product families and their tables. Not the real product.
namespace Welririx.MetaData
{
	using System;
	using System.Collections;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;

	/// <summary>
	/// A product family: a named group of tables, owned by the vendor or by an agency.
	/// </summary>
	public interface IProductFamily
	{
		string Name { get; }
		string Owner { get; }
		object PrimaryKey { get; set; }
		TableCollection Tables { get; }
		Result LoadByKey();
	}

	public interface IProductFamilyCollection : IEnumerable
	{
		Result SetOrderBy(string column, OrderByDirection direction);
		Result Load();
	}

	/// <summary>
	/// A table of a product family; its CommonID names its business object class.
	/// </summary>
	public interface ITable
	{
		object PrimaryKey { get; set; }
		string CommonID { get; }
		string Name { get; }
		IProductFamily ProductFamily { get; }
		Result LoadByKey();
	}

	public class ProductFamily : Component, IProductFamily
	{
		private TableCollection m_Tables;

		public ProductFamily()
			: base("ProductFamily", "ProductFamilyKey")
		{
		}

		public string Name
		{
			get { return GetValue("Name"); }
		}

		public string Owner
		{
			get { return GetValue("Owner"); }
		}

		/// <summary>
		/// The family's tables, loaded on first use.
		/// </summary>
		public TableCollection Tables
		{
			get
			{
				if (m_Tables == null)
				{
					m_Tables = new TableCollection(Converter.CastToInt(PrimaryKey));
					m_Tables.InitComponent(User);
					m_Tables.Load();
				}
				return m_Tables;
			}
		}
	}

	public class ProductFamilyCollection : ComponentCollection, IProductFamilyCollection
	{
		public ProductFamilyCollection()
			: base("ProductFamily", "ProductFamilyKey", typeof(ProductFamily))
		{
		}
	}

	public class Table : Component, ITable
	{
		public Table()
			: base("MetaTable", "TableKey")
		{
		}

		public string CommonID
		{
			get { return GetValue("CommonID"); }
		}

		public string Name
		{
			get { return GetValue("Name"); }
		}

		/// <summary>
		/// The family the table belongs to.
		/// </summary>
		public IProductFamily ProductFamily
		{
			get
			{
				ProductFamily family = new ProductFamily();
				family.InitComponent(User);
				family.PrimaryKey = GetValue("ProductFamilyKey");
				return family.LoadByKey().IsSuccess ? family : null;
			}
		}
	}

	/// <summary>
	/// The tables of one product family; ordering reloads them.
	/// </summary>
	public class TableCollection : ComponentCollection
	{
		public TableCollection()
			: base("MetaTable", "TableKey", typeof(Table))
		{
		}

		internal TableCollection(int productFamilyKey)
			: this()
		{
			SetFilter("ProductFamilyKey = '" + productFamilyKey + "'");
		}

		public new Result SetOrderBy(string column, OrderByDirection direction)
		{
			return base.SetOrderBy(column, direction) + Load();
		}
	}
}
