using System;
using System.Collections;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.MetaData;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Filter
{
	/// <summary>
	/// UI for choosing/implementing Table object selection.
	/// </summary>
	public class ProductFamilyTreeApplet: InfoViewerApplet
	{

		/// <summary>
		/// Node IDs are the only state the client sends back. Family and table IDs are a prefix
		/// followed by a primary key. ExtractPrimaryKey and OnSelectClicked cut at the first
		/// underscore, so each prefix must keep exactly one underscore, at its end. Root IDs
		/// contain no underscore and are matched exactly before any prefix test.
		/// </summary>
		private const string ProductFamilyTreeID = "trProductFamily";
		internal const string ProductFamiliesRootNodeID_Welririx = "WelririxProductFamilies";
		internal const string ProductFamiliesRootNodeID_Agency = "AgencyProductFamilies";
		internal const string ProductFamilyNodePrefix = "Family_";
		internal const string TableNodePrefix = "Table_";
		internal const string ProductFamiliesRootNodeText_Welririx = "Vendor Product Families";
		internal const string ProductFamiliesRootNodeText_Agency = "Enhancement Product Families";

		private const string ProductFamilyCollectionClass = "Welririx.MetaData.ProductFamilyCollection";
		private const string ProductFamilyClass = "Welririx.MetaData.ProductFamily";
		private const string TableClass = "Welririx.MetaData.Table";

		internal const int MetaDataDeletePermissionID = 1806;
		internal const int WelririxDevelopmentPermissionID = 1807;
        
		/// <summary>
		/// Constructor.
		/// </summary>
		public ProductFamilyTreeApplet()
		{
		}

		protected override string PageUrl
		{
			get
			{
				return this.PagePath + "/ProductFamilyTree.aspx";
			}
		}

		public override Result InitView()
		{
			Result result = Result.Success;
			// Opens the picker as a modal window 400 wide and 636 high. The chosen key comes back
			// through CloseModalView in OnSelectClicked.
			result = this.OpenModalWindow(this.PageUrl, 400, 636, "Select a Business Object");
			return result;
		}

		/// <summary>
		/// Puts together and populates the Product Families tree.
		/// The structure of the tree is as follows:
		/// 1) Product Family Root Node
		///     1a) Welririx Product Families Root Node
		///         1a1) Product Family N that belongs to Welririx
		///             1a1a) Table N of Product Family N that belongs to Welririx
		///     1b) Agency Product Families Root Node
		///         1b1) Product Family N that belongs to user's agency
		///             1b1a) Table N of Product Family N that belongs to user's agency
		/// </summary>
		protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();
			if ( result.IsSuccess )
			{
				// Both root nodes must exist on the client before PopulateProductFamiliesRootNode
				// resets and replaces them.
				result = this.Page.AddCommand( new CmdAddRootTreeNode( ProductFamilyTreeID, this.ConstructProductFamiliesRootNode( ProductFamiliesRootNodeID_Agency, ProductFamiliesRootNodeText_Agency ) ) );
				result += this.Page.AddCommand( new CmdAddRootTreeNode( ProductFamilyTreeID, this.ConstructProductFamiliesRootNode( ProductFamiliesRootNodeID_Welririx, ProductFamiliesRootNodeText_Welririx ) ) );
				result += this.PopulateProductFamiliesRootNode();
			}
			return result;
		}

        public Result PopulateNodeChildren()
        {
			Result result = Result.Success;
			TreeSelectionState state = this.GetControlValue( ProductFamilyTreeID ) as TreeSelectionState;
			String sNodeID = state.ActionNodeId;
			// Expanding either root rebuilds both, because one load of all families fills both
			// roots.
			if ( sNodeID == 	ProductFamiliesRootNodeID_Welririx 
				|| sNodeID == ProductFamiliesRootNodeID_Agency )
			{
				result = this.PopulateProductFamiliesRootNode();
			}
			else if ( sNodeID.StartsWith( ProductFamilyNodePrefix  ) )
			{
				result = this.PopulateProductFamilyNode( sNodeID );
			}
			else if ( sNodeID.StartsWith(  TableNodePrefix ) )
			{
				result += this.PopulateTableNode( sNodeID );
			}
			return result;
        }
        public Result OnSelectClicked()
        {
            Result result = Result.Success;
            TreeSelectionState state = this.GetControlValue( ProductFamilyTreeID ) as TreeSelectionState;
            String sNodeID = state.ActionNodeId;
            if ( sNodeID.StartsWith(  TableNodePrefix ) )
            {
                // Returns the table key as the text after the first underscore, e.g. "Table_42"
                // gives "42". Any other node leaves the dialog open and returns success.
                result = this.CloseModalView( new object[] { sNodeID.Substring( sNodeID.IndexOf( "_" ) + 1 ) } );
            }
            return result;
        }
        public Result OnNodeSelected()
        {
            Result result = Result.Success;
            return result;
        }
        

        /// <summary>
        /// Rebuilds both root nodes from a single load of every product family, ordered by name.
        /// Each name shows only its first dotted segment, once per owner. For example, "Billing",
        /// "Billing.Invoices" and "Billing.Payments" yield one "Billing" node, whose ID carries the
        /// key of the first family in name order.
        /// </summary>
        protected Result PopulateProductFamiliesRootNode()
        {
            Result result = Result.Success;
			TreeNodeWeb welririxPFRootNode = null;
			TreeNodeWeb agencyPFRootNode = null;

			// Load the product families from the database
            IProductFamilyCollection productFamilyColl = (IProductFamilyCollection)ServerApplication.NewComponent( ProductFamilyCollectionClass, null, this.CurrentUser );
            result = result + productFamilyColl.SetOrderBy( "Name", OrderByDirection.Ascending );
            result = result + productFamilyColl.Load();


            result = result + this.Page.AddCommand( new CmdResetNode( ProductFamilyTreeID, ProductFamiliesRootNodeID_Welririx ) );
            // Each later step runs only while result is still successful, so a failed load stops
            // before any node is built or replaced.
            if ( result.IsSuccess )
            {
                result = this.Page.AddCommand( new CmdResetNode( ProductFamilyTreeID, ProductFamiliesRootNodeID_Agency ) );
            }
			// Tell the tree control the product family tree has no more children
			// by deafult. We will add a node later if needed.
            if ( result.IsSuccess )
            {
                result = this.Page.AddCommand( new CmdNoMoreTreeNodes( ProductFamilyTreeID, ProductFamiliesRootNodeID_Welririx ) );
            }
            if ( result.IsSuccess )
            {
                result = this.Page.AddCommand( new CmdNoMoreTreeNodes( ProductFamilyTreeID, ProductFamiliesRootNodeID_Agency ) );
            }

			// if we have nodes, tell the tree control about the PF nodes
            if ( result.IsSuccess )
            {
				// These are fresh node objects, not the ones on the client; CmdTreeReplaceNode at
				// the end swaps them in whole.
				welririxPFRootNode = ConstructProductFamiliesRootNode( ProductFamiliesRootNodeID_Welririx, ProductFamiliesRootNodeText_Welririx );
            }
            if ( result.IsSuccess )
            {
				agencyPFRootNode = ConstructProductFamiliesRootNode( ProductFamiliesRootNodeID_Agency, ProductFamiliesRootNodeText_Agency );
            }

			// we have successfully loaded the PFs from the database
			// now build the PF tree
			if ( result.IsSuccess )
			{
				bool bAlreadyHaveName;
				string sPFName;
				
				foreach ( IProductFamily pf in productFamilyColl )
				{
					bAlreadyHaveName = false;
					sPFName = pf.Name;
					// Keep only the text before the first dot; a name without a dot is used whole.
					if ( sPFName.IndexOf( "." ) != -1 )
					{
						sPFName = sPFName.Substring( 0, sPFName.IndexOf( "." ) );
					}
					// Only an owner of exactly "Welririx" goes under the vendor root. Every other
					// owner goes under the agency root.
					if ( pf.Owner.Equals( "Welririx" ) )
					{
						// Linear scan of the children already added; for a duplicate segment the
						// first node stays.
						for( int i = 0; i != welririxPFRootNode.Children.Count && !bAlreadyHaveName; i++ )
						{
							if ( sPFName == welririxPFRootNode.Children[i].DisplayText )
							{
								bAlreadyHaveName = true;
							}
						}
						if ( !bAlreadyHaveName )
						{
							string sPFNodeID = ProductFamilyNodePrefix + pf.PrimaryKey;
							TreeNodeWeb pfNode = this.ConstructProductFamilyNode( sPFNodeID, sPFName );
							welririxPFRootNode.Children.Add( pfNode );
						}
					}
					else
					{
						for( int i = 0; i != agencyPFRootNode.Children.Count && !bAlreadyHaveName; i++ )
						{
							if ( sPFName == agencyPFRootNode.Children[i].DisplayText )
							{
								bAlreadyHaveName = true;
							}
						}
						if ( !bAlreadyHaveName )
						{
							string sPFNodeID = ProductFamilyNodePrefix + pf.PrimaryKey;
							TreeNodeWeb pfNode = this.ConstructProductFamilyNode( sPFNodeID, sPFName );
							agencyPFRootNode.Children.Add( pfNode );
						}
					}
				} // end foreach
			} // end if result is success

            if ( result.IsSuccess )
            {
                result = result + this.Page.AddCommand( new CmdTreeReplaceNode( ProductFamilyTreeID, ProductFamiliesRootNodeID_Welririx, welririxPFRootNode ) );
            }
            if ( result.IsSuccess )
            {
                result = result + this.Page.AddCommand( new CmdTreeReplaceNode( ProductFamilyTreeID, ProductFamiliesRootNodeID_Agency, agencyPFRootNode ) );
            }

			return result;
        }

		/// <summary>
		/// Lists the direct sub-families, then the tables, of one family. Sub-families are found by
		/// name alone: for family "Billing", "Billing.Invoices.Late" adds one "Invoices" node,
		/// shown once however many names share it.
		/// </summary>
		protected Result PopulateProductFamilyNode( string productFamilyNode )
		{
			Result result = Result.Success;
			result = result + this.Page.AddCommand( new CmdResetNode( ProductFamilyTreeID, productFamilyNode ) );
			// Tell the tree control the product family node has no more children
			// by deafult. We will add a node later if needed.
			result = result + this.Page.AddCommand( new CmdNoMoreTreeNodes( ProductFamilyTreeID, productFamilyNode ) );

			// Throws FormatException if the text after the underscore is not an integer.
			int pfPrimaryKey = this.ExtractPrimaryKey( productFamilyNode );

			// Load the product family from the database
			IProductFamily pf = (IProductFamily)ServerApplication.NewComponent( ProductFamilyClass, null, this.CurrentUser );
			if ( pf != null )
			{
				pf.PrimaryKey = pfPrimaryKey;
				result = result + pf.LoadByKey();

				// add the child product families of this one.
				IProductFamilyCollection productFamilyColl = (IProductFamilyCollection)ServerApplication.NewComponent( ProductFamilyCollectionClass, null, this.CurrentUser );
				result = result + productFamilyColl.SetOrderBy( "Name", OrderByDirection.Ascending );
				// All families are loaded again because children are found only by name prefix.
				result = result + productFamilyColl.Load();
				String sPFName;
				sPFName = pf.Name;
				ArrayList pfNames = new ArrayList();
				foreach ( IProductFamily childPF in productFamilyColl )
				{
					// The trailing dot keeps "BillingX" from matching "Billing".
					if ( childPF.Name.StartsWith( sPFName + "." ) )
					{
						bool bAlreadyHaveName = false;
						string childPFName = childPF.Name.Substring( sPFName.Length + 1 );
						if ( childPFName.IndexOf( "." ) != -1 )
						{
							childPFName = childPFName.Substring( 0,  childPFName.IndexOf( "."  ) );
						}
						for ( int i = 0; i != pfNames.Count && !bAlreadyHaveName; i++ )
						{
							if ( childPFName == (string) pfNames[i] )
							{
								bAlreadyHaveName = true;
							}
						}
						if ( !bAlreadyHaveName )
						{
							pfNames.Add( childPFName );
							string childPFNodeID = ProductFamilyNodePrefix + childPF.PrimaryKey;
							result = result + this.Page.AddCommand( new CmdAddTreeNode( ProductFamilyTreeID, productFamilyNode, this.ConstructProductFamilyNode( childPFNodeID, childPFName ) ) );
						}
					} // end if child PF matches PF name which is a prefix of itself
				} // end foreach child PF

				// Get tables in this product family. Add each table to be
				// the child node of the product family
				result = result + pf.Tables.SetOrderBy( "CommonID", OrderByDirection.Ascending );
				foreach ( ITable t in pf.Tables )
				{
					// A table whose primary key is 1 never gets a node.
					if ( (int) t.PrimaryKey != 1 )
					{
						// Tables are ordered by CommonID and shown as "CommonID (Name)".
						result = result + this.Page.AddCommand( new CmdAddTreeNode( ProductFamilyTreeID, productFamilyNode, this.ConstructTableNode( TableNodePrefix + t.PrimaryKey, t.CommonID + " (" + t.Name + ")" ) ) );
					}
				} // foreach table
			} // end if PF is non-null
			return result;
		}

		protected Result PopulateTableNode( string tableNode )
		{
			Result result = Result.Success;
			ITable t = (ITable)ServerApplication.NewComponent( TableClass, null, this.CurrentUser );
			t.PrimaryKey = this.ExtractPrimaryKey( tableNode );
			result = result + t.LoadByKey();
			// Marks the table node as having no children.
			result = result + this.Page.AddCommand( new CmdNoMoreTreeNodes( ProductFamilyTreeID, tableNode ) );
			return result;
		}


		/// <summary>
		/// Given the pertinent information, create a TreeNodeWeb object under the
		/// root product family node that has the information contained in it.
		/// </summary>
		/// <param name="sPFRootNodeID"></param>
		/// <param name="sPFRootNodeText"></param>
		protected TreeNodeWeb ConstructProductFamiliesRootNode( string sPFRootNodeID, string sPFRootNodeText )
		{
			TreeNodeWeb productFamilyRootNode = new TreeNodeWeb( sPFRootNodeID, sPFRootNodeText );
			productFamilyRootNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_ProductFamilies.gif";
			// Children of this root are sorted by display text.
			productFamilyRootNode.IsSortedByText = true;
			return productFamilyRootNode;
		}
		/// <summary>
		/// Given a product family, create a TreeNodeWeb object under the
		/// root product family node that has the information contained in it.
		/// </summary>
		/// <param name="productFamilyID"></param>
		/// <param name="productFamilyName"></param>
		protected TreeNodeWeb ConstructProductFamilyNode( string productFamilyID, string productFamilyName )
		{
			TreeNodeWeb productFamilyNode = new TreeNodeWeb( productFamilyID , productFamilyName );
			productFamilyNode.IconUrl = this.Page.ImagePath + "MetaData/20x20_ProductFamily.gif";
			return productFamilyNode;
		}

		/// <summary>
		/// Given a child of a product family, create a TreeNodeWeb object under the
		/// root product family node that has the information contained in it.
		/// </summary>
		/// <param name="tableID"></param>
		/// <param name="tableName"></param>
		protected TreeNodeWeb ConstructTableNode( string tableID, string tableName )
		{
			TreeNodeWeb tableNode = new TreeNodeWeb( tableID, tableName );
			tableNode.IconUrl = this.Page.ImagePath + "Metadata/20x20_Table.gif";
			tableNode.IsSortedByText = true;
			// Tables are leaves of the tree.
			tableNode.MightHaveChildren = false;
			return tableNode;
		}

		protected int ExtractPrimaryKey( string nodeID )
		{
			int pk = -1;
			// Takes everything after the first underscore: "Family_17" gives 17. With no
			// underscore, IndexOf returns -1, nothing is removed and the whole ID is parsed. The
			// -1 above is always overwritten or the parse throws.
			pk = int.Parse( nodeID.Remove( 0, nodeID.IndexOf('_') + 1) );
			return pk;
		}
	} // end class ProductFamilyTreeApplet
}
