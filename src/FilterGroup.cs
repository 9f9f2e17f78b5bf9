namespace Welririx.Core.Filter
{
	using System;
	using System.Collections;

	using Welririx.Core;
	using Welririx.Core.Business;

	/// <summary>
	/// A named group of filters, given to the users of its access roles.
	/// </summary>
	public interface IFilterGroup
	{
		int FilterGroupKey { get; set; }
		string FilterGroupName { get; set; }
		IEnumerable FilterDefinitionGroupLinks { get; }
		IEnumerable FilterGroupRoleLinks { get; }
		Result LoadByKey();
		Result AddFilterGroup();
		Result DeleteFilterGroup();
	}

	/// <summary>
	/// A filter group, stored in the FilterGroup table.
	/// </summary>
	public class FilterGroup : Component, IFilterGroup
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterGroup()
			: base("FilterGroup", "FilterGroupKey")
		{
		}

		/// <summary>
		/// FilterGroupKey is the component's primary key. Set it before LoadByKey to choose which
		/// row is loaded.
		/// </summary>
		public int FilterGroupKey
		{
			get { return Converter.CastToInt(PrimaryKey); }
			set { PrimaryKey = value; }
		}

		public string FilterGroupName
		{
			get { return GetValue("FilterGroupName"); }
			set { SetValue("FilterGroupName", value); }
		}

		/// <summary>
		/// The links to the filters of the group.
		/// </summary>
		public IEnumerable FilterDefinitionGroupLinks
		{
			// Links are matched on their FilterGroupKey column against this group's key. A new
			// collection object is built on every read.
			get { return GetChildren(new ComponentCollection("FilterDefinitionGroupLink", "LinkKey", typeof(FilterDefinitionGroupLink)), "FilterGroupKey"); }
		}

		/// <summary>
		/// The access roles of the group.
		/// </summary>
		public IEnumerable FilterGroupRoleLinks
		{
			// Role links are matched the same way, on FilterGroupKey. A new collection is built on
			// every read.
			get { return GetChildren(new ComponentCollection("FilterGroupRole", "FilterGroupRoleKey", typeof(FilterGroupRole)), "FilterGroupKey"); }
		}

		public Result AddFilterGroup()
		{
			return Add();
		}

		public Result DeleteFilterGroup()
		{
			return Delete();
		}
	}
}
