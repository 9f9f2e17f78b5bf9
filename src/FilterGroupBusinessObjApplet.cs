namespace Welririx.Core.Filter
{
	using System;

	using Welririx.Core;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Shows the business objects of a filter in its parent's view.
	/// </summary>
	public class FilterGroupBusinessObjApplet : ChildVisualApplet
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterGroupBusinessObjApplet()
		{
		}

		protected override string PageUrl
		{
			get { return PagePath + "/FilterGroupBusinessObj.ascx"; }
		}

		public override Result InitView()
		{
			Result result = Result.Success;
			result = SetViewPage(PageUrl);
			return result;
		}

		/// <summary>
		/// Shows the business objects of a filter as grid rows.
		/// </summary>
		/// <param name="filterKey">Key of the filter.</param>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result ShowAppletView(int filterKey)
		{
			// The view page is set before the filter is loaded. The grid is filled only when both
			// succeeded; otherwise the failing Result is returned and the grid is left as it was.
			Result result = InitView();
			IFilterDefinition filterDef = (IFilterDefinition)NewComponent("Welririx.Core.Filter.FilterDefinition", CurrentUser);
			filterDef.DefinitionKey = filterKey;

			if (result.IsSuccess)
			{
				result = filterDef.LoadByKey();
			}

			if (result.IsSuccess)
			{
				GridState grid = (GridState)GetControlValue("grdBusinessObjects");
				foreach (IDefinitionTableLink link in filterDef.DefinitionTableLinks)
				{
					// The row ID joins family and column path with a dot, e.g. "Order" and "Total"
					// give "Order.Total". The two cells keep the parts apart.
					grid.Rows.Add(new GridRow(link.ParentProductFamilyName + "." + link.ColumnPathHeader, new string[] { link.ParentProductFamilyName, link.ColumnPathHeader }));
				}
			}
			return result;
		}
	}
}
