using System;
using System.Collections;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Filter
{
	/// <summary>
	/// Applet for filling out the properties tree
	/// </summary>
	public class PropertiesTreeApplet : Welririx.UI.Web.ChildVisualApplet
	{
        #region Constants *********************************************
        private const string m_sMonikerName = "Moniker";
		private const string m_sTreeId = "BindInfo";
		private const string m_sTitle = "Select a property";
		/// <summary>
		/// Node IDs have the form "kind*type*bind*parent", e.g.
		/// "P*System.String*Invoice.Number*Shop.Invoice". The kind letter is E, P, C or O (see
		/// SetNodeId). GetNodeType, GetNodeBind and GetParentName split on this character and read
		/// fields 1, 2 and 3, so no field may contain it.
		/// </summary>
		private const char m_sTypeDecorator = '*';
		private const string m_ASSEMBLY_LIST = "ASSEMBLY_LIST";
		private const int m_Width = 450;
		private const int m_Height = 600;
        #endregion Constants *********************************************
		
		#region Data Members *********************************************
		private string m_sMoniker;
		/// <summary>
		/// Assemblies seen while listing members, keyed by full name. GetObjectType searches them
		/// when Type.GetType cannot resolve a plain type name on a later expand, so the table is
		/// kept in state between requests.
		/// </summary>
		private Hashtable m_Assemblies = new Hashtable();
		#endregion Data Members *********************************************

		#region Constructors ************************************************
		/// <summary>
		/// Constructor
		/// </summary>
		public PropertiesTreeApplet()
		{
		}
		#endregion Constructors ************************************************
		#region Properties **************************************************
		protected override string PageUrl
		{
			get
			{
				return this.PagePath + "/PropertiesTree.aspx";
			}
		}
		#endregion Properties ***********************************************
		#region Public Methods ***********************************************
        public override Result InitView()
        {
            Result result = Result.Success;
            result = this.OpenModalWindow(this.PageUrl, m_Width, m_Height, m_sTitle);
            return result;
        }
        public override Result InitView( object key )
        {
            Result result = Result.Success;
            // The moniker must be saved before the window opens, since LoadBindTree reads it back
            // on the first page load.
            this.SaveStateValue( m_sMonikerName, key.ToString() );
            result = this.InitView();
            return result;
        }
        /// <summary>
        /// Called on initial page load
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result = LoadBindTree();
			
			return result;
		}
		protected override Result RetrieveStateSettings()
		{
			Result result = base.RetrieveStateSettings();
			
			// Replaces the empty table from the field initializer with the one saved by
			// SaveStateSettings.
			m_Assemblies = (Hashtable)this.GetStateValue(m_ASSEMBLY_LIST);

			return result;
		}
		/// <summary>
		/// Save the assembly list to the state bag
		/// </summary>		
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings (final);
			this.SaveStateValue(m_ASSEMBLY_LIST, m_Assemblies);
		}
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();


			this.ClearStateValue(m_sMoniker);
			this.ClearStateValue(m_ASSEMBLY_LIST);
			this.ClearStateValue(m_sMonikerName);
		}

		/// <summary>
		/// Event triggered when a node is expanded
		/// </summary>
		/// <returns>Result as to the success of this method</returns>
		public Result OnExpandChild()
		{
			Result result = Result.Success;

			Welririx.UI.Web.Controls.TreeSelectionState tss = (Welririx.UI.Web.Controls.TreeSelectionState)this.GetControlValue(m_sTreeId);

			if (tss != null)
			{
				// When expanding, an 'O' node still yields its real type name, unlike on
				// selection.
				string type = GetNodeType(tss.ActionNodeId, true);
				Type t = null;

				result = GetObjectType( type, out t );
				if (result.IsSuccess)
				{
					// PopulateTypes replaces tss with a new state whose ActionNodeId is the
					// expanded node, and the children are added under it.
					result = PopulateTypes(t, tss.ActionNodeId, out tss);
				}
			}
			else
			{
				result = this.OpenMessageBox("Tree could not be found");
			}
			return result;
		}

		/// <summary>
		/// Event triggered when a node is selected
		/// </summary>
		/// <returns>Result as to the success of this method</returns>
		public override Result DefaultSelectRule()
		{
			Result result = Result.Success;
			Welririx.UI.Web.Controls.TreeSelectionState tss = (Welririx.UI.Web.Controls.TreeSelectionState)this.GetControlValue(m_sTreeId);

			// With nothing selected the dialog stays open and success is returned.
			if (tss.SelectedNodeIds.Count > 0)
			{
				string sProperty = GetNodeBind(tss.SelectedNodeIds[0]);
				string sNodeType = GetNodeType(tss.SelectedNodeIds[0], false);
				string sParentName = GetParentName(tss.SelectedNodeIds[0]);
				Type t;
				result = GetObjectType( sNodeType, out t );
				// The kind letter of the node.
				string sID = tss.SelectedNodeIds[0].Substring(0, 1);
				// Plain object nodes cannot be chosen. Enum, value or string, and collection nodes
				// close the dialog, returning bind, type name, kind letter and parent name.
				if(sNodeType != "Object")
				{
					result = this.CloseModalView(new object[]{sProperty, sNodeType, sID, sParentName});
				}
				else
				{
					string sErrMsg = "Must select a property of the Business Object";
					result = this.OpenMessageBox(sErrMsg, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.MBT_ERROR, null, CmdShowMessageBox.MessageBoxButton.MB_OK);
				}
			}
			
			return result;
		}
		#endregion Public Methods ***********************************************
		#region Private Methods **********************************************

		/// <summary>
		/// Get the properties tree defined in the designer
		/// </summary>
		/// <returns>Result as to the success of this method</returns>
		private Result LoadBindTree()
		{
			Result result = Result.Success;
			m_sMoniker = this.GetStateValue(m_sMonikerName).ToString();

			Welririx.UI.Web.Controls.Tree tree = (Welririx.UI.Web.Controls.Tree)this.FindControl(m_sTreeId);
			tree.RootNode.IsSortedByText = true;
			// A moniker "Shop.Orders.Invoice" gives "Invoice". With no dot, LastIndexOf is -1 and
			// the whole moniker is used.
			string sBindInfo = m_sMoniker.Substring(m_sMoniker.LastIndexOf(".")+1);
			result = LoadTreeForComponent(tree,m_sMoniker, sBindInfo);
			
			tree.RootNode.DisplayText = "Component Bind Applet";

			return result;
		}

		/// <summary>
		/// Load the default component into the browser
		/// </summary>
		/// <param name="tree">Tree to load component into</param>
		/// <param name="moniker">Moniker to load</param>
		/// <param name="compId">ID of component</param>
		/// <returns>Result as to the success of this method</returns>
		private Result LoadTreeForComponent(Welririx.UI.Web.Controls.Tree tree, string moniker, string compId)
		{
			Result result = Result.Success;
			Welririx.Core.Business.Moniker m = null;

			result = ServerApplication.GetMoniker(moniker, false, ref m);
			if (result.IsSuccess)
			{
				result = ServerApplication.LoadMonikerAssembly(m);
				if(result.IsSuccess)
				{		
					Type t = m.Assembly.GetType(m.Namespace + "." + m.ClassName);

					// The top node's bind is compId alone, so every bind below starts with it,
					// e.g. "Invoice.Customer.Name". Its parent name is the type's full name.
					Welririx.UI.Web.Controls.TreeNodeWeb childNode = new Welririx.UI.Web.Controls.TreeNodeWeb(SetNodeId(t, compId, t.FullName), compId );
					childNode.IsSortedByText = true;

					if(typeof(IComponentCollection).IsAssignableFrom(t))
					{
						childNode.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeColl.gif";	
					}
					else
					{
						childNode.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeComp.gif";
					}
	
					tree.RootNode.Children.Add(childNode);

					childNode.IsInitiallyExpanded = true;
					Welririx.UI.Web.Controls.TreeSelectionState tss;
					result = PopulateTypes(t, childNode.NodeId, out tss);
					// The component's assembly is recorded only after its members are listed
					// successfully.
					if ( result.IsSuccess && !m_Assemblies.Contains( m.Assembly.FullName ) )
					{
						m_Assemblies.Add( m.Assembly.FullName, m.Assembly );
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Populates the available properties of a type and its interfaces
		/// </summary>
		/// <param name="baseType">Type whose members are listed</param>
		/// <param name="parentNode">Node ID of node double clicked from the tree</param>
		/// <param name="tss">Tree object</param>
		/// <returns>Result based on success of method</returns>
		private Result PopulateTypes(Type baseType, string parentNode, out Welririx.UI.Web.Controls.TreeSelectionState tss)
		{
			Hashtable items = new Hashtable();
			tss = new Welririx.UI.Web.Controls.TreeSelectionState();
			tss.ActionNodeId = parentNode;
			string parentName;
			// For an interface, the first character after the last dot is dropped: "Shop.IInvoice"
			// gives "Shop.Invoice". Classes keep their full name.
			if ( baseType.IsInterface )
			{
				int lastDot = baseType.FullName.LastIndexOf(".");
				parentName = baseType.FullName.Remove( lastDot + 1, 1 );
			}
			else
			{
				parentName = baseType.FullName;
			}
			// items is shared by the type and all its interfaces, so each member name appears
			// once, from the first type that has it; the base type goes first. GetProperties on an
			// interface omits members of the interfaces it extends, which is why each interface
			// from GetInterfaces is listed too.
			Result result = PopulateType( baseType, tss, items, parentName );
			if( result.IsSuccess )
			{
				Type [] iFaces = baseType.GetInterfaces();
				foreach( Type iFace in iFaces )
				{
					result = PopulateType( iFace, tss, items, parentName );
					if( result.HasFailed )
					{
						break;
					}
				} // end foreach interface on baseType
			}
			return result;
		}
		private Result PopulateType( Type baseType, 
			Welririx.UI.Web.Controls.TreeSelectionState tss, 
			Hashtable items, string parentName )
		{
			Result result = Result.Success;
			PropertyInfo[] pis = baseType.GetProperties();

			foreach(System.Reflection.PropertyInfo pi in pis)
			{
				// Property names in this list never appear in the tree; matching is exact and
				// case-sensitive.
				if(Array.IndexOf("TableName|SystemLicense|SystemFlags|MonikerName|ModuleName|AssemblyName|ClassName|ComponentName|IsLoaded|IsDirty|AutoLoad|Children|PrimaryTableName|Row|IsCheckedOut|PrimaryKey|ProcessCollectionsRecursively|Undefined|Password|Item|Data".Split('|'), pi.Name) == -1 && !items.Contains(pi.Name))
				{
					items.Add(pi.Name, pi);

					result = this.AddTreeTypeNode(tss, pi.Name, pi.PropertyType, parentName);
					// The property type's assembly is recorded so GetObjectType can resolve that
					// type when the node is expanded later.
					if ( !m_Assemblies.Contains( pi.PropertyType.Assembly.FullName ) )
					{
						m_Assemblies.Add( pi.PropertyType.Assembly.FullName, pi.PropertyType.Assembly );
					}

					if( result.HasFailed )
					{
						break;
					}
				}
			}
			// Properties are listed before methods, so a method sharing a property's name is
			// skipped.
			if(result.IsSuccess)
			{

				MethodInfo[] mis = baseType.GetMethods();
				foreach(System.Reflection.MethodInfo mi in mis)
				{
                    
					// Only parameterless methods that return something other than void or Result
					// are listed, excluding accessors and the names in the list.
					if(
						mi.GetParameters().Length == 0 && 
						Array.IndexOf("|Add|BeginTransaction|CheckAllRequired|CheckBeforeAdd|CheckBeforeUpdate|CheckChildrenInDatabase|CheckIn|CheckInDatabase|CheckOut|CheckRequiredIDs|Clear|ClearComponentData|CommitTransaction|Delete||GetIDValues|GetKeyParameters|GetProvider|InitComponent|Inquire|Load|LoadByID|LoadByKey|RollBackTransaction|UndoCheckOut|Update|UpdateTransaction|AddTransaction|DeleteTransaction|Logout|NewChild|GetEnumerator|GetType".Split('|'), mi.Name) == -1 &&
						!mi.Name.StartsWith("get_") && !mi.Name.StartsWith("set_") &&
						!items.Contains(mi.Name) &&
						mi.ReturnType != typeof(Result) && mi.ReturnType != typeof(void))
					{
						items.Add(mi.Name, mi);
						// Method nodes take the reflected type's full name as parent name, not the
						// parentName used for properties.
						result = this.AddTreeTypeNode(tss, mi.Name, mi.ReturnType, mi.ReflectedType.FullName);
						if ( !m_Assemblies.Contains( mi.ReturnType.Assembly.FullName ) )
						{
							m_Assemblies.Add( mi.ReturnType.Assembly.FullName, mi.ReturnType.Assembly );
						}

						if( result.HasFailed )
						{
							break;
						}
					}
				}
			}
			return result;
		}



		/// <summary>
		/// Adds a child tree type node to the tree
		/// </summary>
		/// <param name="tss">Tree object</param>
		/// <param name="text">Text to display on node</param>
		/// <param name="nodeType">Type of the node's value</param>
		/// <param name="parentName">The name of the parent</param>
		/// <returns>Result as to the success of this method</returns>
		private Result AddTreeTypeNode(Welririx.UI.Web.Controls.TreeSelectionState tss, string text, Type nodeType, string parentName)
		{
			// The bind extends the parent's: parent bind "Invoice" and member "Total" give
			// "Invoice.Total".
			string bind = GetNodeBind(tss.ActionNodeId) + "." + text;

			Welririx.UI.Web.Controls.TreeNodeWeb tnw = 
				new Welririx.UI.Web.Controls.TreeNodeWeb(
					SetNodeId(nodeType, bind, parentName),
					text);

			// Value types and strings are leaves; any other type may be expanded.
			tnw.MightHaveChildren = !this.TypeIsPrimitive(nodeType);
			tnw.IsSortedByText = true;
			switch(nodeType.FullName)
			{
				case "System.String":
					tnw.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeString.gif";
					break;
				case "System.Boolean":
					tnw.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeBool.gif";
					break;
				
				case "System.Int32":
				case "System.Int16":
				case "System.Int64":
				case "System.Decimal":
				case "System.Double":
				case "System.Single":
					tnw.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeNum.gif";
					break;
				
				case "System.DateTime":
					tnw.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeDate.gif";
					break;
				
				// Any other type, including enums and other value types, gets the collection or
				// component icon.
				default:
					if( typeof(IComponentCollection).IsAssignableFrom(nodeType) )
					{
						tnw.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeColl.gif";						
						break;
					}
					else
					{
						tnw.IconUrl = this.VContext.Page.ImagePath + "ContentManager/TypeComp.gif";
						break;
					}
			}
			Result result = this.Page.AddCommand( new CmdAddTreeNode( m_sTreeId, tss.ActionNodeId, tnw));
			return result;
		}

		/// <summary>
		/// Sets the id of the node
		/// </summary>
		/// <param name="t">The type to be set</param>
		/// <param name="bind">The binding information</param>
		/// <param name="parentName">The name of the parent</param>
		/// <returns>The nodeId</returns>
		private string SetNodeId(Type t, string bind, string parentName)
		{

			string id = "";

			// Enums are value types, so the enum test sits inside the primitive branch. Strings
			// count as primitive and get P.
			if(this.TypeIsPrimitive(t))
			{
				if(this.TypeIsEnum(t))
				{
					id = "E";
				}
				else
				{
					id = "P";
				}
			}
			else if(typeof(IComponentCollection).IsAssignableFrom(t))
			{
				id = "C";
			}
			else
			{
				id = "O";
			}
			return id + m_sTypeDecorator + t.FullName + m_sTypeDecorator + bind  + m_sTypeDecorator + parentName;
		}

		/// <summary>
		/// Returns the Bind from an Expanded ID
		/// </summary>
		/// <param name="id">ExpandedID</param>
		/// <returns>Bind</returns>
		private string GetNodeBind(string id)
		{
			string bind = id;
			char[] decoratorCHAR = {m_sTypeDecorator};
			string[] tokens;

			// A null or empty id comes back unchanged. Any other id needs at least three fields,
			// or the indexing throws.
			if(bind != null && bind.Length > 0)
			{
				tokens = bind.Split(decoratorCHAR);
				bind = tokens[2]; 
			}
			return bind;
		}

		/// <summary>
		/// Returns if the type provided is primitive
		/// </summary>
		/// <param name="t">Type to test</param>
		/// <returns>boolean depending on if true or false</returns>
		private bool TypeIsPrimitive(System.Type t)
		{
			if(t.IsValueType || t.FullName == "System.String")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns if the type is Enumeration
		/// </summary>
		/// <param name="t">Type to test</param>
		/// <returns>boolean depending on if true or false</returns>
		private bool TypeIsEnum(System.Type t)
		{
			if(t.IsEnum)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the Type from an ExpandedID
		/// </summary>
		/// <param name="id">ExpandedID</param>
		/// <returns>Type</returns>
		private string GetNodeType(string id, bool IsExpanding)
		{
			string type = id;
			char[] decoratorCHAR = {m_sTypeDecorator};
			string[] tokens;

			if(type != null && type.Length > 0)
			{
				
				// On selection an 'O' id gives "Object" so DefaultSelectRule can reject it;
				// expansion needs the real type.
				if(id[0] == 'O' && !IsExpanding)
				{
					type = "Object";
				}
				else
				{
					tokens = id.Split(decoratorCHAR);
					type = tokens[1]; 
				}
			}
			return type;
		}
		/// <summary>
		/// Returns the Parent Name from the ExpandedID
		/// </summary>
		/// <param name="id">ExpandedID</param>
		/// <returns>Parent Name</returns>
		private string GetParentName(string id)
		{
			string parentName = "";
			char[] decoratorCHAR = {m_sTypeDecorator};
			string[] tokens;

			if(id != null && id.Length > 0)
			{				
				tokens = id.Split(decoratorCHAR);
				// Needs four fields; an empty id gives "".
				parentName = tokens[3]; 				
			}
			return parentName;
		}

        private Result GetObjectType( string type, out Type t )
        {
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and mscorlib, hence the fallback.
            t = Type.GetType( type );
            if ( t == null )
            {
                // Hashtable order is unspecified, so if two recorded assemblies define the same
                // name, either may be found.
                IDictionaryEnumerator ide = m_Assemblies.GetEnumerator();
                while ( ide.MoveNext() )
                {
                    t = ((Assembly) ide.Value).GetType(type);
                    if ( t != null )
                    {
                        break;
                    }
                }
            }
            Result result;
            if ( t != null )
            {
                result = Result.Success;
            }
            else
            {
                // On failure t stays null.
                result = new Result( 44030, ResultSeverity.ERR_SEVERE, "Failed to find type " + type );
            }

            return result;
        }
		#endregion Private Methods **********************************************
	} // end class PropertiesTreeApplet
} // end namespace Welririx.Core.Filter
