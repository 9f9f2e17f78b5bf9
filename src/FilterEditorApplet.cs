/*
 * Drives a web tree editor for one stored filter definition. InitView opens the page, and
 * InitialLoad loads the definition by the key kept in applet state, then builds a root with a
 * Product Families branch and an Operatives branch of conditions. The working model lives in two
 * Hashtables: business objects, and top-level conditions whose nested conditions hang in each
 * entry's Children. These, with the moniker and product family lists, are carried between requests
 * by SaveStateSettings and RetrieveStateSettings. Add and edit handlers open a child condition
 * editor and finish in a callback that updates the model and calls RebuildTree, which replaces the
 * whole root on the page; OnSaveClicked serializes the conditions back into the definition and
 * closes the view.
 */
using System;
using System.Collections;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;

using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Filter {
	public class FilterEditorApplet : InfoViewerApplet {
    #region private data members
		/// <summary>
		/// Control ID used both to find the tree on first load and as the target of the page
		/// commands that reset and replace its root.
		/// </summary>
		private const string strTreeID = "FilterTree";
		/// <summary>
		/// ID of the filter root node; RebuildTree resets and replaces the node with this ID, so
		/// InitialLoad and RebuildTree must build the root under the same value.
		/// </summary>
		private const string strRootNodeID =  "rnFilter";    

    /// <summary>
    /// State key for the definition key passed to InitView(object); read in InitialLoad and again
    /// in OnSaveClicked to reload the definition before updating it.
    /// </summary>
    private const string m_sFilterKey = "FilterKey";
		/// <summary>
		/// Used as the state key under which BuildOperativeNodes saves the filter name and from
		/// which RebuildTree reads it back as the root title.
		/// </summary>
		private string m_sRootNodeTitle = ""; 
 		/// <summary>
 		/// State key for the first table link's parent product family name, saved in
 		/// BuildBusinessObjectNodes.
 		/// </summary>
 		private const string m_sProductFamily = "ProductFamily";
		/// <summary>
		/// Parent product family names from the definition's table links; assigned as
		/// ProductFamilies on every condition node, and GetProductFamily reads its first entry when
		/// saving.
		/// </summary>
		private ArrayList m_aProductFamilies = new ArrayList();
 		/// <summary>
 		/// Distinct family-plus-first-segment strings built in InitialLoad; the first entry is
 		/// passed to the condition editor and becomes each loaded condition's BusinessObject, so it
 		/// must be non-empty before BuildOperativeNodes runs.
 		/// </summary>
 		private ArrayList m_aMonikers = new ArrayList();
		/// <summary>
		/// Top-level conditions keyed by their tree node ID with Nodes values; nested conditions
		/// are never keys here but live in the Children of their parent value.
		/// </summary>
		private Hashtable m_Conditions = new Hashtable();
 		/// <summary>
 		/// Product family Nodes keyed by family name, one entry per distinct name, used by
 		/// RebuildTree for the Product Families branch.
 		/// </summary>
 		private Hashtable m_BusinessObject = new Hashtable();

		/// <summary>
		/// ID prefixes for condition nodes; the column path with dots turned into underscores is
		/// appended, e.g. "Order.Status" under an And becomes "And_Order_Status".
		/// </summary>
		private const string m_sWhereID  = "Where_";
		private const string m_sAndID    = "And_";
 		private const string m_sOrID     = "Or_";
		private const string m_sNestedAndID = "Nested_And_";
    private const string m_sNestedOrID = "Nested_Or_";

		/// <summary>
		/// State keys under which SaveStateSettings stores, and RetrieveStateSettings restores, the
		/// four collections above.
		/// </summary>
		private const string m_sConditions_List =   "ConditionsHashTable";
		private const string m_sBusinessObject_List =  "BusinessObjectHashTable";
		private const string m_sProductFamilies_List =  "ProductFamiliesList";
		private const string m_sMonikers_List =  "MonikersList";

   #endregion private data members

    public FilterEditorApplet() {
		}

    /// <summary>
    /// Page opened by InitView, built under the base page path.
    /// </summary>
    protected override string PageUrl {
			get { return base.PagePath + "/FilterEditor.aspx"; }
    }

    /// <summary>
    /// Clears the moniker and product family lists before opening the 600 by 386 window, so
    /// InitialLoad refills them from empty lists.
    /// </summary>
    public override Welririx.Core.Result InitView() {
      Result result = Result.Success;
 
      if (result.IsSuccess) {
        m_aMonikers.Clear();
        m_aProductFamilies.Clear();
        // Open window ...
        result = base.OpenWindow( PageUrl, 600, 386 );
      }

      return result;
    }

    /// <summary>
    /// Stores a non-null key under the filter key before opening; with a null key whatever key
    /// state already holds stays in place and InitialLoad uses that one.
    /// </summary>
    public override Welririx.Core.Result InitView(object key) {
      Result result = Result.Success;

      if( key != null ) {
        SaveStateValue(m_sFilterKey, key);
      }
      
      result = InitView();
      return result;
    }

    /// <summary>
    /// Builds the initial tree: loads the definition for the stored key, collects monikers from its
    /// table links, then adds the business object branch and the operatives branch under a root
    /// titled with the filter name. With no stored key or no tree control nothing is built and
    /// Success is returned.
    /// </summary>
    protected override Welririx.Core.Result InitialLoad() {
      Result result = Result.Success;

      object oKey = GetStateValue(m_sFilterKey);
      if( oKey != null ) {
        // The definition component is created by type name for the current user and then loaded by
        // key; a failed load leaves the tree empty and returns that failure.
        IFilterDefinition filterDef = (IFilterDefinition) NewComponent("Welririx.Core.Filter.FilterDefinition", this.CurrentUser );
        if( filterDef != null ) {
          filterDef.DefinitionKey = Converter.CastToInt(oKey);
          result = filterDef.LoadByKey();
          if( result.IsSuccess ){
            ///////////////////////////////////////////////////////////////////
            string sCommonId = null;
            // Each moniker is the link's parent family plus the part of ColumnPathHeader before
            // its first dot, or the whole header if it has none, e.g. family "Sales" and header
            // "Order.Status" give "Sales.Order"; duplicates are skipped.
            foreach (IDefinitionTableLink dtl in filterDef.DefinitionTableLinks) {
              sCommonId = null;
              if (dtl.ColumnPathHeader.IndexOf(".") > -1) {
                sCommonId = dtl.ColumnPathHeader.Substring(0, dtl.ColumnPathHeader.IndexOf("."));
              } else {
                sCommonId = dtl.ColumnPathHeader;
              }
              if( !m_aMonikers.Contains( dtl.ParentProductFamilyName + "." + sCommonId ) )
                m_aMonikers.Add( dtl.ParentProductFamilyName + "." + sCommonId );
            }
            ///////////////////////////////////////////////////////////////////
			      Tree tree = (Tree) this.FindControl( strTreeID );

	          // Construct root node...
      	    if( tree != null ) {
			        // Business objects are built before operatives. The business object result is
			        // overwritten by the operative result, so only the latter decides whether the
			        // root is attached. The first call fills m_BusinessObject and
			        // m_aProductFamilies, the second m_Conditions.
			        TreeNodeWeb rootNode = ConstructFilterRootNode( strRootNodeID, filterDef.Name, NodeType.FilterRoot);
              ///////////////////////////////////////////////////////////////////
              // Build the business object nodes
              result = BuildBusinessObjectNodes(rootNode, filterDef);
              ///////////////////////////////////////////////////////////////////
              // Build the operative nodes
              result = BuildOperativeNodes(rootNode, filterDef);
              ///////////////////////////////////////////////////////////////////
              
              if (result.IsSuccess)
      				  tree.RootNode.Children.Add( rootNode );
            }			
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Restores the collections saved by SaveStateSettings, replacing the instance's initial empty
    /// ones; the keys must match those used when saving.
    /// </summary>
    protected override Result RetrieveStateSettings() {
      Result result = base.RetrieveStateSettings();

      m_Conditions    = (Hashtable) this.GetStateValue(m_sConditions_List);
      m_BusinessObject   = (Hashtable) this.GetStateValue(m_sBusinessObject_List);
      m_aProductFamilies = (ArrayList) this.GetStateValue(m_sProductFamilies_List);
      m_aMonikers        = (ArrayList) this.GetStateValue(m_sMonikers_List);
			return result;
    }

    /// <summary>
    /// Stores the four working collections so the next request's RetrieveStateSettings can rebuild
    /// the model; single values such as the filter key are saved directly where they are set.
    /// </summary>
    protected override void SaveStateSettings( bool final ) {
      base.SaveStateSettings( final );
      this.SaveStateValue( m_sConditions_List,  m_Conditions  );
      this.SaveStateValue( m_sBusinessObject_List, m_BusinessObject );
      this.SaveStateValue( m_sProductFamilies_List, m_aProductFamilies );
      this.SaveStateValue( m_sMonikers_List, m_aMonikers );
    }

    /// <summary>
    /// Clears every state key this applet uses, including the filter key, root title and product
    /// family values saved outside SaveStateSettings.
    /// </summary>
    protected override void CleanUpStateSettings() {
      base.CleanUpStateSettings();
      this.ClearStateValue( m_sConditions_List  );
      this.ClearStateValue( m_sBusinessObject_List );
      this.ClearStateValue( m_sProductFamilies_List );
      this.ClearStateValue( m_sMonikers_List );
      this.ClearStateValue( m_sFilterKey );
      this.ClearStateValue( m_sRootNodeTitle );
      this.ClearStateValue( m_sProductFamily );
    }

    #region Business Object Event Handlers

    public Result OnAddBusinessObject() {
      Result result = Result.Success;
      return result;
    }

    public Result OnDeleteBusinessObject() {
      Result result = Result.Success;
      return result;
    }

    public Result OnEditBusinessObject() {
      Result result = Result.Success;
      return result;
    }

    #endregion Business Object Event Handlers

    #region Operator Event Handlers

    /// <summary>
    /// Deletes the condition whose node ID is the tree's action node. A top-level match is removed
    /// from m_Conditions, and if it was the Where condition another one is promoted to Where first.
    /// Otherwise each condition's Children are searched and a matching nested child is removed. The
    /// tree is rebuilt after a removal; with no selection state nothing happens.
    /// </summary>
    public Result OnDeleteOperative() {
      Result result = Result.Success;
      
      TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;
      if( tss != null ) {
        string sActionId = tss.ActionNodeId;
        IDictionaryEnumerator enumerator = m_Conditions.GetEnumerator();
        while (enumerator.MoveNext()) {
          if (enumerator.Key.ToString() == sActionId) {
            Nodes currentNode = (Nodes)enumerator.Value;
            if (currentNode.Type == NodeType.Where) {
              // Runs while the deleted Where is still in the table; it is passed over there
              // because its type is already Where, so a different childless condition takes its
              // place.
              ConvertNextSingleNodeToWhere();
            }
            m_Conditions.Remove(sActionId);
            result = RebuildTree();
            // Leaves the loop at once, since the Hashtable was just changed and its enumerator can
            // no longer be advanced.
            break;
          }
          if (((Nodes)enumerator.Value).Children.Count > 0) {

            foreach (Nodes child in ((Nodes)enumerator.Value).Children) {
              if (child.ID == sActionId) {
                ((Nodes)enumerator.Value).Children.Remove(child);
                result = RebuildTree();
                // Stops searching this parent's children right after removing one.
                break;
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Finds the selected condition, top-level or nested, and opens the condition editor with it as
    /// the single element of the argument array; OnEditOperativeClosed receives the edited result.
    /// </summary>
    public Result OnEditOperative() {
      Result result = Result.Success;

      TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;
      if( tss != null ) {
        string sActionId = tss.ActionNodeId;
        IDictionaryEnumerator enumerator = m_Conditions.GetEnumerator();
        while (enumerator.MoveNext()) {

          if (enumerator.Key.ToString() == sActionId) {

            Nodes currentNode = (Nodes)enumerator.Value;

            object[] val = new object[]{currentNode};
            result = base.CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", new EventDelegate(OnEditOperativeClosed), val);
            break;

          } else if (((Nodes)enumerator.Value).Children.Count > 0) {

            foreach (Nodes child in ((Nodes)enumerator.Value).Children) {
              if (child.ID == sActionId) {

                object[] val = new object[] { child };
                result = base.CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", new EventDelegate(OnEditOperativeClosed), val);
                break;

              }
            }

          }

        }
      }
      return result;
    }

    /// <summary>
    /// Callback from the condition editor: copies the returned Nodes in args[0] into the condition
    /// whose ID is the tree's current action node, searching top-level entries and then their
    /// children, and rebuilds the tree. An empty argument list leaves the model and tree untouched.
    /// </summary>
    public Result OnEditOperativeClosed( params object[] args ) {
      Result result = Result.Success;

      if (args.Length > 0) {

        // The target is found again from the tree's current action node, not from the object
        // handed to the editor.
        TreeSelectionState tss = this.GetControlValue(strTreeID) as TreeSelectionState;
        if (tss != null) {

          string sActionId = tss.ActionNodeId;
          IDictionaryEnumerator enumerator = m_Conditions.GetEnumerator();
          while (enumerator.MoveNext()) {
            if (enumerator.Key.ToString() == sActionId) {

              Nodes orignalNode = (Nodes)enumerator.Value;
              if( orignalNode != null )
                orignalNode.Copy((Nodes)args[0]);
              break;

            } else if (((Nodes)enumerator.Value).Children.Count > 0) {

              foreach (Nodes child in ((Nodes)enumerator.Value).Children) {
                if (child.ID == sActionId) {

                  child.Copy((Nodes)args[0]);

                  break;

                }
              }
            }
          }
        }

        // The rebuild runs whenever an argument came back, whether or not a matching condition was
        // found.
        result = RebuildTree();
      }

      return result;
    }

    #endregion Operator Event Handlers

    /// <summary>
    /// Converts the conditions into a DBOperativeCollection, serializes it and writes it to the
    /// stored definition. Top-level And nodes without children become single operatives; And nodes
    /// with children and every Or node are flattened with BuildNestedOperative and wrapped in an
    /// IDOpNestCollection whose concatenators are chosen from the node and its first child's types.
    /// If nothing is collected, nothing is saved and the view stays open.
    /// </summary>
    public Result OnSaveClicked() {
      Result result = Result.Success;
      bool bWhereFirst = false;
      string sSerializedText = null;
      string sTableToken = null;
      string sPFHeader = null;
      DBOperativeCollection availableOps = new DBOperativeCollection();
      DBOperativeCollection definitionOps = null;
      // A fresh definition component; it is loaded by the stored key only after serialization has
      // succeeded.
      IFilterDefinition filterDef = (IFilterDefinition) NewComponent("Welririx.Core.Filter.FilterDefinition", this.CurrentUser );

      if( filterDef != null ) {
        IDictionaryEnumerator enumerator = m_Conditions.GetEnumerator();
        while( enumerator.MoveNext() ) {

          Nodes childNode = (Nodes)enumerator.Value;
          // Family, value, operator and column are parsed for every node; GetProductFamily needs
          // the node's ProductFamilies to hold at least one entry.
          string sProdFamily = GetProductFamily( childNode.ProductFamilies );

          string sCompareValue = GetComparisonValue(childNode.Condition);
          string sOperator = GetComparisonOperator( childNode.Condition );
          string sColumn = GetColumnPath( childNode.Condition, sProdFamily );

          // Until the first Where is added, And and Or nodes are passed over. Once it is added,
          // Reset restarts the walk so those nodes are visited again and the Where operative sits
          // first in availableOps; later visits to a Where node match no branch. With no Where
          // condition at all, nothing is collected.
          if( childNode.Type == NodeType.Where && !bWhereFirst) {

            availableOps.Add( new IDOperativeByCommonID( sProdFamily, childNode.ColumnPath, ConvertComparisonOperator( childNode.Operator ), childNode.CompareValue ) );
            bWhereFirst = true;
            enumerator.Reset();

          } else if( childNode.Type == NodeType.And && bWhereFirst != false ) {

            if( childNode.Children.Count == 0 )
              availableOps.Add(new IDOperativeByCommonID(sProdFamily, childNode.ColumnPath, ConvertComparisonOperator(childNode.Operator), childNode.CompareValue ));
            else {

              // The node and all its descendants are flattened depth-first, e.g. an And node A
              // with children B and C gives A, B, C.
              DBOperativeCollection all = new DBOperativeCollection();
              BuildNestedOperative( childNode, sProdFamily, sColumn, sOperator, sCompareValue, all );

              if( all.Count > 0 ) {

                IDOpNestCollection nestedColl = null;
                // For an And node, a first child of type NestedAnd gives AND, AND and NestedOr
                // gives OR, AND; any other first child type gives AND, OR.
                if( childNode.Type == NodeType.And && childNode.Children[0].Type == NodeType.NestedAnd )
                  nestedColl = new IDOpNestCollection( all, Concatinator.AND, Concatinator.AND );
                else if( childNode.Type == NodeType.Or && childNode.Children[0].Type == NodeType.NestedOr )
                  nestedColl = new IDOpNestCollection( all, Concatinator.OR, Concatinator.OR );
                else if( childNode.Type == NodeType.And && childNode.Children[0].Type == NodeType.NestedOr )
                  nestedColl = new IDOpNestCollection( all, Concatinator.OR, Concatinator.AND );
                else
                  nestedColl = new IDOpNestCollection( all, Concatinator.AND, Concatinator.OR );

                availableOps.Add( nestedColl );

              }
            }
          } else if( childNode.Type == NodeType.Or ) {

            // Or nodes are wrapped even without children, giving a one-element nested collection
            // with OR for both concatenators; with children, a first child of type NestedOr also
            // gives OR, OR and any other gives AND, OR.
            if( bWhereFirst ) {

              DBOperativeCollection all = new DBOperativeCollection();
              BuildNestedOperative( childNode, sProdFamily, sColumn, sOperator, sCompareValue, all );

              if( all.Count > 0 ) {

                IDOpNestCollection nestedColl = null;
                if( childNode.Children.Count == 0 )
                  nestedColl = new IDOpNestCollection( all, Concatinator.OR, Concatinator.OR );
                else if( childNode.Type == NodeType.And && childNode.Children[0].Type == NodeType.NestedAnd )
                  nestedColl = new IDOpNestCollection( all, Concatinator.AND, Concatinator.AND );
                else if( childNode.Type == NodeType.Or && childNode.Children[0].Type == NodeType.NestedOr )
                  nestedColl = new IDOpNestCollection( all, Concatinator.OR, Concatinator.OR );
                else if( childNode.Type == NodeType.And && childNode.Children[0].Type == NodeType.NestedOr )
                  nestedColl = new IDOpNestCollection( all, Concatinator.OR, Concatinator.AND );
                else
                  nestedColl = new IDOpNestCollection( all, Concatinator.AND, Concatinator.OR );

                availableOps.Add( nestedColl );

              }
            } 
          }
        }

        // Deconstruct splits the collected operatives against the user's provider into a product
        // family header, a table token and the operatives to serialize; each later step runs only
        // if the previous one succeeded.
        if( availableOps.Count > 0 ) {
          result = OperativeSerializer.Deconstruct( base.CurrentUser.GetProvider(), availableOps, ref sPFHeader, ref sTableToken, ref definitionOps );
          if( result.IsSuccess ) {
            result = OperativeSerializer.Serialize(definitionOps, ref sSerializedText);
          }

          if( result.IsSuccess ) {
            // Reloads the definition from the stored key so the update applies to the existing
            // definition, then replaces only its serialized operatives.
            int key = Converter.CastToInt( this.GetStateValue(m_sFilterKey) );
            filterDef.DefinitionKey = key;
            result = filterDef.LoadByKey();

            if( result.IsSuccess ) { 
              filterDef.SerializedOperatives = sSerializedText;
              result = filterDef.UpdateFilterDefinition();
              if( result.IsSuccess ) {
                // The first table link takes the header prefixed with its owner when an owner is
                // found, and the table token as its column path header; no other link is changed.
                string sFamilyOwner = null;
                SchemaLoader loader = new SchemaLoader( CurrentUser.GetProvider() );
                loader.GetProductFamilyOwner( sPFHeader, ref sFamilyOwner );
                if( sFamilyOwner != null )
                  filterDef.DefinitionTableLinks[0].ParentProductFamilyName = sFamilyOwner + "." + sPFHeader;
                
                filterDef.DefinitionTableLinks[0].ColumnPathHeader = sTableToken;
                result = filterDef.DefinitionTableLinks[0].UpdateDefinitionTableLink();
              }
            }
          }

          // The view closes and returns the definition key only after every step succeeded; on
          // failure it stays open and the failing result is returned.
          if( result.IsSuccess )
            result = base.CloseView( filterDef.DefinitionKey );
        }
      }

      return result;
    }

    #region Operative Event Handlers

    /// <summary>
    /// Opens the condition editor for a new top-level And condition, passing the first moniker. It
    /// needs a tree selection state and at least one moniker, otherwise it returns Success without
    /// doing anything. OnAddNewAndClosed handles the result.
    /// </summary>
    public Result OnAddNewAndCondition() {
      Result result = Result.Success;
      TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;

      if( tss != null && m_aMonikers.Count > 0 ) {
        string sProductFamily = m_aMonikers[0].ToString();
        result = base.CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", new EventDelegate(OnAddNewAndClosed), sProductFamily);
      }

      return result;
    }

    /// <summary>
    /// Adds the Nodes returned by the editor as a top-level And condition and rebuilds the tree.
    /// The TreeNodeWeb built here is never attached to the tree; it only supplies the node ID and
    /// display text, and RebuildTree draws the real node.
    /// </summary>
    public Result OnAddNewAndClosed( params object[] val ) {
      Result result = Result.Success;

      if( val.Length > 0 ) {

        Nodes node = (Nodes)val[0];
        // The ID is the And prefix plus the column path with dots as underscores. On a clash a
        // suffix is appended starting at the current condition count, e.g. with three conditions
        // and "And_Order_Status" taken, the next tries are "And_Order_Status_3", then
        // "And_Order_Status_4".
        string sCommandID = node.ColumnPath.Replace(".", "_");

        // The fifth argument of ConstructLeafNode controls the delete item, so delete is offered
        // only when more than one condition already exists.
        bool bCheckBoxes = false;
        if (m_Conditions.Count > 1)
          bCheckBoxes = true;

        TreeNodeWeb conditionNode = null;
        sCommandID = m_sAndID + sCommandID;

        if (m_Conditions.Contains(sCommandID)) {
          int index = m_Conditions.Count;
          while(m_Conditions.Contains( sCommandID + "_" + index ))
            index ++;

          sCommandID = sCommandID + "_" + index;
        }
        conditionNode = ConstructLeafNode(sCommandID, node.BusinessObject + "." + node.ColumnPath + " " + node.Operator + " " + node.CompareValue, true, true, bCheckBoxes, true, NodeType.Operative);
        conditionNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_And.gif";

        // Condition keeps the display text with the business object prefix, which OnSaveClicked
        // parses with GetColumnPath and the other text helpers.
        node.ID = conditionNode.NodeId;
        node.Condition = conditionNode.DisplayText;
        node.ProductFamilies = m_aProductFamilies;
        node.Type = NodeType.And;
        

        m_Conditions.Add(conditionNode.NodeId, node);
      }
      // Rebuilds even when no node came back, which redraws the current model.
      result = RebuildTree();
      return result;
    }

    /// <summary>
    /// Same as OnAddNewAndCondition but for a top-level Or condition, finished by OnAddNewOrClosed.
    /// </summary>
    public Result OnAddNewOrCondition() {
      Result result = Result.Success;
      TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;

      if( tss != null && m_aMonikers.Count > 0 ) {
        string sProductFamily = m_aMonikers[0].ToString();
        result = base.CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", new EventDelegate(OnAddNewOrClosed), sProductFamily);
      }

      return result;
    }

    /// <summary>
    /// Mirrors OnAddNewAndClosed with the Or prefix, the Or icon and NodeType.Or, including the
    /// same ID clash rule.
    /// </summary>
    public Result OnAddNewOrClosed( params object[] val ) {
      Result result = Result.Success;

      if( val.Length > 0 ) {

        Nodes node = (Nodes)val[0];
        string sCommandID = node.ColumnPath.Replace(".", "_");

        bool bCheckBoxes = false;
        if (m_Conditions.Count > 1)
          bCheckBoxes = true;

        TreeNodeWeb conditionNode = null;
        sCommandID = m_sOrID + sCommandID;

        if (m_Conditions.Contains(sCommandID)) {
          int index = m_Conditions.Count;
          while(m_Conditions.Contains( sCommandID + "_" + index ))
            index ++;

          sCommandID = sCommandID + "_" + index;
        }
        conditionNode = ConstructLeafNode(sCommandID, node.BusinessObject + "." + node.ColumnPath + " " + node.Operator + " " + node.CompareValue, true, true, bCheckBoxes, true, NodeType.Operative);
        conditionNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_Or.gif";

        node.ID = conditionNode.NodeId;
        node.Condition = conditionNode.DisplayText;
        node.ProductFamilies = m_aProductFamilies;
        node.Type = NodeType.Or;
        
        m_Conditions.Add(conditionNode.NodeId, node);
      }

      result = RebuildTree();
      return result;
    }

    /// <summary>
    /// Opens the condition editor for a nested And under the selected condition; the parent is
    /// looked up afterwards in OnAddNewNestedAndClosed.
    /// </summary>
    public Result OnAddNewNestedAndCondition() {
      Result result = Result.Success;
      TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;

      if( tss != null && m_aMonikers.Count > 0 ) {
        string sProductFamily = m_aMonikers[0].ToString();
        result = base.CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", new EventDelegate(OnAddNewNestedAndClosed), sProductFamily);
      }

      return result;
    }

    /// <summary>
    /// Adds the returned Nodes as a NestedAnd child of the selected condition. The parent is
    /// searched only among top-level keys, so when a nested child is selected nothing is added,
    /// though the tree is still rebuilt.
    /// </summary>
    public Result OnAddNewNestedAndClosed( params object[] val ) {
      Result result = Result.Success;

      if( val.Length > 0 ) {
        TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;
        if( tss != null ) {
          Nodes parentNode = null;
          foreach(DictionaryEntry de in m_Conditions ) {
            if(de.Key.ToString() == tss.ActionNodeId) {
              parentNode = (Nodes)de.Value;
              break;
            }
          }

            if( parentNode != null ) {
              Nodes node = (Nodes)val[0];
              string sCommandID = node.ColumnPath.Replace(".", "_");

              bool bCheckBoxes = false;
              if (m_Conditions.Count > 1)
                bCheckBoxes = true;

              TreeNodeWeb conditionNode = null;
              sCommandID = m_sNestedAndID + sCommandID;

              // Nested IDs are never keys in m_Conditions, so the clash check goes through
              // Nodes.ContainsID over the top-level values instead of Contains.
              if (Nodes.ContainsID(m_Conditions.Values, sCommandID)) {
                int index = m_Conditions.Count;
                while(Nodes.ContainsID(m_Conditions.Values, sCommandID + "_" + index ))
                  index ++;

                sCommandID = sCommandID + "_" + index;
              }
              conditionNode = ConstructLeafNode(sCommandID, node.BusinessObject + "." + node.ColumnPath + " " + node.Operator + " " + node.CompareValue, true, true, bCheckBoxes, true, NodeType.Operative);
              conditionNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_And.gif";

              node.ID = conditionNode.NodeId;
              node.Condition = conditionNode.DisplayText;
              node.ProductFamilies = m_aProductFamilies;
              node.Type = NodeType.NestedAnd;

              parentNode.Children.Add(node);
            }
          }
      }

      result = RebuildTree();
      return result;
    }

    /// <summary>
    /// Same as OnAddNewNestedAndCondition but for a nested Or, finished by OnAddNewNestedOrClosed.
    /// </summary>
    public Result OnAddNewNestedOrCondition() {
      Result result = Result.Success;
      TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;

      if( tss != null && m_aMonikers.Count > 0 ) {
        string sProductFamily = m_aMonikers[0].ToString();
        result = base.CallChildApplet("Welririx.Core.Filter.FilterConditionEditorApplet", new EventDelegate(OnAddNewNestedOrClosed), sProductFamily);
      }

      return result;
    }

    /// <summary>
    /// Mirrors OnAddNewNestedAndClosed with the nested Or prefix, the Or icon and
    /// NodeType.NestedOr.
    /// </summary>
    public Result OnAddNewNestedOrClosed( params object[] val ) {
      Result result = Result.Success;

      if( val.Length > 0 ) {
        TreeSelectionState tss = this.GetControlValue( strTreeID ) as TreeSelectionState;
        if( tss != null ) {
          Nodes parentNode = null;
          foreach(DictionaryEntry de in m_Conditions ) {
            if(de.Key.ToString() == tss.ActionNodeId) {
              parentNode = (Nodes)de.Value;
              break;
            }
          }

            if( parentNode != null ) {
              Nodes node = (Nodes)val[0];
              string sCommandID = node.ColumnPath.Replace(".", "_");

              bool bCheckBoxes = false;
              if (m_Conditions.Count > 1)
                bCheckBoxes = true;

              TreeNodeWeb conditionNode = null;
              sCommandID = m_sNestedOrID + sCommandID;

              if (Nodes.ContainsID(m_Conditions.Values, sCommandID)) {
                int index = m_Conditions.Count;
                while(Nodes.ContainsID(m_Conditions.Values, sCommandID + "_" + index ))
                  index ++;

                sCommandID = sCommandID + "_" + index;
              }
              conditionNode = ConstructLeafNode(sCommandID, node.BusinessObject + "." + node.ColumnPath + " " + node.Operator + " " + node.CompareValue, true, true, bCheckBoxes, true, NodeType.Operative);
              conditionNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_Or.gif";

              node.ID = conditionNode.NodeId;
              node.Condition = conditionNode.DisplayText;
              node.ProductFamilies = m_aProductFamilies;
              node.Type = NodeType.NestedOr;

              parentNode.Children.Add(node);
            }
          }
      }

      result = RebuildTree();
      return result;
    }

    #endregion Operative Events

    #region Private Methods
    /// <summary>
    /// Redraws the filter tree from the model. Page commands first reset the root node and mark it
    /// as having no more children; then a new root is built from m_BusinessObject and m_Conditions
    /// and a replace command swaps it in. A failed command stops the later steps, and the replace
    /// command's result is added to the running result.
    /// </summary>
    private Result RebuildTree() {
      Result result = Result.Success;
      // Calls ToString on the stored title, so BuildOperativeNodes must have saved it before any
      // rebuild.
      string sRootNodeTitle = this.GetStateValue(m_sRootNodeTitle).ToString();
      result =  this.Page.AddCommand( new CmdResetNode( strTreeID, strRootNodeID ) );
      if( result.IsSuccess )
        result = this.Page.AddCommand( new CmdNoMoreTreeNodes(strTreeID, strRootNodeID ) );

      TreeNodeWeb rootNode = null;
      TreeNodeWeb bos = null;
      TreeNodeWeb operatives = null;
      Nodes node = null;

      if( result.IsSuccess )
        rootNode = ConstructFilterRootNode( strRootNodeID, sRootNodeTitle, NodeType.FilterRoot);

      if( result.IsSuccess ) {
        if( m_BusinessObject.Count > 0 ) {
          // Product family leaves get a delete item only when more than one family exists, and no
          // nested condition items.
          bos = ConstructFilterRootNode("productFamilies", "Product Families", NodeType.ProductFamilyRoot);

          IDictionaryEnumerator enumerator = m_BusinessObject.GetEnumerator();
          while (enumerator.MoveNext()) {
            node = (Nodes)enumerator.Value;
            if (node != null) {

              bool bCheckBoxes = false;
              if (m_BusinessObject.Count > 1)
                bCheckBoxes = true;

              TreeNodeWeb prodFamily = ConstructLeafNode(node.ID, node.ID, true, true, bCheckBoxes, false, NodeType.ProductFamily);
              prodFamily.IconUrl = this.Page.ImagePath + "Metadata/20x20_ProductFamily.gif";
              bos.Children.Add(prodFamily);
            }
          }
          rootNode.Children.Add(bos);
        }

        if (m_Conditions.Count > 0) {

          // Delete items on conditions and on their children appear only when more than one
          // top-level condition exists.
          bool bCheckBoxes = false;
          if (m_Conditions.Count > 1)
            bCheckBoxes = true;

          operatives = ConstructFilterRootNode("Operatives", "Operatives", NodeType.OperativeRoot);

          IDictionaryEnumerator enumerator = m_Conditions.GetEnumerator();
          while (enumerator.MoveNext()) {
            node = (Nodes)enumerator.Value;
            if (node != null) {

              TreeNodeWeb curoperative = null;
              curoperative = ConstructLeafNode(node.ID, node.ColumnPath + " " + node.Operator + " " + node.CompareValue, true, true, bCheckBoxes, false, NodeType.Operative);
              // The icon follows the type: Where and And have their own, and any other type shows
              // the Or icon.
              if( node.Type == NodeType.Where ) {
                curoperative.IconUrl = this.Page.ImagePath + "Metadata/20x20_Where.gif";
              } else if( node.Type == NodeType.And ) {
                curoperative.IconUrl = this.Page.ImagePath + "Metadata/20x20_And.gif";
              } else {
                curoperative.IconUrl = this.Page.ImagePath + "Metadata/20x20_Or.gif";
              }
              // A condition with children gets one nested-add item whose kind matches its first
              // child, so one parent keeps a single nested kind. A childless non-Where condition
              // offers both nested kinds, and a Where condition offers none.
              if (node.Children.Count > 0) {
                foreach (Nodes child in node.Children) {

                  TreeNodeWeb childOperative = ConstructLeafNode(child.ID, child.ColumnPath + " " + child.Operator + " " + child.CompareValue, true, true, bCheckBoxes, false, NodeType.Operative);
                  if( child.Type == NodeType.NestedAnd ) {
                    childOperative.IconUrl = this.Page.ImagePath + "Metadata/20x20_And.gif";
                    MenuCommand addNewNestedAndCondition = new MenuCommand("Add a nested And condition", "OnAddNewNestedAndCondition");
                    if( child == node.Children[0] )
                      curoperative.ContextMenu.Add(addNewNestedAndCondition);
                  } else {
                    childOperative.IconUrl = this.Page.ImagePath + "Metadata/20x20_Or.gif";
                    MenuCommand addNewNestedOrCondition = new MenuCommand("Add a nested or condition", "OnAddNewNestedOrCondition");
                    if( child == node.Children[0] )
                      curoperative.ContextMenu.Add(addNewNestedOrCondition);
                  }
                  curoperative.Children.Add(childOperative);
                }
              } else if(node.Type != NodeType.Where ) {
                MenuCommand addNewNestedAndCondition1 = new MenuCommand("Add new Nested And condition", "OnAddNewNestedAndCondition");
                curoperative.ContextMenu.Add(addNewNestedAndCondition1);
                MenuCommand addNewNestedOrCondition1 = new MenuCommand("Add new Nested Or condition", "OnAddNewNestedOrCondition");
                curoperative.ContextMenu.Add(addNewNestedOrCondition1);
              }

              operatives.Children.Add(curoperative);
            }
          }

          // The Operatives branch carries the top-level And and Or add items, and it is drawn only
          // when at least one condition exists.
          MenuCommand addNewAndCondition = new MenuCommand("Add new And condition", "OnAddNewAndCondition");
          operatives.ContextMenu.Add(addNewAndCondition);

          MenuCommand addNewOrCondition = new MenuCommand("Add new Or condition", "OnAddNewOrCondition");
          operatives.ContextMenu.Add(addNewOrCondition);


          rootNode.Children.Add(operatives);
        }
        if( result.IsSuccess )
          result += this.Page.AddCommand( new CmdTreeReplaceNode( strTreeID, strRootNodeID, rootNode ) );
      }
      return result;
    }
    /*****************************************************************/
    private TreeNodeWeb ConstructFilterRootNode(string sRootNodeID, string sRootNodeText, NodeType type ) {

      // Branch node: FilterRoot and ProductFamilyRoot get their own icons, and every other type,
      // such as OperativeRoot, gets the events icon.
      TreeNodeWeb rootNode = new TreeNodeWeb(sRootNodeID, sRootNodeText);
      if( type == NodeType.FilterRoot ) {
        rootNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_Filter.gif";
      } else if( type == NodeType.ProductFamilyRoot ) {
        rootNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_ProductFamilies.gif";
      } else {
        rootNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_Events.gif";
      }
      rootNode.IsSortedByText = false;
			return rootNode;
    }
    /*****************************************************************/
    private TreeNodeWeb ConstructLeafNode(string sLeafNodeID, string sLeafNodeText, bool bAddContextMenu, bool bEditCommand, bool bDeleteCommand, bool bAddNested, NodeType leafType ) {

      // Leaf node with an optional context menu. ProductFamily leaves get business object edit and
      // delete items, plus nested condition items when bAddNested is set; every other type gets
      // operative edit and delete items. The confirm prompt embeds the node text through
      // JavaScriptStringEncode so quotes in it stay inside the script string.
      TreeNodeWeb leafNode = new TreeNodeWeb(sLeafNodeID, sLeafNodeText);

      if( bAddContextMenu ) {

        if( leafType == NodeType.ProductFamily ) {
          if (bEditCommand) {
            // Edit
            MenuCommand editlnode = new MenuCommand("Edit Business Object", "OnEditBusinessObject");
            leafNode.ContextMenu.Add(editlnode);
            if (bAddNested) {
              MenuCommand addNewNestedAndCondition = new MenuCommand("Add a nested and condition", "OnAddNewNestedAndCondition");
              leafNode.ContextMenu.Add(addNewNestedAndCondition);

              MenuCommand addNewNestedOrCondition = new MenuCommand("Add a nested or condition", "OnAddNewNestedOrCondition");
              leafNode.ContextMenu.Add(addNewNestedOrCondition);
            }
          }

          if (bDeleteCommand) {
            // Delete
            MenuCommand deletelnode = new MenuCommand("Delete Business Object", "OnDeleteBusinessObject");
            deletelnode.ClientRule = "confirm('Are you sure that you want to delete \"" + System.Web.HttpUtility.JavaScriptStringEncode(sLeafNodeText) + "\"?')";
            leafNode.ContextMenu.Add(deletelnode);
          }
        } else {
          if (bEditCommand) {
            // Edit
            MenuCommand editlnode = new MenuCommand("Edit Operative", "OnEditOperative");
            leafNode.ContextMenu.Add(editlnode);
          }

          if (bDeleteCommand) {
            // Delete
            MenuCommand deletelnode = new MenuCommand("Delete Operative", "OnDeleteOperative");
            deletelnode.ClientRule = "confirm('Are you sure that you want to delete \"" + System.Web.HttpUtility.JavaScriptStringEncode(sLeafNodeText) + "\"?')";
            leafNode.ContextMenu.Add(deletelnode);
          }
        }
      }

      leafNode.IsSortedByText = false;
			leafNode.MightHaveChildren = false;
      
			return leafNode;
    }
    /*****************************************************************/
    private string GetProductFamily( ArrayList productFamilies ) {
      // Returns the text after the first dot of the first entry, e.g. "dbo.Sales" gives "Sales",
      // and a name with no dot is returned whole; the list must not be empty.
      string sProdFam = productFamilies[0].ToString();
      sProdFam = sProdFam.Substring( sProdFam.IndexOf(".") + 1 );
      return sProdFam;
    }

    /// <summary>
    /// Takes the text before the first space and removes the "family." prefix, e.g.
    /// "Sales.Order.Status = Open" with "Sales" gives "Order.Status".
    /// </summary>
    private string GetColumnPath( string nodeText, string productFamily ) {
      string sColPath = nodeText.Substring( 0, nodeText.IndexOf(" ") );
      sColPath = sColPath.Replace( productFamily + ".", "" );
      return sColPath;

    }

    /// <summary>
    /// Returns the word between the first and second spaces, e.g. "Sales.Order.Status &gt; 5" gives
    /// "&gt;".
    /// </summary>
    private string GetComparisonOperator( string nodeText ) {
      string sOp = nodeText.Substring( nodeText.IndexOf(" ") + 1 );
      sOp = sOp.Substring( 0, sOp.IndexOf(" ") );
      return sOp;
    }

    /// <summary>
    /// Returns the text after the last " = ", e.g. "Sales.Order.Status = Open" gives "Open".
    /// </summary>
    private string GetComparisonValue( string nodeText ) {
      string sVal = nodeText.Substring( nodeText.LastIndexOf(" = ") + 3 );
      return sVal;
    }

    /// <summary>
    /// Builds the Product Families branch from the definition's table links and fills
    /// m_aProductFamilies and m_BusinessObject. Each link becomes a leaf whose ID and text are its
    /// parent family name. The branch gets a delete item only with more than one family, and always
    /// an add item. With no links there is no branch. Always returns Success.
    /// </summary>
    private Result BuildBusinessObjectNodes(TreeNodeWeb rootNode, IFilterDefinition filterDef) {
 			Result result = Result.Success;

      TreeNodeWeb bos = null;
      if (filterDef.DefinitionTableLinks.Count > 0) {
        bos = ConstructFilterRootNode("productFamilies", "Product Families", NodeType.ProductFamilyRoot);

        // Only the first link's family is stored under the product family key.
        this.SaveStateValue(m_sProductFamily, filterDef.DefinitionTableLinks[0].ParentProductFamilyName);
        foreach (IDefinitionTableLink definitionTableLink in filterDef.DefinitionTableLinks) {
          bool bCheckBoxes = false;
          if (filterDef.DefinitionTableLinks.Count > 1)
            bCheckBoxes = true;

          TreeNodeWeb node = ConstructLeafNode(definitionTableLink.ParentProductFamilyName, definitionTableLink.ParentProductFamilyName, true, true, bCheckBoxes, false, NodeType.ProductFamily);
          node.MightHaveChildren = false;
          node.IconUrl = this.Page.ImagePath + "Metadata/20x20_ProductFamily.gif";
          // Added for every link even when a family repeats, while m_BusinessObject keeps one
          // entry per family name.
          m_aProductFamilies.Add(definitionTableLink.ParentProductFamilyName);

          bos.Children.Add(node);

          Nodes prodFamily = new Nodes();
          prodFamily.ID = definitionTableLink.ParentProductFamilyName;
          prodFamily.Type = NodeType.ProductFamily;

          if (!m_BusinessObject.Contains(definitionTableLink.ParentProductFamilyName))
            m_BusinessObject.Add(prodFamily.ID, prodFamily);
        }
				if (bos.Children.Count > 1) {
					// Cannot delete the last remaining product family.
					MenuCommand deletebo = new MenuCommand("Delete Business Object", "OnDeleteBusinessObject");
          bos.ContextMenu.Add(deletebo);
        }

        MenuCommand addbo = new MenuCommand("Add Business Object", "OnAddBusinessObject");
        bos.ContextMenu.Add(addbo);
        rootNode.Children.Add(bos);
      }
      return result;
    }
    /*****************************************************************/
    private Result BuildOperativeNodes(TreeNodeWeb rootNode, IFilterDefinition filterDef) {
 			// Rebuilds condition nodes from the serialized operatives and registers each top-level
 			// one in m_Conditions. The first plain operative becomes the single Where and later
 			// ones become And. A nested collection becomes one top-level condition from its first
 			// element, typed by the external concatenator, with the other elements as children
 			// typed by the internal one. The branch is attached only if deserialization succeeds
 			// with a collection.
 			Result result = Result.Success;
      // Declared outside both loops, so only the very first plain operative across all table links
      // becomes Where.
      bool bWhereFirst = true;
      DBOperativeCollection oPs = null;
      TreeNodeWeb operatives = ConstructFilterRootNode("Operatives", "Operatives", NodeType.OperativeRoot);
      result += OperativeSerializer.DeSerialize(filterDef.SerializedOperatives, ref oPs);
      if (result.IsSuccess && oPs != null) {
        string sCommandID = null;
        foreach (IDefinitionTableLink dtl in filterDef.DefinitionTableLinks) {
          // Reconstruction takes oPs in and writes its result back to oPs, so each table link
          // works on the previous link's output.
          result = OperativeSerializer.ReconstructTheOperatives(dtl.ParentProductFamilyName, dtl.ColumnPathHeader, oPs, ref oPs);
          TreeNodeWeb node = null;
          // Saves the filter name for RebuildTree; it is repeated for each link with the same
          // value.
          this.SaveStateValue(m_sRootNodeTitle, filterDef.Name);

          foreach (IDOperative op in oPs) {

            Nodes conditionNode = new Nodes();
            bool bCheckBoxes = false;
            // Delete items appear only when more than one operative is present.
            if( oPs.Count > 1 )
              bCheckBoxes = true;

            System.Type opType = op.GetType();
            string currentType = opType.Name;

            // Dispatch is by runtime type name; operatives of any other type add no node.
            if( currentType == "IDOperativeByCommonID" ) {
              
              IDOperativeByCommonID currentOpCommonId = (IDOperativeByCommonID)op;
              conditionNode.ColumnPath = currentOpCommonId.QualifiedCommonID;
              conditionNode.Operator = currentOpCommonId.ComparisonAsString;
              conditionNode.CompareValue = currentOpCommonId.Value.ToString();
              // Uses the first moniker, so m_aMonikers must already be filled by InitialLoad.
              conditionNode.BusinessObject = m_aMonikers[0].ToString();
              sCommandID = conditionNode.ColumnPath.Replace(".", "_");

              if( bWhereFirst )
                sCommandID = m_sWhereID + sCommandID;
              else
                sCommandID = m_sAndID + sCommandID;

              // Same clash rule as the add handlers: the suffix counts upward from the current
              // condition count.
              if (m_Conditions.Contains(sCommandID)) {
                int index = m_Conditions.Count;
                while(m_Conditions.Contains( sCommandID + "_" + index ))
                  index ++;

                sCommandID = sCommandID + "_" + index;
              }
              node = ConstructLeafNode(sCommandID, conditionNode.ColumnPath + " " + conditionNode.Operator + " " + conditionNode.CompareValue, true, true, bCheckBoxes, false, NodeType.Operative);
              conditionNode.ID = node.NodeId;
              conditionNode.Condition = node.DisplayText;
              conditionNode.ProductFamilies = m_aProductFamilies;

              if( bWhereFirst ) {
                node.IconUrl = this.Page.ImagePath + "Metadata/20x20_Where.gif";
                conditionNode.Type = NodeType.Where;
                bWhereFirst = false;
              } else {
                node.IconUrl = this.Page.ImagePath + "Metadata/20x20_And.gif";
                conditionNode.Type = NodeType.And;
                // Only And conditions get nested-add items here; the Where condition gets none.
                MenuCommand addNewNestedAndCondition = new MenuCommand("Add new Nested And condition", "OnAddNewNestedAndCondition");
                node.ContextMenu.Add( addNewNestedAndCondition );
                MenuCommand addNewNestedOrCondition = new MenuCommand("Add new Nested Or condition", "OnAddNewNestedOrCondition");
                node.ContextMenu.Add( addNewNestedOrCondition );
              }

              m_Conditions.Add( node.NodeId, conditionNode );
              operatives.Children.Add( node );

            } else if( currentType == "IDOpNestCollection" ) {
              IDOpNestCollection currentOpNested = (IDOpNestCollection)op;
              string sExt = currentOpNested.ExternalConcatinationValue;
              string sInt = currentOpNested.InternalConcatinationValue;

              DBOperativeCollection dbOps = currentOpNested.Collection;

              // The external and internal concatenators choose the icons of the top-level node and
              // of its children; any value other than "AND" shows the Or icon.
              string sExtImage = null;
              if( sExt == "AND" )
                sExtImage = this.Page.ImagePath + "Metadata/20x20_And.gif";
              else
                sExtImage = this.Page.ImagePath + "Metadata/20x20_Or.gif";

              string sIntImage = null;
              if( sInt == "AND" )
                sIntImage = this.Page.ImagePath + "Metadata/20x20_And.gif";
              else
                sIntImage = this.Page.ImagePath + "Metadata/20x20_Or.gif";

              for( int i = 0; i < dbOps.Count; i++ ) {
                IDOperativeByCommonID currentCommonID = (IDOperativeByCommonID)dbOps[i];
                Nodes subOperative = new Nodes();
                // The chained assignment also sets the parent condition's BusinessObject to the
                // first moniker.
                subOperative.BusinessObject = conditionNode.BusinessObject = m_aMonikers[0].ToString();

                subOperative.ColumnPath = currentCommonID.QualifiedCommonID;
                subOperative.Operator = currentCommonID.ComparisonAsString;
                subOperative.CompareValue = currentCommonID.Value.ToString();

                sCommandID = subOperative.ColumnPath.Replace(".", "_");

                // Element 0 supplies the parent condition's column, operator and value, and its
                // And or Or type.
                if( i == 0 ) {
                conditionNode.ColumnPath = currentCommonID.QualifiedCommonID;
                conditionNode.Operator = currentCommonID.ComparisonAsString;
                conditionNode.CompareValue = currentCommonID.Value.ToString();
                }

                if( i == 0 && sExt == "AND" ) {
                  sCommandID = m_sAndID + sCommandID;
                  conditionNode.Type = NodeType.And;
                } else if( i == 0 && sExt == "OR" ) {
                  sCommandID = m_sOrID + sCommandID;
                  conditionNode.Type = NodeType.Or;
                } else if( sInt == "AND" ) {
                  sCommandID = m_sNestedAndID + sCommandID;
                  subOperative.Type = NodeType.NestedAnd;
                } else {
                  sCommandID = m_sNestedOrID + sCommandID;
                  subOperative.Type = NodeType.NestedOr;
                }

                // Clashes are checked against both the top-level values and the children already
                // added to this parent, since the parent is not in m_Conditions until after the
                // loop.
                if (Nodes.ContainsID(m_Conditions.Values, sCommandID) || Nodes.ContainsID(conditionNode.Children, sCommandID)) {
                  int index = m_Conditions.Count;
                  while(Nodes.ContainsID(m_Conditions.Values, sCommandID + "_" + index ) || Nodes.ContainsID(conditionNode.Children, sCommandID + "_" + index ))
                    index ++;

                  sCommandID = sCommandID + "_" + index;
                }
                if( i == 0 ) {
                  node = ConstructLeafNode(sCommandID, conditionNode.ColumnPath + " " + conditionNode.Operator + " " + conditionNode.CompareValue, true, true, bCheckBoxes, false, NodeType.Operative);
                  node.MightHaveChildren = false;
                  node.IconUrl = sExtImage;
                  conditionNode.ID = node.NodeId;
                  conditionNode.Condition = node.DisplayText;
                  conditionNode.ProductFamilies = m_aProductFamilies;
                } else {
                  TreeNodeWeb subNode = ConstructLeafNode(sCommandID, subOperative.ColumnPath + " " + subOperative.Operator + " " + subOperative.CompareValue, true, true, bCheckBoxes, true, NodeType.Operative);
                  subNode.MightHaveChildren = false;
                  subNode.IconUrl = sIntImage;
                  node.Children.Add( subNode );
                  subOperative.ID = subNode.NodeId;
                  subOperative.Condition = subNode.DisplayText;
                  subOperative.ProductFamilies = m_aProductFamilies;
                  conditionNode.Children.Add( subOperative );
                }
              }
              // The parent is registered under the node ID built from element 0.
              m_Conditions.Add( node.NodeId, conditionNode );
              operatives.Children.Add( node );
            }
          }
        } 
        MenuCommand addNewAndCondition = new MenuCommand("Add new And condition", "OnAddNewAndCondition");
        operatives.ContextMenu.Add( addNewAndCondition );

        MenuCommand addNewOrCondition = new MenuCommand("Add new Or condition", "OnAddNewOrCondition");
        operatives.ContextMenu.Add( addNewOrCondition );

        rootNode.Children.Add( operatives );
      }
      return result;
    }

    /// <summary>
    /// Appends the node's own operative from its ColumnPath, Operator and CompareValue, then
    /// recurses into each child with that child's product family, producing a depth-first list.
    /// </summary>
    private void BuildNestedOperative( Nodes node, string prodFamily, string column, string compareOperator, string compareValue, DBOperativeCollection oNested ) {
      oNested.Add( new IDOperativeByCommonID( prodFamily, node.ColumnPath, ConvertComparisonOperator( node.Operator ), node.CompareValue ) );
      foreach( Nodes nod in node.Children ) {

        string sProdFamily = GetProductFamily( nod.ProductFamilies );

        BuildNestedOperative( nod, sProdFamily, nod.ColumnPath, nod.Operator, nod.CompareValue, oNested );
      }
    }

    /// <summary>
    /// Maps operator text to ComparisonOperator; text not listed, such as "!=", gives
    /// ComparisonOperator.None.
    /// </summary>
    private ComparisonOperator ConvertComparisonOperator( string strOperator ) {

      ComparisonOperator op = ComparisonOperator.None;
      switch(strOperator){
        case "=":
          op = ComparisonOperator.Equals;
          break;
        case ">":
          op = ComparisonOperator.GreaterThan;
          break;
        case "<":
          op = ComparisonOperator.LessThan;
          break;
        case ">=":
          op = ComparisonOperator.GreaterThanOrEquals;
          break;
        case "<=":
          op = ComparisonOperator.LessThanOrEquals;
          break;
        case "<>":
          op = ComparisonOperator.NotEquals;
          break;
        case "LIKE":
          op = ComparisonOperator.Like;
          break;
        case "NOT LIKE":
          op = ComparisonOperator.NotLike;
          break;
        default:
          break;
      }
      return op;
    }

    /// <summary>
    /// Promotes the first childless non-Where condition met in the Hashtable's enumeration order to
    /// Where. Conditions with nested children are never chosen, and if none qualifies no condition
    /// is changed.
    /// </summary>
    private void ConvertNextSingleNodeToWhere() {
      IDictionaryEnumerator enumerator = m_Conditions.GetEnumerator();
      while (enumerator.MoveNext()) {
        if (((Nodes)enumerator.Value).Type != NodeType.Where && ((Nodes)enumerator.Value).Children.Count == 0) {
          ((Nodes)enumerator.Value).Type = NodeType.Where;
          break;
        }
      }
    }

    #endregion Private Methods
  }// End of FilterEditorApplet
}// End of Welririx.Core.Filter namespace
