namespace Welririx.Core.Filter.Tests
{
	using Xunit;

	/// <summary>
	/// Job 8: editing a filter.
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
			Assert.Equal(new[] {
					"TestingFilter.Priority >= 2 [TestingFilter.IsEnabled = T]",
					"TestingFilter.Status <> Failed [TestingFilter.Owner.OwnerName = Ada]",
					"TestingFilter.TestName LIKE permits []" },
				Session.Conditions(session.Node("FilterTree", "Operatives")));
			Assert.Equal(new[] { "Welririx8.FilterTest Welririx8.FilterTest" }, Session.Children(session.Node("FilterTree", "productFamilies")));

			session.Do("FilterTree", "Or_TestingFilter_Status", "OnEditOperative");
			session.Set("ddbOperator", "=");
			session.Set("ebComparisonValue", "Open");
			session.Do("OnSaveClicked");
			session.AddCondition("Operatives", "OnAddNewAndCondition", "Threshold", "<", "7.5");
			session.AddCondition("And_TestingFilter_Threshold", "OnAddNewNestedOrCondition", "Priority", "=", "1");
			session.AddCondition("Operatives", "OnAddNewOrCondition", "TestName", "NOT LIKE", "closed");
			session.Do("FilterTree", "Where_TestingFilter_TestName", "OnDeleteOperative");
			string[] edited = {
				"TestingFilter.Priority >= 2 [TestingFilter.IsEnabled = T]",
				"TestingFilter.Status = Open [TestingFilter.Owner.OwnerName = Ada]",
				"TestingFilter.TestName NOT LIKE closed []",
				"TestingFilter.Threshold < 7.5 [TestingFilter.Priority = 1]" };
			Assert.Equal(edited, Session.Conditions(session.Node("FilterTree", "Operatives")));
			session.Do("OnSaveClicked");
			Assert.Equal("FilterGroupManagerTree.aspx", session.View);

			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");
			Assert.Equal(edited, Session.Conditions(session.Node("FilterTree", "Operatives")));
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

			session.Do("FilterTree", "And_TestingFilter_Priority", "OnEditOperative");
			session.Set("ebComparisonValue", "3");
			session.Do("OnSaveClicked");
			session.Do("OnSaveClicked");

			session.Do("FilterGroupTree", "Filter_1", "OnEditFilter");
			Assert.Contains("TestingFilter.Priority >= 3 [TestingFilter.IsEnabled = T]", Session.Conditions(session.Node("FilterTree", "Operatives")));
		}
	}
}
