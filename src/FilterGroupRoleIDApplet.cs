namespace Welririx.Core.Filter
{
	using System;

	using Welririx.Core;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Shows the access roles of a filter group in its parent's view.
	/// </summary>
	public class FilterGroupRoleIDApplet : ChildVisualApplet
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterGroupRoleIDApplet()
		{
		}

		protected override string PageUrl
		{
			get { return PagePath + "/FilterGroupRoleID.ascx"; }
		}

		public override Result InitView()
		{
			Result result = Result.Success;
			result = SetViewPage(PageUrl);
			return result;
		}

		/// <summary>
		/// Shows the roles of a filter group as grid rows.
		/// </summary>
		/// <param name="groupKey">Key of the filter group.</param>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result ShowAppletView(int groupKey)
		{
			// The page is set first, and roles are listed only if both the page and the group
			// loaded.
			Result result = InitView();
			IFilterGroup filterGroup = (IFilterGroup)NewComponent("Welririx.Core.Filter.FilterGroup", CurrentUser);
			filterGroup.FilterGroupKey = groupKey;

			if (result.IsSuccess)
			{
				result = filterGroup.LoadByKey();
			}

			if (result.IsSuccess)
			{
				GridState grid = (GridState)GetControlValue("grdRoles");
				foreach (IFilterGroupRole role in filterGroup.FilterGroupRoleLinks)
				{
					// The row ID is the role key as text, and the only cell is the role name. Each
					// row loads its role separately, and the name is null when that load fails.
					grid.Rows.Add(new GridRow(role.AccessRoleKey.ToString(), new string[] { role.AccessRoleName }));
				}
			}
			return result;
		}
	}
}
