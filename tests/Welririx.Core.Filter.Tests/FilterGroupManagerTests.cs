/*
 * Each test opens the filtering applet through a fresh Session on the seed database, clicks
 * commands on nodes of the group tree, and then checks the tree's nodes and menus, the view, and
 * the stored rows. AddFilter stores a filter directly and returns its definition key, which the
 * tests turn into the node id Filter_<key>. Groups appear as Group_<key> under the root node
 * rnFilterGroups.
 */
namespace Welririx.Core.Filter.Tests
{
	using Xunit;

	/// <summary>
	/// The filter group manager.
	/// </summary>
	public class FilterGroupManagerTests
	{
		/// <summary>
		/// Id of the tree control that every test here picks nodes in.
		/// </summary>
		private const string Tree = "FilterGroupTree";

		[Fact]
		public void TreeShowsEachGroupWithItsFiltersAndTheirMenus()
		{
			Session session = new Session();
			// Both filters are stored before the applet opens, so the tree is first built with
			// them in it.
			int active = session.AddFilter("Open permits", true, 1);
			int inactive = session.AddFilter("Closed permits", false, 1);
			session.Open("FilteringApplet");

			// The seed database holds one group, key 1, named Permit Desk.
			Assert.Equal(new[] { "Group_1 Permit Desk" }, Session.Children(session.Node(Tree, "rnFilterGroups")));
			Assert.Equal(new[] { "Filter_" + active + " Open permits", "Filter_" + inactive + " Closed permits" }, Session.Children(session.Node(Tree, "Group_1")));
			Assert.Equal(new[] { "OnAddNewFilter", "OnDeleteGroup" }, Session.Menu(session.Node(Tree, "Group_1")));
			// The third menu entry follows the IsActive flag: an active filter offers
			// OnDeactivate, and an inactive one offers OnActivate.
			Assert.Equal(new[] { "OnEditFilter", "OnDeleteFilter", "OnDeactivate" }, Session.Menu(session.Node(Tree, "Filter_" + active)));
			Assert.Equal(new[] { "OnEditFilter", "OnDeleteFilter", "OnActivate" }, Session.Menu(session.Node(Tree, "Filter_" + inactive)));
		}

		[Fact]
		public void CreateGroupAddsANamedGroupAndAnEmptyNameAddsNone()
		{
			Session session = new Session();
			session.Open("FilteringApplet");
			session.Do(Tree, "rnFilterGroups", "OnAddFilterGroup");
			// Adding a group switches to the name page, and saving returns to the tree page.
			Assert.Equal("FilterGroupName.aspx", session.View);
			session.Set("ebGroupName", "  ");
			session.Do("OnSaveClicked");
			Assert.Equal("FilterGroupManagerTree.aspx", session.View);
			// A name of only spaces saves nothing, so the seed group is still the only FilterGroup
			// row.
			Assert.Single(session.Rows("FilterGroup", null));

			session.Do(Tree, "rnFilterGroups", "OnAddFilterGroup");
			session.Set("ebGroupName", "Inspections");
			session.Do("OnSaveClicked");

			// The saved group gets key 2 and is listed ahead of group 1.
			Assert.Equal(new[] { "Group_2 Inspections", "Group_1 Permit Desk" }, Session.Children(session.Node(Tree, "rnFilterGroups")));
		}

		[Fact]
		public void DeleteGroupTakesItsFiltersTheirLinksAndItsRoles()
		{
			Session session = new Session();
			session.AddFilter("Open permits", true, 1);
			session.Open("FilteringApplet");
			session.Do(Tree, "rnFilterGroups", "OnAddFilterGroup");
			session.Set("ebGroupName", "Inspections");
			session.Do("OnSaveClicked");
			// This filter goes into group 2, which the save above created, so deleting group 1
			// must leave it.
			int kept = session.AddFilter("Late inspections", true, 2);

			session.Do(Tree, "Group_1", "OnDeleteGroup");

			Assert.Equal(new[] { "Group_2 Inspections" }, Session.Children(session.Node(Tree, "rnFilterGroups")));
			Assert.Equal(new[] { "Filter_" + kept + " Late inspections" }, Session.Children(session.Node(Tree, "Group_2")));
			// No role rows remain at all, so group 2 started with none and group 1 lost all of its
			// own.
			Assert.Empty(session.Rows("FilterGroupRole", null));
			Assert.Single(session.Rows("FilterDefinition", null));
			Assert.Single(session.Rows("FilterDefinitionGroupLink", null));
			Assert.Single(session.Rows("DefinitionTableLink", "DefinitionKey = '" + kept + "'"));
			// Only the kept filter's definition, group link and table link survive the delete.
			Assert.Single(session.Rows("DefinitionTableLink", null));
		}

