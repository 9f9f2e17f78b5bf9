using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.Search;

namespace Welririx.Core.Filter
{
	/// <summary>
	/// AccessRoleLookupApplet
	/// Override of the Search Applet's methods
	/// </summary>
	public class AccessRoleLookupApplet:SearchApplet
	{
	
		private const string m_sAccessRoles = "AccessRoles";
		
		public AccessRoleLookupApplet()
		{

		}
		//override so we have less editing to do on the client side
		protected override string PageUrl 
		{ 
			get{ return PagePath + "/AccessRoleLookup.ascx"; } 
		} //end override_PageUrl
			

		public override Result InitView()
		{
			Result result = Result.Success;
			// Hands PageUrl to the base so the search view opens AccessRoleLookup.ascx rather than
			// a default page.
			result = base.InitView(true,true,PageUrl);
			return result;			
		}
		
		#region Overrides
		public override Result PerformSearch()
		{
			Result result = Result.Success;			
			result = base.PerformSearch();
			return result;
		}

		public override Result SelectRecord()
		{			
			return base.SelectRecord();
		}

		public override Result ClearForm()
		{
			return base.ClearForm();
		}

		/// <summary>
		/// Set default values for this applet: the access roles to search.
		/// </summary>
		/// <returns>Result.</returns>
		protected override Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();

			// Roles are loaded only when the base defaults succeeded.
			if (result.IsSuccess)
			{
				IComponent roleColl = NewComponent("Welririx.Core.Security.AccessRoleCollection");
				result = ((IReadOnlyComponent)roleColl).Load();

				if (result.IsSuccess)
				{
					// The collection is registered under "AccessRoles" only after a successful
					// load. On failure the load's result is returned and the list has no roles
					// entry.
					CompList.Add(roleColl, m_sAccessRoles);
				}
			}
			return result;
		}

		#endregion Overrides
		
	}
}
