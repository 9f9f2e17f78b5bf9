namespace Welririx.Core.Filter
{
	using System;
	using System.Collections;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;

	/// <summary>
	/// All filter groups.
	/// </summary>
	public interface IFilterGroupCollection : IEnumerable
	{
		/// <summary>
		/// PopulateRootNode calls this before Load, ordering groups by FilterGroupName ascending.
		/// </summary>
		Result SetOrderBy(string column, OrderByDirection direction);
		Result Load();
	}

	/// <summary>
	/// All filter groups, as FilterGroup components.
	/// </summary>
	public class FilterGroupCollection : ComponentCollection, IFilterGroupCollection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterGroupCollection()
			: base("FilterGroup", "FilterGroupKey", typeof(FilterGroup))
		{
		}
	}
}
