/*
 * Drives the filter applets through a Session, one applet opened by name per test with an optional
 * start argument. Each test acts with Do and Set, then reads back tree nodes, control values, the
 * current view page, host messages and log, and the FilterDefinition, FilterDefinitionGroupLink
 * and DefinitionTableLink rows written on save. Offer and Items turn the condition editor's
 * operator and value controls into comparable text. Describe flattens stored operatives into
 * strings, recursing into nests.
 */
namespace Welririx.Core.Filter.Tests
{
	using System;
	using System.Collections;
	using System.Data;
	using Welririx.Core.Data;
	using System.Web.UI;
	using Welririx.UI.Web.Controls;
	using Xunit;

	/// <summary>
	/// Adding a filter, with the condition editor, the property tree and the product family tree.
	/// </summary>
	public class FilterAddTests
	{
		[Fact]
		public void AddFilterStoresTheDefinitionItsLinksAndItsOperatives()
		{
			// The expected texts below show each condition followed by its nested conditions in
			// brackets; the LIKE condition has none, so its brackets are empty.
			Session session = new Session().Open("FilteringApplet");
			session.AddOpenPermitTests();
			Assert.Equal(new[] {
					"Welririx8.FilterTest.TestingFilter.TestingFilter.Priority >= 2 [Welririx8.FilterTest.TestingFilter.TestingFilter.IsEnabled = T]",
					"Welririx8.FilterTest.TestingFilter.TestingFilter.Status <> Failed [Welririx8.FilterTest.TestingFilter.TestingFilter.Owner.OwnerName = Ada]",
					"Welririx8.FilterTest.TestingFilter.TestingFilter.TestName LIKE permits []" },
				Session.Conditions(session.Node("FilterTree", "rnFilter")));
			Assert.Equal("Open permit tests", session.Node("FilterTree", "rnFilter").DisplayText);

			session.Do("OnSaveClicked");

			// A new session has saved one definition, so row 0 is it, and the link queries below
			// expect its key to be 1.
			DataRow filterDef = session.Rows("FilterDefinition", null)[0];
			// IsActive is expected as the text True, not as a bool.
			Assert.Equal(new object[] { "Open permit tests", "True" }, new object[] { filterDef["Name"], filterDef["IsActive"] });
			Assert.Single(session.Rows("FilterDefinitionGroupLink", "DefinitionKey = '1' AND FilterGroupKey = '1'"));
			Assert.Single(session.Rows("DefinitionTableLink", "DefinitionKey = '1' AND TableKey = '2' AND ParentProductFamilyName = 'Welririx8.FilterTest' AND ColumnPathHeader = 'TestingFilter'"));
			DBOperativeCollection operatives = null;
			// Operatives come back in two steps: the serialized text becomes a collection, which
			// is then rebuilt against the family and table name; each step's Result goes through
			// Session.Ok.
			Session.Ok(OperativeSerializer.DeSerialize((string)filterDef["SerializedOperatives"], ref operatives));
			Session.Ok(OperativeSerializer.ReconstructTheOperatives("Welririx8.FilterTest", "TestingFilter", operatives, ref operatives));
			string[] stored = Describe(operatives);
			// Only the first entry's position is checked; the rest are compared after an ordinal
			// sort, so the order of the two nests does not matter.
			Assert.Equal("TestingFilter.TestName LIKE permits", stored[0]);
			Array.Sort(stored, StringComparer.Ordinal);
			Assert.Equal(new[] {
					"AND(AND: TestingFilter.Priority >= 2, TestingFilter.IsEnabled = T)",
					"OR(OR: TestingFilter.Status <> Failed, TestingFilter.Owner.OwnerName = Ada)",
					"TestingFilter.TestName LIKE permits" }, stored);
			// The saved filter shows under Group_1 as Filter_1, whose number matches the
			// definition key.
			Assert.Equal(new[] { "Filter_1 Open permit tests" }, Session.Children(session.Node("FilterGroupTree", "Group_1")));
		}

