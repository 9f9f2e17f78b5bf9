namespace Welririx.Core.Filter
{
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.UI.Web.Controls;
	using Welririx.Search;

	/// <summary>
	/// Summary description for FilterTestLookupApplet.
	/// </summary>
	public class FilterTestLookupApplet : SearchApplet
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterTestLookupApplet() 
			: base()
		{
			// Set in the constructor so the flag is already in place before the base class runs
			// any view or search step.
			SearchPerformFromWindow = true;
		}

		/// <summary>
		/// PageUrl
		/// </summary>
		protected override string PageUrl
		{
			// Must match the user control file name; InitView loads the view from this path.
			get { return PagePath + "/FilterTestLookup.ascx"; }
		}

		#region VisualApplet Implementation
		
		/// <summary>
		/// Initialization of what is viewable
		/// </summary>
		/// <returns>Result</returns>
		public override Result InitView()
		{
			Result result = Result.Success;
			result = base.InitView(true, PageUrl);
			return result;
		}
		#endregion

		/// <summary>
		/// Perform the search based on the user's input. 
		/// </summary>
		/// <returns>Result.</returns>
		public override Result PerformSearch()
		{
			Result result = Result.Success;
			
			result = base.PerformSearch();

			return result;
		}
		
		/// <summary>
		/// Set default values for this applet.
		/// </summary>
		/// <returns>Result.</returns>
		protected override Result SetDefaultValues()
		{
			// Base defaults run first. If they fail, that result is returned and no filter
			// collection is created.
			Result result = base.SetDefaultValues();

			if (result.IsSuccess)
			{
				// The type name string must match the registered component name.
				IComponent filterColl = NewComponent("Welririx8.FilterTest.TestingFilterCollection");
				result = ((IReadOnlyComponent)filterColl).Load();
			
				if(result.IsSuccess)
				{
					// Added only after Load succeeds, so this method never puts an unloaded
					// collection in CompList. A failed Load result is returned instead.
					CompList.Add(filterColl, "TestingFilterCollection");
				}
			}
			return result;
		}
	
		/// <summary>
		/// Overriddable AddGridRows method.
		/// </summary>
		/// <param name="grid">GridState instance to add rows to.</param>
		/// <param name="comp">Componentname.ColumnName</param>
		/// <returns>Result.</returns>
		protected override Result AddGridRows(GridState grid, string comp)
		{
			Result result = Result.Success;	
			result = base.AddGridRows(grid, comp);
			return result;
		}

		#region Events
		/// <summary>
		/// Select record event response method.
		/// </summary>
		/// <returns>A Result instance based on the success of failure of the operation.</returns>
		public override Result SelectRecord()
		{
			return base.SelectRecord();
		}

		/// <summary>
		/// A redirect to the clear form method in the base class. 
		/// </summary>
		/// <returns>A Result instance based on the success of failure of the operation.</returns>
		public override Result ClearForm()
		{
			return base.ClearForm();
		}
		#endregion
	}
}