		[Fact]
		public void DeleteGroupWhoseFilterCannotBeDeletedFailsAndKeepsTheGroupAndItsRoles()
		{
			Session session = new Session();
			session.AddFilter("Open permits", true, 1);
			System.Data.DataRow filterDef = session.Rows("FilterDefinition", null)[0];
			// The filter's definition row is removed while its links stay, so deleting the group's
			// filter fails.
			filterDef.Table.Rows.Remove(filterDef);
			session.Open("FilteringApplet");

			session.Pick(Tree, "Group_1");
			// Host.Do is called directly because Session.Do asserts success.
			Assert.False(session.Host.Do("OnDeleteGroup").IsSuccess);

			Assert.Equal(new[] { "Group_1 Permit Desk" }, Session.Children(session.Node(Tree, "rnFilterGroups")));
			session.Do(Tree, "Group_1", "OnNodeSelected");
			// The roles grid lists key and name, and roles 2 and 4 are still attached to group 1.
			Assert.Equal(new[] { "2 Permit Clerk", "4 Permit Reviewer" }, session.Rows("grdRoles"));
		}

		[Fact]
		public void DeleteFilterTakesItsLinks()
		{
			Session session = new Session();
			int deleted = session.AddFilter("Open permits", true, 1);
			int kept = session.AddFilter("Closed permits", true, 1);
			session.Open("FilteringApplet");

			session.Do(Tree, "Filter_" + deleted, "OnDeleteFilter");

			Assert.Equal(new[] { "Filter_" + kept + " Closed permits" }, Session.Children(session.Node(Tree, "Group_1")));
			Assert.Empty(session.Rows("FilterDefinition", "DefinitionKey = '" + deleted + "'"));
			Assert.Empty(session.Rows("FilterDefinitionGroupLink", "DefinitionKey = '" + deleted + "'"));
			// The definition, its group link and its table link all go, keyed by the deleted
			// definition key.
			Assert.Empty(session.Rows("DefinitionTableLink", "DefinitionKey = '" + deleted + "'"));
		}

		[Fact]
		public void DeactivateThenActivateChangesTheFlagAndTheMenu()
		{
			Session session = new Session();
			int key = session.AddFilter("Open permits", true, 1);
			session.Open("FilteringApplet");
			string node = "Filter_" + key;

			session.Do(Tree, node, "OnDeactivate");
			// IsActive is stored as the text "True" or "False".
			Assert.Equal("False", session.Rows("FilterDefinition", null)[0]["IsActive"]);
			// Index 2 is the third menu entry, the one that follows the flag.
			Assert.Equal("OnActivate", Session.Menu(session.Node(Tree, node))[2]);

			session.Do(Tree, node, "OnActivate");
			Assert.Equal("True", session.Rows("FilterDefinition", null)[0]["IsActive"]);
			Assert.Equal("OnDeactivate", Session.Menu(session.Node(Tree, node))[2]);
		}

		[Fact]
		public void SelectingGroupFilterAndRootFillsOrEmptiesTheView()
		{
			Session session = new Session();
			int key = session.AddFilter("Open permits", true, 1);

			session.Open("FilteringApplet");
			session.Do(Tree, "Group_1", "OnNodeSelected");
			Assert.Equal(new[] { "2 Permit Clerk", "4 Permit Reviewer" }, session.Rows("grdRoles"));

			session.Do(Tree, "rnFilterGroups", "OnNodeSelected");
			session.Do(Tree, "Filter_" + key, "OnNodeSelected");
			// A filter's view has no roles grid. It shows the linked business object instead, with
			// the row key followed by product family and table joined by "|".
			Assert.Null(session.Find("grdRoles"));
			Assert.Equal(new[] { "Welririx8.FilterTest.TestingFilter Welririx8.FilterTest|TestingFilter" }, session.Rows("grdBusinessObjects"));

			session.Do(Tree, "rnFilterGroups", "OnNodeSelected");
			// Selecting the root leaves the view holder with no controls.
			Assert.Empty(session.Find("uccView").Controls);
		}
	}
}
