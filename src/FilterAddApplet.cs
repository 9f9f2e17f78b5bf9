/*
 * Runs a web applet window for building a filter as a tree of conditions, and saves it as a filter
 * definition linked to a chosen table. The user names the filter and picks a business object. A
 * child picker returns the table key, and that creates the tree's root node. Condition-editor
 * child applets then return `Nodes` objects, which are stored in `m_Conditions`. Where, And and Or
 * nodes sit at the top level, and nested nodes go into their parent's `Children`. This table
 * survives between requests through the state settings overrides. On save, the stored conditions
 * are turned into operatives, serialized, and written through a filter definition and a definition
 * table link.
 */
using System;
using System.Collections;


using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Filter;


using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;



using Welririx.MetaData;





namespace Welririx.Core.Filter  
{


	/// <summary>
	/// Every `On...` handler returns a `Result` and queues client-side tree changes through
	/// `Page.AddCommand`. The string passed to each `MenuCommand` is the name of the handler in
	/// this class that runs when that menu item is picked.
	/// </summary>
	public class FilterAddApplet: Welririx.UI.Web.InfoViewerApplet
	{

		#region constants and private variables

		/// <summary>
		/// Used only as the state key for the current root node title. Whether a value is stored
		/// under this key decides whether `OnFilterNameEntered` adds a new root node or replaces
		/// the existing one.
		/// </summary>
		private string m_sRootNodeTitle = "";

		/// <summary>
		/// Client IDs of the tree control and its single root node. Every tree command here targets
		/// these.
		/// </summary>
		private const string strTreeID				= "FilterTree";
		private const string strRootNodeID			= "rnFilter";

		/// <summary>
		/// State keys. The first two are also the IDs under which `SetDefaultValues` registers the
		/// sub-components in `CompList`.
		/// </summary>
		private const string m_sDefinitionTableLink	= "DefinitionTableLink";
		private const string m_sFilterDefinition	= "FilterDefinition";
		private const string m_sCompMoniker			= "ComponentMoniker";
		private const string m_sConditions_List		= "ConditionsHashTable";
		private const string m_sGroupKey			= "GroupKey";
		private const string m_sTableKey			= "TableKey";
		private const string m_sParentNodeId		= "ParentNodeId";

		/// <summary>
		/// Prefixes that begin every condition node ID. `OnSaveClicked` classifies a node by
		/// checking that its ID starts with one of these. For nested IDs, the text between the
		/// first and second underscore ("And" or "Or") is read back to pick a concatenator.
		/// </summary>
		private const string m_sWhereID				= "Where_";
		private const string m_sAndID				= "And_";
		private const string m_sOrID				= "Or_";
		private const string m_sNestedAndID			= "Nested_And_";
		private const string m_sNestedOrID			= "Nested_Or_";

		/// <summary>
		/// Top-level condition nodes, keyed by tree node ID. Nested conditions are not stored here
		/// but in their parent's `Children`.
		/// </summary>
		private Hashtable m_Conditions = new Hashtable();
		
		#endregion


		public FilterAddApplet()
		{
		}

		#region Base member overrides


		protected override string PageUrl 
		{
			get { return PagePath + "/FilterAdd.aspx"	; }
		}


		/// <summary>
		/// Opens the applet page in a 600 by 386 window.
		/// </summary>
		public override Result InitView()
		{
			Result rslt																= Result.Success;

			if (rslt.IsSuccess)
			{	
				rslt																= this.OpenWindow(PageUrl, 600, 386);
			}
			return rslt;
		}


		/// <summary>
		/// Stores the caller's key as the group key, which `OnSaveClicked` later passes to
		/// `AddFilterDefinition`, then opens the window.
		/// </summary>
		public override Result InitView(object key)
		{			
			Result rslt																= Result.Success;

			SaveStateValue(m_sGroupKey, key);
			
			rslt																	= this.InitView();
			
			return rslt;
		}


		protected override Result InitialLoad()
		{
			Result rslt																= Result.Success;			

			return rslt;
		}


		/// <summary>
		/// The sub-components are added to `CompList` even when the base call fails. Only the
		/// clearing step depends on its success.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result rslt																= Result.Success;			

			rslt																	= base.SetDefaultValues();

			if (rslt.IsSuccess)
			{
				CompList.Clear();

			}
			
			//
			// build our list of sub-components
			//
			CompList.Add("Welririx.Core.Filter.DefinitionTableLink", m_sDefinitionTableLink);
			CompList.Add("Welririx.Core.Filter.FilterDefinition", m_sFilterDefinition);

			SaveStateValue(m_sGroupKey, null);

			return rslt;
		}

		
		/// <summary>
		/// Removes every state value this applet writes, so a later use of the applet starts
		/// without leftover conditions, keys or root title.
		/// </summary>
		protected override void CleanUpStateSettings()
		{			
			base.CleanUpStateSettings();

			ClearStateValue(m_sDefinitionTableLink);
			ClearStateValue(m_sFilterDefinition);			
			ClearStateValue(m_sParentNodeId);
			ClearStateValue(m_sCompMoniker);
			ClearStateValue(m_sConditions_List);
			ClearStateValue(m_sRootNodeTitle);
			ClearStateValue(m_sGroupKey);
			ClearStateValue(m_sTableKey);
			
		}