		[Fact]
		public void SaveWithNoConditionSavesNothing()
		{
			// Names a filter and picks table 2 but adds no condition, so saving must keep the
			// applet on FilterAdd.aspx and write no FilterDefinition row.
			Session session = new Session().Open("FilterAddApplet", "1");
			session.Set("ebFilterName", "Nothing yet");
			session.Do("OnSelectBusinessObjClicked");
			session.Do("trProductFamily", "Table_2", "OnSelectClicked");

			session.Do("OnSaveClicked");

			Assert.Equal("FilterAdd.aspx", session.View);
			Assert.Empty(session.Rows("FilterDefinition", null));
		}

		[Fact]
		public void ConditionEditorOffersOperatorsAndValueByPropertyTypeAndRefusesDateTime()
		{
			// The start argument is the qualified name of the business object whose properties are
			// offered.
			Session session = new Session().Open("FilterConditionEditorApplet", "Welririx8.FilterTest.TestingFilter");
			// Each expected text is the operator list, then the value control's type name, then
			// the items of a drop-down; Status's list starts with an empty item.
			Assert.Equal("=,<>,LIKE,NOT LIKE; EditBox", Offer(session, "TestName"));
			Assert.Equal("=,>,<,>=,<=; EditBox", Offer(session, "Priority"));
			Assert.Equal("=,>,<,>=,<=; EditBox", Offer(session, "Threshold"));
			Assert.Equal("=; DropDownBox T,F", Offer(session, "IsEnabled"));
			Assert.Equal("=,>,<,>=,<=,<>,LIKE,NOT LIKE; DropDownBox ,Open,Passed,Failed", Offer(session, "Status"));

			// CreatedOn is picked as in Offer but without going back, so the editor stays on the
			// property page and its first host message names DateTime.
			session.Do("OnPropertySelected");
			session.SelectProperty("CreatedOn");

			Assert.Equal("FilterConditionProperty.aspx", session.View);
			Assert.Contains("DateTime", (string)session.Host.Messages[0]);
		}

		[Fact]
		public void PropertyTreeExpandsObjectsAndClosesWithTheSelectedProperty()
		{
			Session session = new Session().Open("PropertiesTreeApplet", "Welririx8.FilterTest.TestingFilter");
			// The hidden root's first child is the business object's node; its children are its
			// properties.
			TreeNodeWeb component = ((Tree)session.Find("BindInfo")).RootNode.Children[0];
			Assert.Equal("TestingFilter", component.DisplayText);
			Assert.NotNull(Session.ChildByText(component, "TestName"));

			// Selecting the Owner object itself instead of a property is refused with a message,
			// and the view stays.
			session.Do("BindInfo", Session.ChildByText(component, "Owner").NodeId, "DefaultSelectRule");
			Assert.Equal("Must select a property of the Business Object", (string)session.Host.Messages[0]);
			Assert.Equal("PropertiesTree.aspx", session.View);

			session.Do("OnExpandChild");
			// Children gives each child as its id, a space and its text, so the text is cut after
			// the first space.
			Assert.Equal(new[] { "OwnerName", "Level" }, Array.ConvertAll(Session.Children(Session.ChildByText(component, "Owner")), delegate(string child) { return child.Substring(child.IndexOf(' ') + 1); }));
			session.Do("BindInfo", Session.ChildByText(Session.ChildByText(component, "Owner"), "OwnerName").NodeId, "DefaultSelectRule");

			// Picking OwnerName closes the tree; the close values reach the host log joined by
			// commas, as Close writes them when there is no callback.
			Assert.Null(session.Host.ActiveApplet);
			Assert.Contains("closed with TestingFilter.Owner.OwnerName, System.String, P, Welririx8.FilterTest.TestingOwner", session.Host.Log.ToArray());
		}

		[Fact]
		public void PropertiesNamedLikeAPartOfAnExcludedNameAreOfferedAndTyped()
		{
			Session session = new Session().Open("PropertiesTreeApplet", "Welririx.MetaData.Table");
			TreeNodeWeb table = ((Tree)session.Find("BindInfo")).RootNode.Children[0];
			// Name is offered for Table while PrimaryKey is not.
			Assert.NotNull(Session.ChildByText(table, "Name"));
			Assert.Null(Session.ChildByText(table, "PrimaryKey"));

			// A Nodes value for an existing Where condition on Table.Name opens the editor
			// directly, and its comparison value must fill the edit box.
			Nodes node = new Nodes("Welririx.MetaData.Table", "Table.Name", "Tables", "Where_Table_Name", null, "=", new ArrayList(), NodeType.Where, "Table.Name = Tables", null, null);
			session = new Session().Open("FilterConditionEditorApplet", node);
			Assert.Equal("Tables", ((EditBox)session.Find("ebComparisonValue")).Text);
		}

