/*
 * Tests editing a saved filter through FilteringApplet. Each test creates and saves the open
 * permit tests filter, then reopens Filter_1 from FilterGroupTree and works on the FilterTree's
 * Operatives node. They check that changed, added and deleted conditions survive repeated save and
 * reopen, that an operator is kept when only the value changes, and that two nests on one column
 * get distinct ids. Two further tests cover two sessions working at once and a definition linked
 * to two tables of one family.
 */
namespace Welririx.Core.Filter.Tests
{
	using Welririx.Core.Business;
	using Welririx.UI.Web.Controls;
	using Xunit;

	/// <summary>
	/// Editing a filter.
	/// </summary>
	public class FilterEditorTests
	{
		[Fact]
		public void EditFilterChangesAddsAndDeletesConditionsAndSavesThemAll()
		{
			Session session = new Session().Open("FilteringApplet");
			session.AddOpenPermitTests();
			session.Do("OnSaveClicked");

			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");
			// In the editor conditions show without the family prefix used in the add view, and
			// the family appears under productFamilies.
			Assert.Equal(new[] {
					"TestingFilter.Priority >= 2 [TestingFilter.IsEnabled = T]",
					"TestingFilter.Status <> Failed [TestingFilter.Owner.OwnerName = Ada]",
					"TestingFilter.TestName LIKE permits []" },
				Session.Conditions(session.Node("FilterTree", "Operatives")));
			Assert.Equal(new[] { "Welririx8.FilterTest Welririx8.FilterTest" }, Session.Children(session.Node("FilterTree", "productFamilies")));

			// Node ids used here read as concatenation, table and column, such as
			// Or_TestingFilter_Status for the OR nest on Status.
			session.Do("FilterTree", "Or_TestingFilter_Status", "OnEditOperative");
			session.Set("ddbOperator", "=");
			session.Set("ebComparisonValue", "Open");
			session.Do("OnSaveClicked");
			// AddCondition is given the node to add under, the command, then property, operator
			// and value; the nested OR goes under the new Threshold condition.
			session.AddCondition("Operatives", "OnAddNewAndCondition", "Threshold", "<", "7.5");
			session.AddCondition("And_TestingFilter_Threshold", "OnAddNewNestedOrCondition", "Priority", "=", "1");
			session.AddCondition("Operatives", "OnAddNewOrCondition", "TestName", "NOT LIKE", "closed");
			// Deleting the old LIKE condition leaves the new NOT LIKE one on TestName.
			session.Do("FilterTree", "Where_TestingFilter_TestName", "OnDeleteOperative");
			string[] edited = {
				"TestingFilter.Priority >= 2 [TestingFilter.IsEnabled = T]",
				"TestingFilter.Status = Open [TestingFilter.Owner.OwnerName = Ada]",
				"TestingFilter.TestName NOT LIKE closed []",
				"TestingFilter.Threshold < 7.5 [TestingFilter.Priority = 1]" };
			Assert.Equal(edited, Session.Conditions(session.Node("FilterTree", "Operatives")));
			session.Do("OnSaveClicked");
			Assert.Equal("FilterGroupManagerTree.aspx", session.View);

			// Reopening twice checks that the edits survive a second save of an unchanged filter
			// too.
			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");
			Assert.Equal(edited, Session.Conditions(session.Node("FilterTree", "Operatives")));
			// The first child is the Where node on TestName, now holding the NOT LIKE condition.
			Assert.Equal("Where_TestingFilter_TestName", session.Node("FilterTree", "Operatives").Children[0].NodeId);
			session.Do("OnSaveClicked");
			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");
			Assert.Equal(edited, Session.Conditions(session.Node("FilterTree", "Operatives")));
		}

