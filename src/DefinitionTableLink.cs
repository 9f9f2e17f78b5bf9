namespace Welririx.Core.Filter
{
	using System;
	using System.Collections;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.MetaData;

	/// <summary>
	/// The link of a filter to a business object: a table of a product family, and the column path header its operatives share.
	/// </summary>
	public interface IDefinitionTableLink
	{
		string ColumnPathHeader { get; set; }
		string ParentProductFamilyName { get; set; }
		/// <summary>
		/// Write-only. It is set before AddDefinitionTableLink so the row points at its filter
		/// definition.
		/// </summary>
		int DefinitionKey { set; }
		int TableKey { set; }
		/// <summary>
		/// Builds and loads a new Table component on every read. Returns null when the stored key
		/// does not load, so callers must check before using it.
		/// </summary>
		ITable TableKey_Reference { get; }
		Result AddDefinitionTableLink();
		Result UpdateDefinitionTableLink();
	}

	/// <summary>
	/// The business objects of filters.
	/// </summary>
	public interface IDefinitionTableLinkCollection : IEnumerable
	{
		int Count { get; }
		IDefinitionTableLink this[int index] { get; }
	}

	/// <summary>
	/// A filter's business object, stored in the DefinitionTableLink table.
	/// </summary>
	public class DefinitionTableLink : Component, IDefinitionTableLink
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public DefinitionTableLink()
			: base("DefinitionTableLink", "DefinitionTableLinkKey")
		{
		}

		public string ColumnPathHeader
		{
			get { return GetValue("ColumnPathHeader"); }
			set { SetValue("ColumnPathHeader", value); }
		}

		public string ParentProductFamilyName
		{
			get { return GetValue("ParentProductFamilyName"); }
			set { SetValue("ParentProductFamilyName", value); }
		}

		public int DefinitionKey
		{
			set { SetValue("DefinitionKey", value); }
		}

		public int TableKey
		{
			set { SetValue("TableKey", value); }
		}

		/// <summary>
		/// The linked table, loaded.
		/// </summary>
		public ITable TableKey_Reference
		{
			get
			{
				ITable table = (ITable)ServerApplication.NewComponent("Welririx.MetaData.Table", null, User);
				table.PrimaryKey = GetValue("TableKey");
				return table.LoadByKey().IsSuccess ? table : null;
			}
		}

		public Result AddDefinitionTableLink()
		{
			return Add();
		}

		public Result UpdateDefinitionTableLink()
		{
			return Update();
		}

		/// <summary>
		/// Internal, so deletion is reachable only from inside this assembly.
		/// </summary>
		internal Result DeleteDefinitionTableLink()
		{
			return Delete();
		}
	}

	/// <summary>
	/// Definition table links, as DefinitionTableLink components.
	/// </summary>
	public class DefinitionTableLinkCollection : ComponentCollection, IDefinitionTableLinkCollection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public DefinitionTableLinkCollection()
			: base("DefinitionTableLink", "DefinitionTableLinkKey", typeof(DefinitionTableLink))
		{
		}

		public IDefinitionTableLink this[int index]
		{
			// Items can be cast because the base constructor is given typeof(DefinitionTableLink)
			// as the item type.
			get { return (IDefinitionTableLink)GetItem(index); }
		}
	}
}