		[Fact]
		public void ProductFamilyTreeShowsFamiliesAndTablesAndClosesWithATable()
		{
			Session session = new Session().Open("ProductFamilyTreeApplet");
			// Families appear under two top nodes, agency and Welririx; children read as id and
			// text.
			Assert.Equal(new[] { "Family_4 FilterTest" }, Session.Children(session.Node("trProductFamily", "AgencyProductFamilies")));
			Assert.Equal(new[] { "Family_2 Core", "Family_1 MetaData" }, Session.Children(session.Node("trProductFamily", "WelririxProductFamilies")));

			// A family's children appear only after PopulateNodeChildren runs for it: Core gets
			// Security, MetaData stays empty, FilterTest gets two tables with their descriptions.
			session.Do("trProductFamily", "Family_2", "PopulateNodeChildren");
			session.Do("trProductFamily", "Family_1", "PopulateNodeChildren");
			session.Do("trProductFamily", "Family_4", "PopulateNodeChildren");
			Assert.Equal(new[] { "Family_3 Security" }, Session.Children(session.Node("trProductFamily", "Family_2")));
			Assert.Empty(session.Node("trProductFamily", "Family_1").Children);
			Assert.Equal(new[] { "Table_2 TestingFilter (Filter tests)", "Table_3 TestingOwner (Test owners)" }, Session.Children(session.Node("trProductFamily", "Family_4")));

			// Selecting a family does not close the tree; selecting a table closes it with the
			// table key 2.
			session.Do("trProductFamily", "Family_4", "OnSelectClicked");
			Assert.Equal("ProductFamilyTree.aspx", session.View);
			session.Do("trProductFamily", "Table_2", "OnSelectClicked");
			Assert.Contains("closed with 2", session.Host.Log.ToArray());
		}

		/// <summary>
		/// Picks a property in the condition editor, reads the operators and the value control it offers, and goes back.
		/// </summary>
		private static string Offer(Session session, string property)
		{
			session.Do("OnPropertySelected");
			session.SelectProperty(property);
			// ddbCompValue is tried first; when it is absent, the value control is the edit box.
			Control value = session.Find("ddbCompValue") ?? session.Find("ebComparisonValue");
			string offer = Items((DropDownBox)session.Find("ddbOperator")) + "; " + value.GetType().Name + (value is DropDownBox ? " " + Items((DropDownBox)value) : String.Empty);
			// Going back lets the next call pick a property from the same starting view.
			session.Do("OnPreviousClicked");
			return offer;
		}

		private static string Items(DropDownBox box)
		{
			// Item values are joined with commas; an empty box gives an empty string.
			ArrayList values = new ArrayList();
			foreach (DropDownItem item in box.Items)
			{
				values.Add(item.Value);
			}
			return String.Join(",", (string[])values.ToArray(typeof(string)));
		}

		/// <summary>
		/// Each operative as text; a nest as EXTERNAL(INTERNAL: its operatives).
		/// </summary>
		internal static string[] Describe(DBOperativeCollection operatives)
		{
			ArrayList all = new ArrayList();
			foreach (IDOperative op in operatives)
			{
				// Any operative that is not a nest is taken to be a column comparison.
				IDOpNestCollection nest = op as IDOpNestCollection;
				IDOperativeByCommonID column = op as IDOperativeByCommonID;
				// For example, an AND nest with AND inside over two comparisons gives AND(AND:
				// TestingFilter.Priority >= 2, TestingFilter.IsEnabled = T).
				all.Add(nest != null
					? nest.ExternalConcatinationValue + "(" + nest.InternalConcatinationValue + ": " + String.Join(", ", Describe(nest.Collection)) + ")"
					: column.QualifiedCommonID + " " + column.ComparisonAsString + " " + column.Value);
			}
			return (string[])all.ToArray(typeof(string));
		}
	}
}
