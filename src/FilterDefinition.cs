namespace Welririx.Core.Filter
{
	using System;

	using Welririx.Core;
	using Welririx.Core.Business;

	/// <summary>
	/// A filter: a name, whether it is in force, and its conditions as serialized operatives.
	/// </summary>
	public interface IFilterDefinition
	{
		string Name { get; set; }
		int DefinitionKey { get; set; }
		bool IsActive { get; set; }
		/// <summary>
		/// Holds the text produced by OperativeSerializer.Serialize. FilterEditorApplet reads it
		/// back with DeSerialize.
		/// </summary>
		string SerializedOperatives { get; set; }
		IDefinitionTableLinkCollection DefinitionTableLinks { get; }
		Result LoadByKey();
		Result AddFilterDefinition(int groupKey);
		Result UpdateFilterDefinition();
		Result DeleteFilterDefinition();
	}

	/// <summary>
	/// A filter, stored in the FilterDefinition table.
	/// </summary>
	public class FilterDefinition : Component, IFilterDefinition
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterDefinition()
			: base("FilterDefinition", "DefinitionKey")
		{
		}

		public string Name
		{
			get { return GetValue("Name"); }
			set { SetValue("Name", value); }
		}

		public int DefinitionKey
		{
			// Setting the key before LoadByKey selects the row to load.
			get { return Converter.CastToInt(PrimaryKey); }
			set { PrimaryKey = value; }
		}

		public bool IsActive
		{
			// Stored as text. Only an exact, case-sensitive match of Boolean.TrueString ("True")
			// reads as true, so empty or any other text reads as false.
			get { return GetValue("IsActive") == Boolean.TrueString; }
			set { SetValue("IsActive", value); }
		}

		public string SerializedOperatives
		{
			get { return GetValue("SerializedOperatives"); }
			set { SetValue("SerializedOperatives", value); }
		}

		/// <summary>
		/// The business objects (tables) the filter applies to.
		/// </summary>
		public IDefinitionTableLinkCollection DefinitionTableLinks
		{
			// Child rows are found through their DefinitionKey column.
			get { return (IDefinitionTableLinkCollection)GetChildren(new DefinitionTableLinkCollection(), "DefinitionKey"); }
		}

		/// <summary>
		/// Stores a new filter in a group.
		/// </summary>
		/// <param name="groupKey">Key of the filter group.</param>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result AddFilterDefinition(int groupKey)
		{
			// The filter row is added first so DefinitionKey exists for the group link. If Add
			// fails, no link is written.
			Result result = Add();
			if (result.IsSuccess)
			{
				FilterDefinitionGroupLink link = (FilterDefinitionGroupLink)ServerApplication.NewComponent("Welririx.Core.Filter.FilterDefinitionGroupLink", null, User);
				result = link.AddLink(DefinitionKey, groupKey);
			}
			return result;
		}

		public Result UpdateFilterDefinition()
		{
			return Update();
		}

		/// <summary>
		/// Deletes the filter with its table links and group links.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result DeleteFilterDefinition()
		{
			Result result = Result.Success;
			// Links are deleted before the filter row. Failures accumulate with +=, and the filter
			// row is deleted only if every link deletion succeeded. Links deleted before a failure
			// stay deleted.
			foreach (DefinitionTableLink tableLink in DefinitionTableLinks)
			{
				result += tableLink.DeleteDefinitionTableLink();
			}
			foreach (FilterDefinitionGroupLink groupLink in GetChildren(new ComponentCollection("FilterDefinitionGroupLink", "LinkKey", typeof(FilterDefinitionGroupLink)), "DefinitionKey"))
			{
				result += groupLink.DeleteLink();
			}
			if (result.IsSuccess)
			{
				result = Delete();
			}
			return result;
		}
	}
}
