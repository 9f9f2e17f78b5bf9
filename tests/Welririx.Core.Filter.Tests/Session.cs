namespace Welririx.Core.Filter.Tests
{
	using System;
	using System.Data;
	using System.Web.UI;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.Core.Security;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Xunit;

	/// <summary>
	/// One user's session on a fresh seed database, driven as the start drives it.
	/// </summary>
	internal class Session
	{
		public readonly AppletHost Host;
		/// <summary>
		/// Each Session builds its own provider from the seed file, so tests start from the same
		/// data and do not see each other's changes.
		/// </summary>
		public readonly DataProvider Database = new DataProvider(DataProvider.DefaultSeedFile);

		public Session()
		{
			Host = new AppletHost(User.SignIn("tester", Database), "~/Images/");
		}

		public Session Open(string moniker, object key = null)
		{
			// Monikers are given without the namespace. Ok fails the test and uses the result's
			// text as the message.
			Ok(Host.Open("Welririx.Core.Filter." + moniker, key));
			return this;
		}

		public static void Ok(Result result)
		{
			Assert.True(result.IsSuccess, result.ToString());
		}

		public string View
		{
			get { return Host.ActiveApplet.Page.ViewPage; }
		}

		public Control Find(string id)
		{
			return Host.ActiveApplet.Page.FindControl(id);
		}

		public void Set(string id, string value)
		{
			((IValueControl)Find(id)).Value = value;
		}

		public void Pick(string treeId, string nodeId)
		{
			TreeSelectionState selection = new TreeSelectionState();
			// The action node and the selection are set to the same node, as a single click would
			// set them.
			selection.ActionNodeId = nodeId;
			selection.SelectedNodeIds.Add(nodeId);
			((Tree)Find(treeId)).Value = selection;
		}

		public void SelectRow(string gridId, int index)
		{
			((GridState)((Grid)Find(gridId)).Value).SelectedIndex = index;
		}

		public void Do(string method)
		{
			Ok(Host.Do(method));
		}

		/// <summary>
		/// Picks a node, then clicks what calls a method.
		/// </summary>
		public void Do(string treeId, string nodeId, string method)
		{
			Pick(treeId, nodeId);
			Do(method);
		}

		public TreeNodeWeb Node(string treeId, string nodeId)
		{
			return Node(((Tree)Find(treeId)).RootNode, nodeId);
		}

		/// <summary>
		/// Depth-first search in child order. It returns the first match, or null when no node has
		/// the id.
		/// </summary>
		private static TreeNodeWeb Node(TreeNodeWeb parent, string nodeId)
		{
			foreach (TreeNodeWeb child in parent.Children)
			{
				TreeNodeWeb found = child.NodeId == nodeId ? child : Node(child, nodeId);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The method each entry of a node's context menu calls.
		/// </summary>
		public static string[] Menu(TreeNodeWeb node)
		{
			System.Collections.ArrayList menu = new System.Collections.ArrayList();
			foreach (MenuCommand command in node.ContextMenu)
			{
				menu.Add(command.MethodName);
			}
			return (string[])menu.ToArray(typeof(string));
		}

		public static string[] Children(TreeNodeWeb node)
		{
			string[] children = new string[node.Children.Count];
			for (int i = 0; i < children.Length; i++)
			{
				children[i] = node.Children[i].NodeId + " " + node.Children[i].DisplayText;
			}
			return children;
		}

		public string[] Rows(string gridId)
		{
			GridState grid = (GridState)((Grid)Find(gridId)).Value;
			string[] rows = new string[grid.Rows.Count];
			for (int i = 0; i < rows.Length; i++)
			{
				GridRow row = (GridRow)grid.Rows[i];
				// For example, key 1 with the single cell "Open permits" gives "1 Open permits".
				rows[i] = row.Key + " " + String.Join("|", row.Cells);
			}
			return rows;
		}

		public DataRow[] Rows(string table, string filter)
		{
			return Database.Select(table, filter, null);
		}

		/// <summary>
		/// The child of a node with a text.
		/// </summary>
		public static TreeNodeWeb ChildByText(TreeNodeWeb parent, string text)
		{
			foreach (TreeNodeWeb child in parent.Children)
			{
				if (child.DisplayText == text)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// In the property tree: expands each object on a path, then selects its last property.
		/// </summary>
		public void SelectProperty(string path)
		{
			// The walk starts at the first child of the root, not at the root itself.
			TreeNodeWeb node = ((Tree)Find("BindInfo")).RootNode.Children[0];
			foreach (string name in path.Split('.'))
			{
				// A name with no matching child gives null, and the next line then throws.
				node = ChildByText(node, name);
				Pick("BindInfo", node.NodeId);
				// Nodes whose id starts with "O" are expanded. Any other node is selected, so a
				// path should end in a property.
				Do(node.NodeId.StartsWith("O") ? "OnExpandChild" : "DefaultSelectRule");
			}
		}

		/// <summary>
		/// Adds a condition from a node of the filter tree through the condition editor and the property tree.
		/// </summary>
		public void AddCondition(string nodeId, string method, string property, string comparison, string value)
		{
			Do("FilterTree", nodeId, method);
			Do("OnPropertySelected");
			SelectProperty(property);
			Set("ddbOperator", comparison);
			// The value goes into the drop-down when the editor shows one, and otherwise into the
			// edit box.
			Set(Find("ddbCompValue") != null ? "ddbCompValue" : "ebComparisonValue", value);
			Do("OnSaveClicked");
		}

		/// <summary>
		/// Adds the filter "Open permit tests" to group 1 through the add applet, with each kind of condition.
		/// </summary>
		public void AddOpenPermitTests()
		{
			Do("FilterGroupTree", "Group_1", "OnAddNewFilter");
			Set("ebFilterName", "Open tests");
			Do("OnSelectBusinessObjClicked");
			Do("trProductFamily", "Family_4", "PopulateNodeChildren");
			Do("trProductFamily", "Table_2", "OnSelectClicked");
			AddCondition("rnFilter", "OnAddNewWhereCondition", "TestName", "LIKE", "permits");
			AddCondition("rnFilter", "OnAddNewAndCondition", "Priority", ">=", "2");
			AddCondition("rnFilter", "OnAddNewOrCondition", "Status", "<>", "Failed");
			// Nested conditions attach to nodes made by the earlier steps, so this order must be
			// kept.
			AddCondition("And_TestingFilter_Priority", "OnAddNewNestedAndCondition", "IsEnabled", "=", "T");
			AddCondition("Or_TestingFilter_Status", "OnAddNewNestedOrCondition", "Owner.OwnerName", "=", "Ada");
			Set("ebFilterName", "Open permit tests");
			Do("OnFilterNameEntered");
		}

		/// <summary>
		/// Each top node of a tree part as "text [child text, ...]", sorted.
		/// </summary>
		public static string[] Conditions(TreeNodeWeb parent)
		{
			System.Collections.ArrayList all = new System.Collections.ArrayList();
			foreach (TreeNodeWeb node in parent.Children)
			{
				// Each child reads "id text". Cutting after the first space keeps only the text.
				all.Add(node.DisplayText + " [" + String.Join(", ", Array.ConvertAll(Children(node), delegate(string child) { return child.Substring(child.IndexOf(' ') + 1); })) + "]");
			}
			// An ordinal sort keeps the order independent of culture.
			all.Sort(StringComparer.Ordinal);
			return (string[])all.ToArray(typeof(string));
		}

		/// <summary>
		/// Stores a filter in a group through the filter components.
		/// </summary>
		public int AddFilter(string name, bool active, int groupKey)
		{
			IFilterDefinition filterDef = (IFilterDefinition)ServerApplication.NewComponent("Welririx.Core.Filter.FilterDefinition", null, Host.User);
			filterDef.Name = name;
			filterDef.IsActive = active;
			// The link needs the DefinitionKey that exists only after the definition is added.
			Ok(filterDef.AddFilterDefinition(groupKey));
			IDefinitionTableLink link = (IDefinitionTableLink)ServerApplication.NewComponent("Welririx.Core.Filter.DefinitionTableLink", null, Host.User);
			link.DefinitionKey = filterDef.DefinitionKey;
			link.TableKey = 2;
			link.ParentProductFamilyName = "Welririx8.FilterTest";
			link.ColumnPathHeader = "TestingFilter";
			Ok(link.AddDefinitionTableLink());
			return filterDef.DefinitionKey;
		}
	}
}