		[Fact]
		public void EditingOnlyTheValueOfAnOperativeKeepsItsOperator()
		{
			Session session = new Session().Open("FilteringApplet");
			session.AddOpenPermitTests();
			session.Do("OnSaveClicked");
			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");

			// Only the comparison value is set, so the >= operator must survive; one save closes
			// the operative editor and the next saves the filter.
			session.Do("FilterTree", "And_TestingFilter_Priority", "OnEditOperative");
			session.Set("ebComparisonValue", "3");
			session.Do("OnSaveClicked");
			session.Do("OnSaveClicked");

			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");
			Assert.Contains("TestingFilter.Priority >= 3 [TestingFilter.IsEnabled = T]", Session.Conditions(session.Node("FilterTree", "Operatives")));
		}

		[Fact]
		public void TwoNestedConditionsOnOneColumnKeepTheirOwnNodes()
		{
			Session session = new Session().Open("FilteringApplet");
			session.AddOpenPermitTests();
			// A second nested AND on IsEnabled under Priority puts two children on one column,
			// whose node ids must differ.
			session.AddCondition("And_TestingFilter_Priority", "OnAddNewNestedAndCondition", "IsEnabled", "=", "F");
			TreeNodeWeb priority = session.Node("FilterTree", "And_TestingFilter_Priority");
			Assert.NotEqual(priority.Children[0].NodeId, priority.Children[1].NodeId);
			session.Do("OnSaveClicked");

			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");
			priority = session.Node("FilterTree", "And_TestingFilter_Priority");
			// After reopening, the added F condition is the second child; deleting it by its own
			// id must leave the original T condition.
			Assert.Equal("TestingFilter.IsEnabled = F", priority.Children[1].DisplayText);
			session.Do("FilterTree", priority.Children[1].NodeId, "OnDeleteOperative");

			Assert.Contains("TestingFilter.Priority >= 2 [TestingFilter.IsEnabled = T]", Session.Conditions(session.Node("FilterTree", "Operatives")));
		}

		[Fact]
		public void TwoUsersEditingAtOnceKeepTheirOwnBusinessObjects()
		{
			Session first = new Session().Open("FilteringApplet");
			first.AddOpenPermitTests();
			first.Do("OnSaveClicked");
			first.Do("FilterGroupTree", "Filter_1", "OnEditFilter");

			// The first session keeps Filter_1 open while the second adds a filter on Table_4 and
			// opens Filter_1 too; the first session's save must still leave exactly one
			// TestingFilter link.
			Session second = new Session().Open("FilteringApplet");
			second.Do("FilterGroupTree", "Group_1", "OnAddNewFilter");
			second.Set("ebFilterName", "Clerks");
			second.Do("OnSelectBusinessObjClicked");
			second.Do("trProductFamily", "Table_4", "OnSelectClicked");
			second.AddCondition("rnFilter", "OnAddNewWhereCondition", "RoleName", "LIKE", "Clerk");
			second.Do("OnSaveClicked");
			second.Do("FilterGroupTree", "Filter_1", "OnEditFilter");

			first.Do("OnSaveClicked");
			Assert.Single(first.Rows("DefinitionTableLink", "ParentProductFamilyName = 'Welririx8.FilterTest' AND ColumnPathHeader = 'TestingFilter'"));
		}

		[Fact]
		public void FilterOnTwoTablesOfOneFamilyOpensInTheEditor()
		{
			Session session = new Session().Open("FilteringApplet");
			session.AddOpenPermitTests();
			session.Do("OnSaveClicked");
			// A second link, to table 3 (TestingOwner), is added directly through the component,
			// so definition 1 spans two tables of one family.
			IDefinitionTableLink owners = (IDefinitionTableLink)ServerApplication.NewComponent("Welririx.Core.Filter.DefinitionTableLink", null, session.Host.User);
			owners.DefinitionKey = 1;
			owners.TableKey = 3;
			owners.ParentProductFamilyName = "Welririx8.FilterTest";
			owners.ColumnPathHeader = "TestingOwner";
			Session.Ok(owners.AddDefinitionTableLink());

			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");

			// The editor must open and list the family once for each linked table.
			Assert.Equal("FilterEditor.aspx", session.View);
			Assert.Equal(new[] { "Welririx8.FilterTest Welririx8.FilterTest", "Welririx8.FilterTest Welririx8.FilterTest" }, Session.Children(session.Node("FilterTree", "productFamilies")));
		}
	}
}