		/// <summary>
		/// Replaces `m_Conditions` with the table saved by `SaveStateSettings`, so conditions added
		/// in earlier requests are kept. It is paired with `SaveStateSettings`, which writes the
		/// same key.
		/// </summary>
		protected override Result RetrieveStateSettings()
		{
			Result rslt																= base.RetrieveStateSettings();

			m_Conditions															= (Hashtable)(GetStateValue(m_sConditions_List));

			return rslt;
		}


		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);

			SaveStateValue(m_sConditions_List,										m_Conditions);			
		}

		#endregion

		/// <summary>
		/// Copies a non-blank filter name onto the registered definition component. Once both the
		/// name and the business object are filled in, it shows the root node. On the first time it
		/// adds the root with the "Add a new where condition" menu. After that it rebuilds the
		/// whole tree from `m_Conditions` under a root built without a menu, because `RebuildTree`
		/// adds the fitting root menu, and then swaps it in for the old root.
		/// </summary>
		public Result OnFilterNameEntered()
		{
			Result rslt																= Result.Success;

			IFilterDefinition oFilterDefn = (IFilterDefinition)
				CompList.GetByID(m_sFilterDefinition);
			if (oFilterDefn != null && 
				GetControlValue("ebFilterName").ToString().Trim() != "")
			{
				oFilterDefn.Name = GetControlValue("ebFilterName").ToString().Trim();
			}

			if (GetControlValue("ebFilterName").ToString().Trim() != "" && 
				GetControlValue("ebBusinessObject").ToString().Trim() != "")
			{
				object oRootNodeTitle										= GetStateValue(m_sRootNodeTitle);
				if (oRootNodeTitle == null)
				{
					SaveStateValue(m_sRootNodeTitle,						GetControlValue("ebFilterName"));

					TreeNodeWeb oRootNode									= ConstructFilterRootNode(strRootNodeID, GetControlValue("ebFilterName").ToString(), true);
					rslt													= Page.AddCommand(new CmdAddRootTreeNode(strTreeID, oRootNode));
				}
				else
				{
					TreeNodeWeb oRootNode										= ConstructFilterRootNode(strRootNodeID, GetControlValue("ebFilterName").ToString(), false);	
					
					//
					// We need to add all the context menus here.
					// 
					rslt													= RebuildTree(oRootNode);
					rslt													= Page.AddCommand(new CmdTreeReplaceNode(strTreeID, strRootNodeID, oRootNode));

					SaveStateValue(m_sRootNodeTitle,						GetControlValue("ebFilterName"));
				}
			}

			return rslt;
		}


		/// <summary>
		/// Builds the operative list from `m_Conditions` and serializes it. It then adds a new
		/// filter definition and a new definition table link, and closes the view, passing back the
		/// new definition key. If there are no operatives, nothing is saved and the view stays
		/// open.
		/// </summary>
		public Result OnSaveClicked()
		{
			Result rslt																= Result.Success;

			bool bProcessedFirstConditionOp								= false;
			string strSerializedOperatives								= null;
			string strProdFamily										= null;
			string strColumnPath										= null;
			DBOperativeCollection oOperatives							= new DBOperativeCollection();
			DBOperativeCollection oOperativesForSerializing				= null;

			// Fresh components are created here rather than taking those registered in `CompList`,
			// so the name is copied from the control again before saving.
			IFilterDefinition oFilterDefn								= (IFilterDefinition)NewComponent("Welririx.Core.Filter.FilterDefinition", CurrentUser);
			IDefinitionTableLink oDefTableLink							= (IDefinitionTableLink)NewComponent("Welririx.Core.Filter.DefinitionTableLink", CurrentUser);

			if (oFilterDefn != null && oDefTableLink != null)
			{
				//
				// here we have to construct the operatives based on what
				// Main and and or nodes we have
				//
				IDictionaryEnumerator iter										= m_Conditions.GetEnumerator();
				while (iter.MoveNext())
				{
					Nodes oNode												= (Nodes)(iter.Value);

					string strID											= oNode.ID;
					string strProductFamily									= GetProductFamily();
					string strCompareValue									= oNode.CompareValue;
					string strCompareOperator								= oNode.Operator;
					string strNodeColumnPath								= oNode.ColumnPath;
					if (strID.IndexOf(m_sWhereID) == 0 && bProcessedFirstConditionOp == false)
					{
						// The product family comes from the business object text, not from the
						// node, so every operative uses the same family.
						oOperatives.Add(new IDOperativeByCommonID(strProductFamily, 
							strNodeColumnPath, 
							ConvertComparisonOperator(strCompareOperator), strCompareValue));
						bProcessedFirstConditionOp							= true;
						iter.Reset();
					}
					else if (strID.IndexOf(m_sAndID) == 0 && bProcessedFirstConditionOp != false)
					{
						// An And node with no nested children becomes a plain operative. With
						// children, it becomes a nested collection holding itself followed by all
						// its descendants.
						if(oNode.Children.Count == 0)
						{
							oOperatives.Add(new IDOperativeByCommonID(strProductFamily, strNodeColumnPath, ConvertComparisonOperator(strCompareOperator), strCompareValue));
						}

						else
						{
							DBOperativeCollection oNested					= new DBOperativeCollection();
							// Reads the kind of the first child from its ID. For example,
							// "Nested_Or_Order_Total" becomes "Or_Order_Total" after the first
							// underscore, and then "Or" before the next one.
							string sAndOr									= oNode.Children[0].ID;
							sAndOr											= sAndOr.Substring(sAndOr.IndexOf("_") + 1);
							sAndOr											= sAndOr.Substring(0, sAndOr.IndexOf("_"));

							BuildNestedOperative(oNode, strProductFamily, strNodeColumnPath, 
								strCompareOperator, strCompareValue, oNested);
							if (oNested.Count > 0)
							{
								IDOpNestCollection oIDOpNestedCollection	= null;
								// The first concatenator follows the first child's kind: AND for
								// "And", otherwise OR. The second is always AND for an And node.
								if (sAndOr == "And")
								{
									oIDOpNestedCollection					= new IDOpNestCollection(oNested, 
										Concatinator.AND, 
										Concatinator.AND);
								}

								else
								{
									oIDOpNestedCollection					= new IDOpNestCollection(oNested, 
										Concatinator.OR, 
										Concatinator.AND);
								}
								oOperatives.Add(oIDOpNestedCollection);
							}
							
						}
						
					}
					else if (strID.IndexOf(m_sOrID) == 0)
					{
						// An Or node is always wrapped as a nested collection, even with no
						// children, so that it is joined with OR. Before the first Where node is
						// taken it is skipped, and it is seen again after the reset.
						if (bProcessedFirstConditionOp)
						{
							DBOperativeCollection oNested					= new DBOperativeCollection();

							BuildNestedOperative(oNode, strProductFamily, strNodeColumnPath, 
								strCompareOperator, strCompareValue, oNested);

							if (oNested.Count > 0)
							{
								IDOpNestCollection oIDOpNestedCollection	= null;
								// Without children both concatenators are OR. With children, the
								// first follows the first child's kind (OR for "Or", otherwise
								// AND) and the second is always OR.
								if (oNode.Children.Count == 0)
								{
									oIDOpNestedCollection					= new IDOpNestCollection(oNested, Concatinator.OR, Concatinator.OR);
								}
								else
								{
									string sAndOr							= oNode.Children[0].ID;
									sAndOr									= sAndOr.Substring(sAndOr.IndexOf("_") + 1);
									sAndOr									= sAndOr.Substring(0, sAndOr.IndexOf("_"));

									if (sAndOr == "Or")
									{
										oIDOpNestedCollection				= new IDOpNestCollection(oNested, Concatinator.OR, Concatinator.OR);
									}

									else
									{
										oIDOpNestedCollection				= new IDOpNestCollection(oNested, Concatinator.AND, Concatinator.OR);
									}
								}
								
								oOperatives.Add(oIDOpNestedCollection);
							}
							
						}						
					}
				}

				//
				// serialize operatives
				//
				if (oOperatives.Count > 0)
				{					
					// `Deconstruct` fills in the product family, the column path and the operative
					// collection to serialize. These are passed by reference and used below for
					// the definition and the link. Serializing runs only if deconstructing
					// succeeded.
					rslt														= OperativeSerializer.Deconstruct(CurrentUser.GetProvider(), 
						oOperatives, ref strProdFamily, ref strColumnPath, ref oOperativesForSerializing);
					if (rslt.IsSuccess)
					{
						rslt												= OperativeSerializer.Serialize(oOperativesForSerializing, ref strSerializedOperatives);
					}


					//
					// here we save the operatives.
					//
					//
					if (rslt.IsSuccess)
					{
						// The table key was stored by `OnProductFamilyClosed`, and the group key
						// by `InitView(key)` or `SetDefaultValues`.
						int iTableKey										= Converter.CastToInt(GetStateValue(m_sTableKey));
						int iGroupKey										= Converter.CastToInt(GetStateValue(m_sGroupKey));
						
						oFilterDefn.Name									= GetControlValue("ebFilterName").ToString();
						oFilterDefn.IsActive								= true;
						oFilterDefn.SerializedOperatives					= strSerializedOperatives;											
						
						rslt												= oFilterDefn.AddFilterDefinition(iGroupKey);
						if (rslt.IsSuccess)
						{
							string sParentProdFamilyOwner					= null;
							// When an owner is found, the link's parent name becomes
							// "owner.family". Otherwise that property is left as the new component
							// has it.
							SchemaLoader loader								= new SchemaLoader(CurrentUser.GetProvider());
							
							loader.GetProductFamilyOwner(strProdFamily, ref sParentProdFamilyOwner);
							if (sParentProdFamilyOwner != null)
							{
								oDefTableLink.ParentProductFamilyName		= sParentProdFamilyOwner + "." + strProdFamily;
							}
							oDefTableLink.ColumnPathHeader					= strColumnPath;
							// The link needs the key that `AddFilterDefinition` just produced, so
							// it must be added after the definition.
							oDefTableLink.DefinitionKey						= oFilterDefn.DefinitionKey;
							oDefTableLink.TableKey							= iTableKey;

							rslt											= oDefTableLink.AddDefinitionTableLink();
						}
					}

					if (rslt.IsSuccess)
					{
						// The new definition key is handed back to whoever opened this applet.
						rslt												= CloseView(new object[] {oFilterDefn.DefinitionKey});
					}
				}
			}

			return rslt;
		}

		
		public Result OnSelectBusinessObjClicked()
		{
			Result rslt																= Result.Success;			

			// Opens the product family picker. Its result comes back in `OnProductFamilyClosed`.
			rslt																	= CallChildApplet("Welririx.Core.Filter.ProductFamilyTreeApplet", new EventDelegate(OnProductFamilyClosed), null);

			return rslt;
		}
		

		/// <summary>
		/// Receives the picked table key in `val[0]`. It loads the table, then fills the link
		/// component and the component moniker used by the condition editors. It also shows
		/// "Owner.Family.CommonID" in the business object box, which `GetProductFamily` later
		/// parses. If a filter name is already present, it adds the root node. Nothing beyond
		/// storing the key happens for an empty result or a key of 1 or less.
		/// </summary>
		public Result OnProductFamilyClosed(params object[] val)
		{
			Result rslt																= Result.Success;

			if (val.Length > 0)
			{
				SaveStateValue(m_sTableKey, val[0]);

				int													iTableKey;
				ITable												oTable			= (ITable)NewComponent("Welririx.MetaData.Table", CurrentUser);
				IDefinitionTableLink								oDefTableLink		= (IDefinitionTableLink)(CompList.GetByID(m_sDefinitionTableLink));
				IFilterDefinition									oFilterDefn		= (IFilterDefinition)(CompList.GetByID(m_sFilterDefinition));

				if (oDefTableLink != null && oTable != null && oFilterDefn != null)
				{
					iTableKey													= Converter.CastToInt(val[0]);
					if (iTableKey > 1)
					{
						oTable.PrimaryKey												= iTableKey;
						rslt													= oTable.LoadByKey();
						if (rslt.IsSuccess)
						{
							oDefTableLink.ParentProductFamilyName				= oTable.ProductFamily.Name;
							oDefTableLink.TableKey								= iTableKey;
							SaveStateValue(m_sCompMoniker, 
								oTable.ProductFamily.Owner + "." + 
								oDefTableLink.ParentProductFamilyName  + "." + 
								oDefTableLink.TableKey_Reference.CommonID);

							rslt												= SetControlValue("ebBusinessObject", 
								oTable.ProductFamily.Owner + "." + 
								oTable.ProductFamily.Name + "." + 
								oTable.CommonID);

							if (GetControlValue("ebBusinessObject").ToString().Trim() != "" && 
								GetControlValue("ebFilterName").ToString().Trim() != "")
							{
								SaveStateValue(m_sRootNodeTitle,				GetControlValue("ebFilterName"));

								TreeNodeWeb oRootNode							= ConstructFilterRootNode(strRootNodeID, GetControlValue("ebFilterName").ToString(), true);
								rslt											= Page.AddCommand(new CmdAddRootTreeNode(strTreeID, oRootNode));								
							}
						}
					}
				}
			}

			return rslt;
		}
		

		public Result OnAddNewWhereCondition()
		{
			Result rslt																= Result.Success;
			
			// Passes the stored moniker, which is set once a table has been picked, to the
			// condition editor.
			object oCompMoniker														= GetStateValue(m_sCompMoniker);
			rslt																	= CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", 
				new EventDelegate(OnAddNewWhereClosed), oCompMoniker);

			return rslt;
		}
		
		
		/// <summary>
		/// Adds a Where leaf under the root for the `Nodes` object the editor returned, and records
		/// it in `m_Conditions`.
		/// </summary>
		public Result OnAddNewWhereClosed(params object[] val)
		{
			Result rslt																= Result.Success;			

			if (val.Length > 0)
			{
				Nodes oNode															= (Nodes) val[0];
				// Builds the ID from the column path. For example, "Order.Total" becomes
				// "Where_Order_Total". If that ID is taken, a suffix is added, starting at the
				// current condition count and counting up until unused. With 3 conditions, that
				// gives "Where_Order_Total_3", or "_4" if "_3" exists too.
				string strNodeID													= oNode.ColumnPath.Replace(".", "_");
				TreeNodeWeb oLeafNode												= null;

				strNodeID															= m_sWhereID + strNodeID;
				if (m_Conditions.Contains(strNodeID))
				{
					int i															= m_Conditions.Count;
					while (m_Conditions.Contains(strNodeID + "_" + i))
					{
						i++;
					}
					strNodeID														= strNodeID + "_" + i;
				}

				// The display text is "BusinessObject.ColumnPath operator value". `RebuildTree`
				// later splits this stored text at its first and last spaces.
				oLeafNode															= ConstructLeafNode(strNodeID, 
					oNode.BusinessObject + "." + oNode.ColumnPath + " " +
					oNode.Operator + " " + oNode.CompareValue, false);
				oLeafNode.IconUrl = Page.ImagePath + "Metadata/20x20_Where.gif";

				rslt																= Page.AddCommand(new CmdAddTreeNode(strTreeID, strRootNodeID, oLeafNode, true));

				// After a Where condition exists, the root offers And and Or conditions.
				MenuCommandCollection oContextMenuActions							= new MenuCommandCollection();
				MenuCommand oAddAnd													= new MenuCommand("Add new And condition", "OnAddNewAndCondition");
				oContextMenuActions.Add(oAddAnd);

				MenuCommand oAddOr													= new MenuCommand("Add new Or condition", "OnAddNewOrCondition");
				oContextMenuActions.Add(oAddOr);

				rslt																= Page.AddCommand(new CmdAddTreeContextMenuCommands(
					strTreeID, strRootNodeID, true, oContextMenuActions));

				// The node takes the tree ID as its own, so the hashtable key, the tree node ID
				// and `Nodes.ID` all match, which later parent lookups and prefix checks rely on.
				oNode.ID															= oLeafNode.NodeId;
				oNode.Condition														= oLeafNode.DisplayText;
				oNode.Type															= NodeType.Where;

				m_Conditions.Add(oLeafNode.NodeId, oNode);
			}

			return rslt;
		}

		
		public Result OnAddNewAndCondition()
		{
			Result rslt																= Result.Success;
			
			// Calls `ToString` on the moniker, so this handler expects a table to have been picked
			// already.
			string strCompMoniker													= GetStateValue(m_sCompMoniker).ToString();
			
			rslt																	= CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", 
				new EventDelegate(OnAddNewAndClosed), strCompMoniker);

			return rslt;
		}
		
		
		/// <summary>
		/// Same flow as the Where handler, with the "And_" prefix. The leaf gets the nested And and
		/// Or menu items, and the root menu is left unchanged.
		/// </summary>
		public Result OnAddNewAndClosed(params object[] val)
		{
			Result rslt																= Result.Success;

			if (val.Length > 0)
			{
				Nodes oNode															= (Nodes) val[0];
				string strNodeID													= oNode.ColumnPath.Replace(".", "_");

				TreeNodeWeb oLeafNode												= null;

				strNodeID															= m_sAndID + strNodeID;
				if (m_Conditions.Contains(strNodeID))
				{
					int i															= m_Conditions.Count;
					while (m_Conditions.Contains(strNodeID + "_" + i))
					{
						i++;
					}
					strNodeID														= strNodeID + "_" + i;
				}

				oLeafNode															= ConstructLeafNode(strNodeID, 
					oNode.BusinessObject + "." + oNode.ColumnPath + " " + 
					oNode.Operator + " " + oNode.CompareValue, true);
				oLeafNode.IconUrl = Page.ImagePath + "Metadata/20x20_And.gif";
				
				rslt																= Page.AddCommand(new CmdAddTreeNode(strTreeID, strRootNodeID, oLeafNode, true));

				oNode.ID															= oLeafNode.NodeId;
				oNode.Condition														= oLeafNode.DisplayText;
				oNode.Type															= NodeType.And;

				m_Conditions.Add(oLeafNode.NodeId, oNode);
			}

			return rslt;
		}


		public Result OnAddNewOrCondition()
		{
			Result rslt																= Result.Success;
			
			string strCompMoniker													= GetStateValue(m_sCompMoniker).ToString();
			
			rslt																	= CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", 
				new EventDelegate(OnAddNewOrClosed), strCompMoniker);

			return rslt;
		}


		/// <summary>
		/// Same flow as the And handler, with the "Or_" prefix and the Or icon.
		/// </summary>
		public Result OnAddNewOrClosed(params object[] val)
		{
			Result rslt																= Result.Success;

			if (val.Length > 0)
			{
				Nodes oNode															= (Nodes) val[0];
				string strNodeID													= oNode.ColumnPath.Replace(".", "_");
				TreeNodeWeb oLeafNode												= null;

				strNodeID															= m_sOrID + strNodeID;
				if (m_Conditions.Contains(strNodeID))
				{
					int i															= m_Conditions.Count;
					while (m_Conditions.Contains(strNodeID + "_" + i))
					{
						i++;
					}
					strNodeID														= strNodeID + "_" + i;
				}

				oLeafNode															= ConstructLeafNode(strNodeID, 
					oNode.BusinessObject + "." + oNode.ColumnPath + " " + 
					oNode.Operator + " " + oNode.CompareValue, true);
				oLeafNode.IconUrl = Page.ImagePath + "Metadata/20x20_Or.gif";

				rslt																= Page.AddCommand(new CmdAddTreeNode(strTreeID, strRootNodeID, oLeafNode, true));

				oNode.ID															= oLeafNode.NodeId;
				oNode.Condition														= oLeafNode.DisplayText;
				oNode.Type															= NodeType.Or;

				m_Conditions.Add(oLeafNode.NodeId, oNode);
			}

			return rslt;
		}		


		/// <summary>
		/// Saves the ID of the tree node whose menu was used as the parent for the nested
		/// condition, because the editor's result arrives in a later call.
		/// </summary>
		public Result OnAddNewNestedAndCondition()
		{
			Result rslt																= Result.Success;

			TreeSelectionState oSelctionState										= (TreeSelectionState) GetControlValue(strTreeID);
			SaveStateValue(m_sParentNodeId, oSelctionState.ActionNodeId);

			string strCompMoniker													= GetStateValue(m_sCompMoniker).ToString();

			rslt																	= CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", 
				new EventDelegate(OnAddNewNestedAndClosed), strCompMoniker);

			return rslt;
		}


		/// <summary>
		/// Adds a nested And leaf under the saved parent node and appends the returned node to that
		/// parent's `Children`, not to `m_Conditions`. It then gives the parent a context menu with
		/// only the nested And item.
		/// </summary>
		public Result OnAddNewNestedAndClosed(params object[] val)
		{
			Result rslt																= Result.Success;

			if (val.Length > 0)
			{
				Nodes oNode															= (Nodes) val[0];
				string strNodeID													= oNode.ColumnPath.Replace(".", "_");

				string strParentNodeId												= GetStateValue(m_sParentNodeId).ToString();
				TreeNodeWeb oLeafNode												= null;
				Nodes oParent														= null;

				IDictionaryEnumerator iter											= m_Conditions.GetEnumerator();

				strNodeID															= m_sNestedAndID + strNodeID;
				// Uniqueness is checked through `Nodes.ContainsID` over the stored nodes, since
				// nested IDs are not hashtable keys. The suffix starts at the count of top-level
				// conditions.
				if (Nodes.ContainsID(m_Conditions.Values, strNodeID))
				{
					int i															= m_Conditions.Count;
					while (Nodes.ContainsID(m_Conditions.Values, strNodeID + "_" + i))
					{
						i++;
					}
					strNodeID														= strNodeID + "_" + i;
				}

				// Finds the parent by comparing each hashtable key with the saved ID. Only
				// top-level conditions can be found this way.
				while (iter.MoveNext())
				{
					if (strParentNodeId == iter.Key.ToString())
					{
						oParent															= (Nodes)(iter.Value);
					}
				}

				oLeafNode															= ConstructLeafNode(strNodeID, 
					oNode.BusinessObject + "." + oNode.ColumnPath + " " + 
					oNode.Operator + " " + oNode.CompareValue, false);
				oLeafNode.IconUrl = Page.ImagePath + "Metadata/20x20_And.gif";

				rslt																= Page.AddCommand(new CmdAddTreeNode(strTreeID, strParentNodeId, oLeafNode, true));
				
				MenuCommandCollection oContextMenuActions							= new MenuCommandCollection();
				MenuCommand oAddWhere												= new MenuCommand("Add a nested and condition", "OnAddNewNestedAndCondition");
				oContextMenuActions.Add(oAddWhere);

				rslt																= Page.AddCommand(new CmdAddTreeContextMenuCommands(
					strTreeID, strParentNodeId, true, oContextMenuActions));

				oNode.ID															= oLeafNode.NodeId;
				oNode.Condition														= oLeafNode.DisplayText;
				oNode.Type															= NodeType.NestedAnd;
				
				oParent.Children.Add(oNode);
			}

			return rslt;
		}
		
		
		public Result OnAddNewNestedOrCondition()
		{
			Result rslt																= Result.Success;

			TreeSelectionState oSelctionState										= (TreeSelectionState) GetControlValue(strTreeID);
			SaveStateValue(m_sParentNodeId, oSelctionState.ActionNodeId);

			string strCompMoniker													= GetStateValue(m_sCompMoniker).ToString();

			rslt																	= CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", 
				new EventDelegate(OnAddNewNestedOrClosed), strCompMoniker);

			return rslt;
		}
		
		
		/// <summary>
		/// Same flow as the nested And handler, with the "Nested_Or_" prefix, the Or icon and an
		/// Or-only parent menu.
		/// </summary>
		public Result OnAddNewNestedOrClosed(params object[] val)
		{
			Result rslt																= Result.Success;

			if (val.Length > 0)
			{
				Nodes oNode															= (Nodes) val[0];
				string strNodeID													= oNode.ColumnPath.Replace(".", "_");

				string strParentNodeId												= GetStateValue(m_sParentNodeId).ToString();
				TreeNodeWeb oLeafNode												= null;
				Nodes oParent														= null;

				IDictionaryEnumerator iter											= m_Conditions.GetEnumerator();

				strNodeID															= m_sNestedOrID + strNodeID;
				if (Nodes.ContainsID(m_Conditions.Values, strNodeID))
				{
					int i															= m_Conditions.Count;
					while (Nodes.ContainsID(m_Conditions.Values, strNodeID + "_" + i))
					{
						i++;
					}
					strNodeID														= strNodeID + "_" + i;
				}

				while (iter.MoveNext())
				{
					if (strParentNodeId == iter.Key.ToString())
					{
						oParent															= (Nodes)(iter.Value);
					}
				}

				oLeafNode															= ConstructLeafNode(strNodeID, 
					oNode.BusinessObject + "." + oNode.ColumnPath + " " + 
					oNode.Operator + " " + oNode.CompareValue, false);
				oLeafNode.IconUrl = Page.ImagePath + "Metadata/20x20_Or.gif";

				rslt																= Page.AddCommand(new CmdAddTreeNode(strTreeID, strParentNodeId, oLeafNode, true));
				
				MenuCommandCollection oContextMenuActions							= new MenuCommandCollection();
				MenuCommand oAddWhere												= new MenuCommand("Add a nested or condition", "OnAddNewNestedOrCondition");
				oContextMenuActions.Add(oAddWhere);

				rslt																= Page.AddCommand(new CmdAddTreeContextMenuCommands(
					strTreeID, strParentNodeId, true, oContextMenuActions));

				oNode.ID															= oLeafNode.NodeId;
				oNode.Condition														= oLeafNode.DisplayText;
				oNode.Type															= NodeType.NestedOr;
				
				oParent.Children.Add(oNode);
			}

			return rslt;
		}		
		#region private methods


		/// <summary>
		/// Resets the root node, queues a command marking it as having no more children, builds a
		/// new root with the where menu, and replaces the old root with it. Each step runs only if
		/// the earlier ones succeeded.
		/// </summary>
		private Result PopulateRootNode(string RootNodeTitle)
		{
			Result rslt																= Result.Success;

			TreeNodeWeb oRootNode													= null;
			
			rslt																	= Page.AddCommand(new CmdResetNode(strTreeID, strRootNodeID));
			if (rslt.IsSuccess)
			{
				rslt																= Page.AddCommand(new CmdNoMoreTreeNodes(strTreeID, strRootNodeID));
			}

			if (rslt.IsSuccess)
			{
				oRootNode															= ConstructFilterRootNode(strRootNodeID, RootNodeTitle, true);
			}

			if (rslt.IsSuccess)
			{
				TreeNodeWeb oChildNode												= null;
				IDictionaryEnumerator iter											= m_Conditions.GetEnumerator();
				while (iter.MoveNext())
				{
					oChildNode														= (TreeNodeWeb)(iter.Value);
					if (oChildNode != null)
					{
						oRootNode.Children.Add(oChildNode);
					}
				}
			}

			if (rslt.IsSuccess)
			{				
				rslt																+= Page.AddCommand(new CmdTreeReplaceNode(strTreeID, strRootNodeID, oRootNode));
			}

			return rslt;
		}


		/// <summary>
		/// Builds the root node, unsorted and with no lazy-loaded children. When `addContextMenu`
		/// is true it offers only "Add a new where condition".
		/// </summary>
		private TreeNodeWeb ConstructFilterRootNode(string sRootNodeID, string sRootNodeText, bool addContextMenu)
		{
			TreeNodeWeb root														= new TreeNodeWeb(sRootNodeID, sRootNodeText);
			root.IconUrl = "none";

			if (addContextMenu)
			{
				MenuCommand oAddWhere												= new MenuCommand("Add a new where condition", "OnAddNewWhereCondition");
				root.ContextMenu.Add(oAddWhere);
			}

			root.IsSortedByText														= false;
			root.MightHaveChildren													= false;

			return root;
		}
		

		/// <summary>
		/// Builds an unsorted condition leaf. When asked, it offers both nested And and nested Or
		/// items.
		/// </summary>
		private TreeNodeWeb ConstructLeafNode(string sLeafNodeID, string sLeafNodeText, bool bAddContextMenu)
		{
			TreeNodeWeb node														= new TreeNodeWeb(sLeafNodeID, sLeafNodeText);

			if (bAddContextMenu)
			{
				MenuCommand oAddNestedAnd											= new MenuCommand("Add a nested and condition", "OnAddNewNestedAndCondition");
				node.ContextMenu.Add(oAddNestedAnd);

				MenuCommand oAddNestedOr											= new MenuCommand("Add a nested or condition", "OnAddNewNestedOrCondition");
				node.ContextMenu.Add(oAddNestedOr);
			}

			node.IsSortedByText														= false;
			node.MightHaveChildren													= false;

			return node;
		}


		/// <summary>
		/// Takes the middle of the business object text. For example, "Owner.Family.Table" becomes
		/// "Owner.Family" after cutting at the last dot, and then "Family" after the first dot.
		/// </summary>
		private string GetProductFamily()
		{
			string strProdFamily													= GetControlValue("ebBusinessObject").ToString();
			strProdFamily															= strProdFamily.Substring(0, strProdFamily.LastIndexOf("."));
			strProdFamily															= strProdFamily.Substring(strProdFamily.IndexOf(".") + 1);
			
			return strProdFamily;
		}
		

		/// <summary>
		/// Maps the editor's operator text to the data layer enum. Any text not listed, such as
		/// "!=", gives `None`.
		/// </summary>
		private Welririx.Core.Data.ComparisonOperator ConvertComparisonOperator(string strOperator)
		{
			Welririx.Core.Data.ComparisonOperator compareOperator						= Welririx.Core.Data.ComparisonOperator.None;
			switch (strOperator)
			{
				case "=":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.Equals;
					break;

				case ">":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.GreaterThan;
					break;

				case "<":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.LessThan;
					break;

				case ">=":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.GreaterThanOrEquals;
					break;

				case "<=":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.LessThanOrEquals;
					break;

				case "<>":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.NotEquals;
					break;

				case "LIKE":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.Like;
					break;

				case "NOT LIKE":
					compareOperator													= Welririx.Core.Data.ComparisonOperator.NotLike;
					break;

				default:
					break;
			}

			return compareOperator;
		}


		/// <summary>
		/// Adds the node's own operative first, then recurses into each child in order. This
		/// flattens a node and all its descendants into one collection. Each child uses its own
		/// column, operator and value, but the family always comes from the business object text.
		/// </summary>
		private void BuildNestedOperative(Nodes node, string prodFamily, string column, 
			string compareOperator, string compareValue, DBOperativeCollection oNested)
		{
			oNested.Add(new IDOperativeByCommonID(prodFamily, column, 
				ConvertComparisonOperator(compareOperator), compareValue));

			foreach(Nodes oChildNode in node.Children)
			{				
				string strProductFamily											= GetProductFamily();

				BuildNestedOperative(oChildNode, strProductFamily, oChildNode.ColumnPath, 
					oChildNode.Operator, oChildNode.CompareValue, oNested);
			}
		}
		
		
		/// <summary>
		/// Adds a leaf to `rootNode` for each stored condition, with its nested children under it,
		/// and sets the root's context menu. It does not send anything to the page itself.
		/// </summary>
		private Result RebuildTree(TreeNodeWeb rootNode)
		{
			Result rslt																= Result.Success;

			Nodes oNode;
			IDictionaryEnumerator iter												= m_Conditions.GetEnumerator();

			string strProdFamily, strComparValue, strCompOperator;

			while (iter.MoveNext())
			{
				oNode																= (Nodes) iter.Value;
				if (oNode != null)
				{
					TreeNodeWeb oLoadingNode										= null;
					string condition												= oNode.Condition;

					// Splits the stored display text at its first and last spaces. For example,
					// "Fam.Col NOT LIKE abc" gives the prefix "Fam.Col", the operator "NOT LIKE"
					// and the value "abc", so operators that contain a space stay whole.
					strProdFamily													= condition.Substring(0, condition.IndexOf(" "));

					int iOprtStart													= condition.IndexOf(" ");
					int iOprtEnd													= condition.LastIndexOf(" ");
					strCompOperator													= condition.Substring(iOprtStart + 1, iOprtEnd - (iOprtStart+1));
					strComparValue													= condition.Substring(iOprtEnd + 1);					

					// And and Or leaves with no nested children get both nested menu items. Where
					// leaves and leaves that already have children get them only from the loop
					// below.
					oLoadingNode													= ConstructLeafNode(oNode.ID,
						strProdFamily + " " + 
						strCompOperator + " " + 
						strComparValue,
						oNode.Type != NodeType.Where && oNode.Children.Count == 0);

					oLoadingNode.MightHaveChildren									= false;
					if (oNode.Type == NodeType.Where)
					{
						oLoadingNode.IconUrl = Page.ImagePath + "Metadata/20x20_Where.gif";
					}
					else if (oNode.Type == NodeType.And)
					{
						oLoadingNode.IconUrl = Page.ImagePath + "Metadata/20x20_And.gif";
					}
					else
					{
						oLoadingNode.IconUrl = Page.ImagePath + "Metadata/20x20_Or.gif";
					}

					if (oNode.Children.Count > 0)
					{
						foreach(Nodes oChildNode in oNode.Children)
						{
							condition												= oChildNode.Condition;
							strProdFamily											= condition.Substring(0, condition.IndexOf(" "));

							iOprtStart												= condition.IndexOf(" ");
							iOprtEnd												= condition.LastIndexOf(" ");
							strCompOperator											= condition.Substring(iOprtStart + 1, iOprtEnd - (iOprtStart+1));
							strComparValue											= condition.Substring(iOprtEnd + 1);

							TreeNodeWeb oChildNodeToAdd								= ConstructLeafNode(oChildNode.ID, 
								strProdFamily + " " + 
								strCompOperator + " " + 
								strComparValue, false);

							oChildNodeToAdd.MightHaveChildren						= false;
							if (oChildNode.Type == NodeType.NestedAnd)
							{
								oChildNodeToAdd.IconUrl = Page.ImagePath + "Metadata/20x20_And.gif";
								MenuCommand oAddWhere								= new MenuCommand("Add a nested And condition", "OnAddNewNestedAndCondition");
								// A parent with children gets one nested menu item, matching the
								// kind of its first child, which matches what the nested handlers
								// give it.
								if (oChildNode == oNode.Children[0])
								{
									oLoadingNode.ContextMenu.Add(oAddWhere);
								}
							}
							else
							{
								oChildNodeToAdd.IconUrl = Page.ImagePath + "Metadata/20x20_Or.gif";
								MenuCommand oAddWhere								= new MenuCommand("Add a nested or condition", "OnAddNewNestedOrCondition");
								if (oChildNode == oNode.Children[0])
								{
									oLoadingNode.ContextMenu.Add(oAddWhere);
								}
							}
							oLoadingNode.Children.Add(oChildNodeToAdd);
						}				
					}
					rootNode.Children.Add(oLoadingNode);
				}			
			}
			
			// With no conditions yet, the root offers a where condition. After that it offers And
			// and Or conditions, as `OnAddNewWhereClosed` does.
			if (m_Conditions.Count == 0)
			{
				MenuCommand oAddWhere												= new MenuCommand("Add a new where condition", "OnAddNewWhereCondition");
				rootNode.ContextMenu.Add(oAddWhere);
			}
			else
			{
				MenuCommand oAddAnd													= new MenuCommand("Add new And condition", "OnAddNewAndCondition");
				rootNode.ContextMenu.Add(oAddAnd);

				MenuCommand oAddOr													= new MenuCommand("Add new Or condition", "OnAddNewOrCondition");
				rootNode.ContextMenu.Add(oAddOr);
			}
			return rslt;
		}
		#endregion
	}
}
