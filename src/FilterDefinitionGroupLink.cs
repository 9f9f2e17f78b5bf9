namespace Welririx.Core.Filter
{
	using System;

	using Welririx.Core;
	using Welririx.Core.Business;

	/// <summary>
	/// The link of a filter to its group.
	/// </summary>
	public interface IFilterDefinitionGroupLink
	{
		IFilterDefinition DefinitionKey { get; }
	}

	/// <summary>
	/// A filter's link to its group, stored in the FilterDefinitionGroupLink table.
	/// </summary>
	public class FilterDefinitionGroupLink : Component, IFilterDefinitionGroupLink
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterDefinitionGroupLink()
			: base("FilterDefinitionGroupLink", "LinkKey")
		{
		}

		/// <summary>
		/// The linked filter, loaded.
		/// </summary>
		public IFilterDefinition DefinitionKey
		{
			// Each read creates and loads a new FilterDefinition from the stored key, so repeated
			// reads go back to storage.
			get
			{
				IFilterDefinition filterDef = (IFilterDefinition)ServerApplication.NewComponent("Welririx.Core.Filter.FilterDefinition", null, User);
				filterDef.DefinitionKey = Converter.CastToInt(GetValue("DefinitionKey"));
				filterDef.LoadByKey();
				return filterDef;
			}
		}

		/// <summary>
		/// Links a filter to a group.
		/// </summary>
		internal Result AddLink(int definitionKey, int groupKey)
		{
			// Both keys must be set before Add inserts the row.
			SetValue("DefinitionKey", definitionKey);
			SetValue("FilterGroupKey", groupKey);
			return Add();
		}

		internal Result DeleteLink()
		{
			return Delete();
		}
	}
}
