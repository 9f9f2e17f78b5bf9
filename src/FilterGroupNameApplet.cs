namespace Welririx.Core.Filter
{
	using System;

	using Welririx.Core;
	using Welririx.UI.Web;

	/// <summary>
	/// Names a new filter group.
	/// </summary>
	public class FilterGroupNameApplet : InfoViewerApplet
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterGroupNameApplet()
		{
		}

		protected override string PageUrl
		{
			get { return PagePath + "/FilterGroupName.aspx"; }
		}

		public override Result InitView()
		{
			Result result = Result.Success;
			result = OpenWindow(PageUrl);
			return result;
		}

		/// <summary>
		/// Adds a group with the name typed, unless it is empty, and closes.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result OnSaveClicked()
		{
			Result result = Result.Success;
			// The text is trimmed, so a name made only of spaces counts as empty.
			string groupName = GetControlValue("ebGroupName").ToString().Trim();

			// An empty name adds no group, but the view still closes and passes the empty name to
			// the closing callback.
			if (groupName != "")
			{
				IFilterGroup filterGroup = (IFilterGroup)NewComponent("Welririx.Core.Filter.FilterGroup", CurrentUser);
				filterGroup.FilterGroupName = groupName;
				result = filterGroup.AddFilterGroup();
			}

			// A failed add skips CloseView and returns the failure.
			if (result.IsSuccess)
			{
				result = CloseView(new object[] { groupName });
			}
			return result;
		}
	}
}
