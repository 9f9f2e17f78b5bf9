/*
 * Drives the two lookup applets. The filter test lookup starts empty and lists matches only after
 * a search, while the access role lookup lists all four roles as soon as it opens. Selecting a
 * grid row and calling SelectRecord closes the applet with that row's key, which the host logs as
 * "closed with <key>".
 */
namespace Welririx.Core.Filter.Tests
{
	using Welririx.UI.Web.Controls;
	using Xunit;

	/// <summary>
	/// The look-ups of filter tests and access roles.
	/// </summary>
	public class LookupTests
	{
		[Fact]
		public void FilterTestLookupSearchesByNameClearsAndSelects()
		{
			Session session = new Session().Open("FilterTestLookupApplet");
			Assert.Empty(session.Rows("Grid1"));

			session.Set("ebTestName", "permits");
			session.Do("PerformSearch");
			// A name fragment matches tests whose names contain it, and each row reads as key and
			// name.
			Assert.Equal(new[] { "1 Open permits", "2 Closed permits" }, session.Rows("Grid1"));

			session.Do("ClearForm");
			Assert.Equal("", ((EditBox)session.Find("ebTestName")).Text);
			Assert.Empty(session.Rows("Grid1"));

			session.Set("ebTestName", "no such test");
			session.Do("PerformSearch");
			Assert.Empty(session.Rows("Grid1"));

			session.Set("ebTestName", "late");
			session.Do("PerformSearch");
			session.SelectRow("Grid1", 0);
			session.Do("SelectRecord");
			// The single match for "late" has key 3.
			Assert.Contains("closed with 3", session.Host.Log.ToArray());
		}

		[Fact]
		public void AccessRoleLookupListsRolesAtOnceAndSelectsOne()
		{
			Session session = new Session().Open("AccessRoleLookupApplet");
			Assert.Equal(4, session.Rows("grdAccessRoles").Length);

			session.Set("ebRoleName", "permit");
			session.Do("PerformSearch");
			Assert.Equal(new[] { "2 Permit Clerk", "4 Permit Reviewer" }, session.Rows("grdAccessRoles"));

			// Row index 1 of the filtered grid is role key 4.
			session.SelectRow("grdAccessRoles", 1);
			session.Do("SelectRecord");
			Assert.Contains("closed with 4", session.Host.Log.ToArray());
		}
	}
}
