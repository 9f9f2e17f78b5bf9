namespace Welririx.Core.Filter
{
	using System;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;

	/// <summary>
	/// This applet is used to manage filtering. 
	/// </summary>
	/// 
	public class FilteringApplet : VisualApplet 
	{
		/// <summary>
		/// ID under which the table link collection is kept in CompList. CleanUpStateSettings
		/// clears it again.
		/// </summary>
		private const string m_sDefinitionTableLinkColl				= "DefinitionTableLinkColl";
		/// <summary>
		/// AddAllChildApplets registers these monikers and FindChild looks them up again, so both
		/// uses must keep the same text.
		/// </summary>
		private const string m_sBusinessObjectMoniker					= "Welririx.Core.Filter.FilterGroupBusinessObjApplet";
		private const string m_sRoleIDMoniker							= "Welririx.Core.Filter.FilterGroupRoleIDApplet";

		/// <summary>
		/// The root ID has no underscore, so IndexOf gives -1 and Substring(0) returns the whole
		/// ID. OnNodeSelected then finds neither prefix and clears the view.
		/// </summary>
		private const string strTreeID									= "FilterGroupTree";
		private const string strRootNodeID								= "rnFilterGroups";
		private const string strRootNodeTitle							= "Filter Groups";

		/// <summary>
		/// Node IDs are a prefix plus a key, e.g. "Group_12" or "Filter_7". Handlers take the text
		/// after the first underscore as the key, so a prefix may hold no other underscore.
		/// </summary>
		private const string strGroupPrefix								= "Group_";
		private const string strFilterPrefix							= "Filter_";

		/// <summary>
		/// Constructor
		/// </summary>
		public FilteringApplet() 
			: base()
		{
		}

		/// <summary>
		/// PageUrl
		/// </summary>
		/// 
		protected override string PageUrl
		{
			get { return base.PagePath + "/FilterGroupManagerTree.aspx"; }
		}

		/// <summary>
		/// Initialization of what is viewable
		/// </summary>
		/// <returns>Result</returns>
		public override Result InitView()
		{
			Result eResult = Result.Success;
			eResult = SetViewPage(PageUrl);

			return eResult;
		}

		/// <summary>
		/// Do initial load behavior.
		/// </summary>
		/// <returns>Result.</returns>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			// Children and the tree are set up only if the base load succeeded. After that, each
			// step runs whatever the earlier ones returned, and their results are combined with
			// +=.
			result = base.InitialLoad();

			if (result.IsSuccess)
			{
				result = AddAllChildApplets();

				// An empty root is added first. PopulateRootNode then resets it and replaces it
				// with the filled root.
				result += Page.AddCommand(new CmdAddRootTreeNode(strTreeID, ConstructFilterGroupRootNode(strRootNodeID, strRootNodeTitle)));
				result += PopulateRootNode();
			}

			return result;
		}

		/// <summary>
		/// Set default values for this applet.
		/// </summary>
		/// <returns>Result.</returns>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			result = base.SetDefaultValues();

			//Clear Out Comp List
			if (result.IsSuccess && CompList != null)
			{
				// Components left from earlier use are dropped before the table link collection is
				// added under its ID.
				CompList.Clear();
			}

			if (result.IsSuccess && CompList.GetByID(m_sDefinitionTableLinkColl) == null)
			{
				IDefinitionTableLinkCollection tableLinks = (IDefinitionTableLinkCollection)NewComponent("Welririx.Core.Filter.DefinitionTableLinkCollection", CurrentUser);
				CompList.Add((IComponent)tableLinks, m_sDefinitionTableLinkColl);
			}

			return result;
		}

		/// <summary>
		/// Remove State Settings not in use after a save.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings ();

			ClearStateValue(m_sDefinitionTableLinkColl);
		}

		#region Events

		public Result OnAddFilterGroup()
		{
			Result result = Result.Success;
			// No arguments are passed. When the name window closes, the tree is rebuilt whatever
			// was entered.
			result = CallChildApplet(
			"Welririx.Core.Filter.FilterGroupNameApplet"
				, new Welririx.UI.Web.Events.EventDelegate(OnGroupNameClosed)
				, null
				);
			return result;
		}

		/// <summary>
		/// Group Name Closed Event Method
		/// </summary>
		/// <param name="val">Params containing data.</param>
		public Result OnGroupNameClosed(params Object[] val)
		{
			Result result = Result.Success;
			// The values passed back are ignored, and the tree is rebuilt from the stored groups.
			result = PopulateRootNode();
			return result;
		}

		/// <summary>
		/// Product Family Closed Event Method
		/// </summary>
		/// <param name="val">Params containing data.</param>
		public Result OnProductFamilyClosed(params Object[] val)
		{	
			// Does nothing and always reports success.
			Result result = Result.Success;
			return result;
		}

		/// <summary>
		/// Deletes the selected filter group with its filters and roles.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result OnDeleteGroup()
		{
			Result result = Result.Success;

			TreeSelectionState selection	= GetControlValue(strTreeID) as TreeSelectionState;
			string actionID					= selection.ActionNodeId;
			// "Group_12" gives "12", the group key.
			string nodeID					= actionID.Substring(actionID.IndexOf("_") + 1);

			IFilterGroup filterGroup = (IFilterGroup)NewComponent("Welririx.Core.Filter.FilterGroup", CurrentUser);
			if (filterGroup != null)
			{
				filterGroup.FilterGroupKey = Converter.CastToInt(nodeID);
				result = filterGroup.LoadByKey();

				if (result.IsSuccess)
				{					
					// The group's filters are deleted first, then its role links, then the group
					// itself, so no filter or role row is left linked to a removed group.
					foreach (IFilterDefinitionGroupLink link in filterGroup.FilterDefinitionGroupLinks)
					{
						IFilterDefinition filterDef = (IFilterDefinition)NewComponent("Welririx.Core.Filter.FilterDefinition", CurrentUser);
						if (filterDef != null)
						{
							// The link's DefinitionKey is a definition object, and its own
							// DefinitionKey is the integer key.
							filterDef.DefinitionKey    = link.DefinitionKey.DefinitionKey;
							result += filterDef.LoadByKey();
							if (result.IsSuccess)
							{
								result = filterDef.DeleteFilterDefinition();
							}
						}
					}

					foreach (IFilterGroupRole filterGroupRole in filterGroup.FilterGroupRoleLinks)
					{
						// After the first failure the remaining roles are skipped, and the group
						// is then not deleted.
						if (result.IsSuccess)
						{
							result = filterGroupRole.DeleteFilterGroupRole();
						}
					}

					if(result.IsSuccess)
					{
						result = filterGroup.DeleteFilterGroup();
					}

					// The tree is rebuilt even after a failed delete, so it shows what is left.
					result += PopulateRootNode();
				}
			}

			return result;
		}

		/// <summary>
		/// Deletes the selected filter.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result OnDeleteFilter()
		{
			Result result = Result.Success;
			TreeSelectionState selection	= GetControlValue(strTreeID) as TreeSelectionState;

			if (selection != null)
			{
				string actionID					= selection.ActionNodeId;
				// "Filter_7" gives "7", the filter key.
				string nodeID					= actionID.Substring(actionID.IndexOf("_") + 1);
			
				IFilterDefinition filterDef = (IFilterDefinition)NewComponent("Welririx.Core.Filter.FilterDefinition", CurrentUser);
				if (filterDef != null)
				{
					filterDef.DefinitionKey = Converter.CastToInt(nodeID);
					result = filterDef.LoadByKey();
					if (result.IsSuccess)
					{
						result = filterDef.DeleteFilterDefinition();
					}
		
					// The tree is rebuilt whether or not the delete succeeded.
					result += PopulateRootNode();
				}
			}

			return result;
		}

		/// <summary>
		/// Opens the filter editor for the selected filter.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result OnEditFilter()
		{
			Result result = Result.Success;
			
			TreeSelectionState selection = GetControlValue(strTreeID) as TreeSelectionState;
			
			string actionID  = selection.ActionNodeId;
			string nodeID	 = actionID.Substring(actionID.IndexOf("_") + 1);

			// The filter key is passed to the editor as text, not as an int. The tree is rebuilt
			// when the editor closes.
			result = CallChildApplet("Welririx.Core.Filter.FilterEditorApplet", new EventDelegate(OnFilterEditorClosed),nodeID);
		
			return result;
		}

		/// <summary>
		/// Opens the applet that adds a new filter to the selected group.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result OnAddNewFilter()
		{
			Result result = Result.Success;
			
			TreeSelectionState selection	= GetControlValue(strTreeID) as TreeSelectionState;
			
			string actionID = selection.ActionNodeId;
			string nodeID					= actionID.Substring(actionID.IndexOf("_") + 1);

			// The key here is the selected group's key, taken from a "Group_" node.
			result = CallChildApplet("Welririx.Core.Filter.FilterAddApplet", new EventDelegate(OnFilterEditorClosed),nodeID);
		
			return result;
		}

		/// <summary>
		/// Filter Editor Closed Event Method
		/// </summary>
		/// <param name="val">Params containing data.</param>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result OnFilterEditorClosed(params Object[] val)
		{
			Result result = Result.Success;
			
			result = PopulateRootNode();

			return result;
		}

		/// <summary>
		/// On tree node selected
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		public Result OnNodeSelected()
		{	
			Result result = Result.Success;

			TreeSelectionState selection					= GetControlValue(strTreeID) as TreeSelectionState;
			string             actionID						= selection.ActionNodeId;
			string             nodeID						= actionID.Substring(actionID.IndexOf("_") + 1);

			// The prefix decides which child grid is shown. The same digits mean a group key in
			// one case and a filter key in the other.
			if (actionID.StartsWith(strGroupPrefix))
			{
				result = ShowFilterGroupRoleGrid(Converter.CastToInt(nodeID));
			}
			else if (actionID.StartsWith(strFilterPrefix))
			{
				result = ShowBusinessObjectGrid(Converter.CastToInt(nodeID));
			}
			else 
			{
				// Any other node, such as the root, empties the uccView area.
				result = Page.AddCommand(new Welririx.UI.Web.Controls.CmdSwapControlContent("uccView", String.Empty));
			}
			return result;
		}

		public Result OnDeactivate()
		{
			Result result = Result.Success;

			TreeSelectionState selection					= GetControlValue(strTreeID) as TreeSelectionState;
			string             actionID						= selection.ActionNodeId;
			string             nodeID						= actionID.Substring(actionID.IndexOf("_") + 1);

			IFilterDefinition filterDef = (IFilterDefinition)NewComponent("Welririx.Core.Filter.FilterDefinition", CurrentUser);

			if (filterDef != null)
			{
				filterDef.DefinitionKey = Converter.CastToInt(nodeID);
				result = filterDef.LoadByKey();
				if (result.IsSuccess)
				{
					// The tree is rebuilt only if the update succeeded. The filter's menu then
					// offers Activate, since ConstructFilterNodes chooses by IsActive.
					filterDef.IsActive = false;
					result = filterDef.UpdateFilterDefinition();
				}
			}

			if (result.IsSuccess)
			{
				result = PopulateRootNode();
			}

			return result;
		}

		public Result OnActivate()
		{
			Result result = Result.Success;

			TreeSelectionState selection	= GetControlValue(strTreeID) as TreeSelectionState;
			string             actionID		= selection.ActionNodeId;
			string             nodeID		= actionID.Substring(actionID.IndexOf("_") + 1);

			IFilterDefinition filterDef = (IFilterDefinition)NewComponent("Welririx.Core.Filter.FilterDefinition", CurrentUser);

			if (filterDef != null)
			{
				filterDef.DefinitionKey = Converter.CastToInt(nodeID);
				result = filterDef.LoadByKey();
				if (result.IsSuccess)
				{
					// Reverse of OnDeactivate. After a successful update the menu offers
					// Deactivate.
					filterDef.IsActive = true;
					result = filterDef.UpdateFilterDefinition();
				}
			}

			if (result.IsSuccess)
			{
				result = PopulateRootNode();
			}
			return result;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Adds all children Applets.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		private Result AddAllChildApplets()
		{
			Result result = Result.Success;

			// Both children are registered with no arguments. The grids are filled later through
			// ShowAppletView.
			result = base.AddChildApplet(m_sBusinessObjectMoniker, null, null, null);
			result += base.AddChildApplet(m_sRoleIDMoniker, null, null, null);

			return result;
		}

		/// <summary>
		/// Shows the business object grid for a filter.
		/// </summary>
		/// <param name="filterKey">Key of the filter.</param>
		/// <returns>Result instance indicating result of operation.</returns>
		private Result ShowBusinessObjectGrid(int filterKey)
		{
			Result result = Result.Success;
			VisualDelegate vdFilterGroupBusinessObjApplet = FindChild(m_sBusinessObjectMoniker);
			// The child method is called by name, so "ShowAppletView" must match the public method
			// of FilterGroupBusinessObjApplet.
			result = CallChildApplet(vdFilterGroupBusinessObjApplet, "ShowAppletView" , filterKey);

			return result;
		}

		/// <summary>
		/// Shows the role grid for a filter group.
		/// </summary>
		/// <param name="groupKey">Key of the filter group.</param>
		/// <returns>Result instance indicating result of operation.</returns>
		private Result ShowFilterGroupRoleGrid(int groupKey)
		{
			Result result = Result.Success;
			VisualDelegate vdFilterGroupRole = FindChild(m_sRoleIDMoniker);
			// Called by name as well, and must match FilterGroupRoleIDApplet.ShowAppletView.
			result = CallChildApplet(vdFilterGroupRole, "ShowAppletView" , groupKey);

			return result;
		}

		/// <summary>
		/// Populates the tree with grid records.
		/// </summary>
		/// <returns>Result instance indicating result of operation.</returns>
		protected Result PopulateRootNode()
		{
			Result result = Result.Success;
			TreeNodeWeb rootNode = null;
			IFilterGroupCollection filterGroupColl = (IFilterGroupCollection)ServerApplication.NewComponent("Welririx.Core.Filter.FilterGroupCollection", null, CurrentUser);
			// The order is set before Load, and groups are visited in ascending name order.
			result += filterGroupColl.SetOrderBy("FilterGroupName", OrderByDirection.Ascending);
			result += filterGroupColl.Load();
			// The reset is queued first. The rebuilt root replaces the node at the end only if
			// every step succeeded.
			result += Page.AddCommand(new Welririx.UI.Web.Controls.CmdResetNode(strTreeID, strRootNodeID));
			
			if (result.IsSuccess)
			{
				rootNode = ConstructFilterGroupRootNode(strRootNodeID, strRootNodeTitle);
			}

			if (result.IsSuccess)
			{
				foreach(IFilterGroup filterGroup in filterGroupColl)
				{
					bool bExists = false;
					string filterGroupName = filterGroup.FilterGroupName;
					// A group whose name equals a group already added is skipped, so groups with
					// the same name show once, under the first key met.
					for (int i = 0; i != rootNode.Children.Count && !bExists; i++)
					{
						if (filterGroupName == rootNode.Children[i].DisplayText)
						{
							bExists = true;
						}
					}
					if (!bExists)
					{
						// E.g. key 12 gives node ID "Group_12".
						string filterGroupID = strGroupPrefix + filterGroup.FilterGroupKey;
						TreeNodeWeb groupNode = ConstructFilterGroupNode(filterGroupID, filterGroupName);
						result = ConstructFilterNodes(groupNode);

						rootNode.Children.Add(groupNode);
					}
				}
			}

			if (result.IsSuccess)
			{
				result += Page.AddCommand(new Welririx.UI.Web.Controls.CmdTreeReplaceNode(strTreeID, strRootNodeID, rootNode));
			}
			return result;
		}


		/// <summary>
		/// Construct the root node.
		/// </summary>
		/// <param name="sRootNodeID">Root node id.</param>
		/// <param name="sRootNodeText">Root node text.</param>
		/// <returns>TreeNodeWeb instance representing the root node.</returns>
		protected TreeNodeWeb ConstructFilterGroupRootNode(string sRootNodeID, string sRootNodeText)
		{
			TreeNodeWeb rootNode     = new TreeNodeWeb(sRootNodeID, sRootNodeText);
			rootNode.IconUrl		 = Page.ImagePath + "Metadata/20x20_FilterGroup.gif";
			MenuCommand mcAdd		 = new MenuCommand("Create a Filter Group", "OnAddFilterGroup");
			rootNode.ContextMenu.Add(mcAdd);
			// Child nodes are kept in display text order.
			rootNode.IsSortedByText	 = true;
			return rootNode;
		}

		/// <summary>
		/// Construct a filter group node.
		/// </summary>
		/// <param name="filterGroupID">Node id of the filter group.</param>
		/// <param name="filterGroupName">Name of the filter group.</param>
		/// <returns>TreeNodeWeb instance representing the filter group.</returns>
		protected TreeNodeWeb ConstructFilterGroupNode(string filterGroupID, string filterGroupName)
		{
			TreeNodeWeb groupNode = new TreeNodeWeb(filterGroupID, filterGroupName);
			groupNode.IconUrl  = Page.ImagePath + "MetaData/20x20_FilterGroup.gif";

			MenuCommand mcAdd = null;

			mcAdd     = new MenuCommand("Add New Filter", "OnAddNewFilter");
			groupNode.ContextMenu.Add(mcAdd);
		
			mcAdd     = new MenuCommand("Delete Group", "OnDeleteGroup");
			// The name is escaped because it sits inside a single-quoted script string.
			mcAdd.ClientRule = "confirm('Are you sure that you want to delete \"" + EscapeScriptText(filterGroupName) + "\"?')";
			groupNode.ContextMenu.Add(mcAdd);

			// Groups open expanded so their filters show without a click.
			groupNode.IsInitiallyExpanded = true;

			return groupNode;
		}

		/// <summary>
		/// Construct the filter nodes of a filter group.
		/// </summary>
		/// <param name="filterGroup">Filter group node to add the filter nodes to.</param>
		/// <returns>Result instance indicating result of operation.</returns>
		private Result ConstructFilterNodes(TreeNodeWeb filterGroup)
		{
			Result result = Result.Success;
			TreeNodeWeb node = null;
			// The key is read back from the node ID, e.g. "Group_12" gives 12. The group is then
			// loaded again by that key.
			int nodeValue = Converter.CastToInt(filterGroup.NodeId.Substring(filterGroup.NodeId.IndexOf("_") + 1));
			IFilterGroup group = (IFilterGroup)NewComponent("Welririx.Core.Filter.FilterGroup", CurrentUser);
			
			if (group != null)
			{
				group.FilterGroupKey = nodeValue;
				result = group.LoadByKey();

				if (result.IsSuccess)
				{
					foreach (IFilterDefinitionGroupLink link in group.FilterDefinitionGroupLinks)
					{
						// E.g. definition key 7 gives node ID "Filter_7". OnNodeSelected and the
						// filter handlers read this form.
						node = new TreeNodeWeb(strFilterPrefix + link.DefinitionKey.DefinitionKey, link.DefinitionKey.Name);
						node.IconUrl = Page.ImagePath + "MetaData/20x20_Filter.gif";

						MenuCommand mcEdit = null;

						mcEdit = new MenuCommand("Edit Filter", "OnEditFilter");
						node.ContextMenu.Add(mcEdit);
					
						mcEdit = new MenuCommand("Delete Filter", "OnDeleteFilter");
						mcEdit.ClientRule = "confirm('Are you sure that you want to delete \"" + EscapeScriptText(link.DefinitionKey.Name) + "\"?')";
						node.ContextMenu.Add(mcEdit);

						// Only the action that changes the current state is offered.
						if (link.DefinitionKey.IsActive)
						{
							mcEdit		  = new MenuCommand("Deactivate", "OnDeactivate");
							node.ContextMenu.Add(mcEdit);
						}
						else
						{
							mcEdit		  = new MenuCommand("Activate", "OnActivate");
							node.ContextMenu.Add(mcEdit);
						}

						// Filters are leaves, so no expand control is shown.
						node.MightHaveChildren = false;

						filterGroup.Children.Add(node);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Escapes text placed inside a single-quoted script string.
		/// </summary>
		/// <param name="text">Text to escape.</param>
		/// <returns>The escaped text.</returns>
		private static string EscapeScriptText(string text)
		{
			// Null is returned unchanged.
			if (text == null)
			{
				return text;
			}

			// Backslashes are doubled before quotes are escaped. Otherwise the backslash added
			// before a quote would be doubled too. E.g. it's becomes it\'s, and a\b becomes a\\b.
			return text.Replace("\\", "\\\\").Replace("'", "\\'");
		}
		#endregion
	}
}
