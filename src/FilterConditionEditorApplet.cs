/*
 * Runs a two-page wizard for editing one filter condition: first FilterConditionProperty.aspx,
 * where a property is chosen, then FilterConditionAdd.aspx, where an operator and a comparison
 * value are entered. Between requests, data is kept in applet state through SaveStateValue and
 * GetStateValue, under the string keys declared at the bottom of the class. The "FilterNode" entry
 * holds the Nodes object being edited. OnPropertyClosed or InitView(Nodes) fills that node,
 * InitialLoad builds the condition page from it, and OnSaveClicked completes it and returns it
 * through CloseView. Reflection over the business object's class decides the property's type, and
 * that type picks the operator list and the kind of value control.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Core.Filter
{
	/// <summary>
	/// Filter Condition Editor
	/// </summary>
    public class FilterConditionEditorApplet : InfoViewerApplet
	{	
		#region Constructors

        public FilterConditionEditorApplet()
		{}
		
		#endregion

		#region Overrides

        /// <summary>
        /// InitView() opens this page, while OnPreviousClicked builds the same path itself to
        /// return to the property page.
        /// </summary>
        protected override string PageUrl
		{
			get
			{
				return PagePath + "/FilterConditionProperty.aspx";
			}
		}
			
		public override Result InitView()
		{
			Result result = Result.Success;

			result = OpenWindow(PageUrl);

			return result;
		}

        /// <summary>
        /// Stores the key's string form as the business object moniker, which OnPropertySelected
        /// later hands to the property tree. A null key throws at ToString.
        /// </summary>
        public override Result InitView(object key)
		{
			Result result = Result.Success;
            SaveStateValue(m_sBusinessObject, key.ToString());
			result = InitView();

			return result;
		}

		/// <summary>
		/// Edit path for an existing condition. Index 1 means the search skips the first segment of
		/// ColumnPath. For example, "Order.Customer.Name" splits into three parts, and the search
		/// starts by matching "Customer" on the BusinessObject's class.
		/// </summary>
		public Result InitView(Nodes filterNode)
		{
			Result result = Result.Success;

			int bindArrayIndex = 1;

			// SetStateValues writes Parent, ObjectType and SystemType directly onto filterNode.
			result = SetStateValues(filterNode.BusinessObject, filterNode.ColumnPath, bindArrayIndex, filterNode);

			if (result.IsSuccess)
			{
                // State is saved only when type resolution succeeded. Setting Updating to true
                // makes OnPropertyClosed copy this node if the user picks another property.
                SaveStateValue(m_sNode, filterNode);
                SaveStateValue(m_sUpdate, true);
                SaveStateValue(m_sBusinessObject, filterNode.BusinessObject);
                SaveStateValue(m_sOperation, filterNode.Operator);
                SaveStateValue(m_sCondition, filterNode.CompareValue);

				// Opens the condition page directly, so the property page is skipped when editing.
				result = OpenWindow(PagePath + "/FilterConditionAdd.aspx");
			}

			return result;
		}

        /// <summary>
        /// Builds controls only for the condition page. The comparison control is created in code
        /// and added to gbFinal on each load. An enum property gets a dropdown and all eight
        /// operators. A String gets a text box and four operators. An Int32 or Decimal gets a
        /// numeric box and five operators. A Boolean gets a T/F dropdown and only "=". Any other
        /// type gets no comparison control.
        /// </summary>
        protected override Result InitialLoad(string id)
        {
            Result result = Result.Success;

            if (Page.ViewPage == "FilterConditionAdd.aspx")
            {
                Nodes node = (Nodes)GetStateValue(m_sNode);

                if (node != null)
                {
                    result = SetControlValue("ebProperty", node.ColumnPath);

                    GroupBox finalPage = (GroupBox)FindControl("gbFinal");
                    if (finalPage != null)
                    {
                        // The enum test comes first, so an enum property never reaches the
                        // ObjectType branches below.
                        if (node.SystemType == "E")
                        {
                        
                            Type type;
                            // Resolves the enum Type by finding a property on the parent class
                            // whose type's full name equals ObjectType. If none matches, type
                            // stays null and no value dropdown is added.
                            result = GetSystemType(node.Parent, node.ObjectType, false, out type);
                            if (result.IsSuccess)
                            {
                                if (type != null)
                                {
                                    DropDownBox dropBox = new DropDownBox();
                                    dropBox.Style["POSITION"] = "absolute";
                                    dropBox.Style["TOP"] = "56px";
                                    dropBox.Style["LEFT"] = "8px";
                                    dropBox.LabelText = "Comparison Value";
                                    dropBox.LabelOffset = Unit.Pixel(110);
                                    dropBox.Width = Unit.Pixel(280);
                                    // Uses the same ID as the text boxes, so OnSaveClicked reads
                                    // an enum value through its final else branch.
                                    dropBox.ID = "ebComparisonValue";
                                    result = dropBox.SetItemsFromEnum(type, true, false);

                                    // A saved value is preselected only when one exists; an empty
                                    // CompareValue leaves the default selection.
                                    if (node.CompareValue != "")
                                    {
                                        dropBox.SelectedValue = node.CompareValue;
                                    }

                                    finalPage.Controls.Add(dropBox);
                                }
                            }

                            // Sits outside the type-lookup checks, so the operators are filled
                            // even when the enum type could not be found.
                            DropDownBox ddb = (DropDownBox)FindControl("ddbOperator");
                            if (ddb != null)
                            {
                                BuildDropDownEnums(ddb, "All");
                            }
                        }
                        else if (node.ObjectType == "System.String")
                        {
                            DropDownBox ddb = (DropDownBox)FindControl("ddbOperator");
                            if (ddb != null)
                            {
                                BuildDropDownEnums(ddb, "String");
                            }

                            // Arguments are label offset 110, left 8, top 56, two decimal places
                            // and width 280. This order differs from CreateDropDownBox.
                            EditBox eb = CreateEditBox("Comparison Value", "ebComparisonValue", 110, 8, 56,
                                EditBox.TextFormats.CharacterMask, 2, 280);
                            eb.Text = node.CompareValue;

                            finalPage.Controls.Add(eb);
                        }
                        else if (node.ObjectType == "System.Int32" || node.ObjectType == "System.Decimal")
                        {
                            DropDownBox ddb = (DropDownBox)FindControl("ddbOperator");
                            if (ddb != null)
                            {
                                BuildDropDownEnums(ddb, "Int");
                            }

                            // Int32 and Decimal share one numeric box with two decimal places.
                            EditBox eb = CreateEditBox("Comparison Value", "ebComparisonValue", 110, 8, 56, 
                                EditBox.TextFormats.OpenNumeric, 2, 280);
                            eb.Text = node.CompareValue;

                            finalPage.Controls.Add(eb);
                        }
                        else if (node.ObjectType == "System.Boolean")
                        {
                            DropDownBox ddb = (DropDownBox)FindControl("ddbOperator");
                            if (ddb != null)
                            {
                                BuildDropDownEnums(ddb, "Bool");
                            }

                            // "T" and "F" become the stored compare value strings for Boolean
                            // conditions.
                            DropDownItemCollection items = new DropDownItemCollection();
                            DropDownItem ddiTrue = new DropDownItem("T", "T", null);
                            DropDownItem ddiFalse = new DropDownItem("F", "F", null);
                            items.Add(ddiTrue);
                            items.Add(ddiFalse);

                            // The Boolean control uses the ID "ddbCompValue", which OnSaveClicked
                            // reads for Boolean nodes. Its preselection comes from the "Condition"
                            // state value, not from node.CompareValue, so it is only set after
                            // InitView(Nodes) saved one.
                            DropDownBox cb = CreateDropDownBox("Comparison Value", "ddbCompValue", 8, 56, 110, 200, true, items, "", "");

                            finalPage.Controls.Add(cb);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updating is reset to false only when the base defaults succeed. This marks the flow as
        /// creating a new condition rather than editing one.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result = base.SetDefaultValues();

            if (result.IsSuccess)
            {
                SaveStateValue(m_sUpdate, false);
            }

            return result;
        }

        /// <summary>
        /// Clears every key this applet declares, after the base cleanup.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            ClearStateValue(m_sBusinessObject);
            ClearStateValue(m_sType);
            ClearStateValue(m_sProperty);
            ClearStateValue(m_sBind);
            ClearStateValue(m_sObjectType);
            ClearStateValue(m_sSystemTypeChar);
            ClearStateValue(m_sParentName);
            ClearStateValue(m_sOperation);
            ClearStateValue(m_sCondition);
            ClearStateValue(m_sUpdate);
            ClearStateValue(m_sNode);
        }

		#endregion

		#region App Event Methods

		/// <summary>
		/// Launches property selection.
		/// </summary>
		/// <returns></returns>
		public Result OnPropertySelected()
		{
			Result result = Result.Success;

			// Throws if no business object moniker is in state. Otherwise the moniker is passed as
			// the argument to the property tree applet.
			string val = this.GetStateValue(m_sBusinessObject).ToString();

			// OnPropertyClosed receives the tree's selection when the child applet closes.
			result = CallChildApplet("Welririx.Core.Filter.PropertiesTreeApplet", new EventDelegate(OnPropertyClosed), val);

			return result;
		}

		/// <summary>
		/// Expects the column path, object type, system-type code and parent moniker, in that
		/// order. An empty array changes nothing and returns Success.
		/// </summary>
		public Result OnPropertyClosed(params object[] val)
		{
			Result result = Result.Success;

			if (val.Length > 0)
			{
                Nodes node = new Nodes();
                // When editing, the existing node is copied first so fields such as operator and
                // compare value survive. Only the property fields are then overwritten.
                if ((bool)GetStateValue(m_sUpdate))
                    node.Copy((Nodes)GetStateValue(m_sNode));
                node.ColumnPath = val[0].ToString();
                node.ObjectType = val[1].ToString();
                node.SystemType = val[2].ToString();
                node.Parent = val[3].ToString();
                node.BusinessObject = GetStateValue(m_sBusinessObject).ToString();

                // Tests IndexOf > 0, so "System.DateTime" (match at position 7) is rejected. The
                // node is not saved, and the user stays on the current page.
                if (node.ObjectType.IndexOf("DateTime") > 0)
                {
                    result = OpenMessageBox("Select a none DateTime property. We do not currently handle DateTime types.",
                        CmdShowMessageBox.MessageBoxType.MBT_ERROR, null, CmdShowMessageBox.MessageBoxButton.MB_OK);
                }
                else
                {
                    SaveStateValue(m_sNode, node);
                    result = SetViewPage(PagePath + "/FilterConditionAdd.aspx");
                }
			}

			return result;
		}
		
		public Result OnSaveClicked()
		{
			Result result = Result.Success;

            // If no node is in state, nothing is closed and Success is returned.
            Nodes node = (Nodes)GetStateValue(m_sNode);
            if (node != null)
            {
                // Boolean nodes read "ddbCompValue". Every other type, including enums and
                // numerics, reads "ebComparisonValue", the ID that InitialLoad gave those
                // controls.
                if (node.ObjectType == "System.String")
                    node.CompareValue = GetControlValue("ebComparisonValue").ToString();
                else if (node.ObjectType == "System.Boolean")
                    node.CompareValue = GetControlValue("ddbCompValue").ToString();
                else
                    node.CompareValue = GetControlValue("ebComparisonValue").ToString();
                node.ColumnPath = GetControlValue("ebProperty").ToString();
                node.Operator = GetControlValue("ddbOperator").ToString();

                // Makes sure the returned node never carries a null ProductFamilies list.
                if (node.ProductFamilies == null)
                    node.ProductFamilies = new ArrayList();

                object[] param = { node };

                // The completed node is the single parameter handed back to the caller's close
                // callback.
                result = CloseView(param);
            }

			return result;
		}

		public Result OnPreviousClicked()
		{
			Result result = Result.Success;

            result = SetViewPage(PagePath + "/FilterConditionProperty.aspx");

			return result;
		}

		public Result OnNextClicked()
		{
			Result result = Result.Success;

            // Stores the raw property box value under "Property" before moving on to the condition
            // page.
            this.SaveStateValue(m_sProperty, GetControlValue("ebProperty"));

            result = SetViewPage(PagePath + "/FilterConditionAdd.aspx");

			return result;
		}

		/// <summary>
		/// Keeps a typed comparison value and the ddUserProp dropdown mutually exclusive. Any
		/// non-blank text, after trimming, disables the dropdown; clearing the text enables it
		/// again.
		/// </summary>
		public Result OnComparisonSelected()
		{
			Result result = Result.Success;

			if (this.GetControlValue("ebComparisonValue").ToString().Trim() != "")
			{
				result = SetControlAttribute("ddUserProp", "Enabled", "Enabled", false);
			}
			else
			{
				result = SetControlAttribute("ddUserProp", "Enabled", "Enabled", true);
			}

			return result;
		}

		/// <summary>
		/// The other half of the exclusion: choosing a dropdown entry clears and disables the
		/// comparison box, and an empty selection enables it again.
		/// </summary>
		public Result OnDropDownSelected()
		{
			Result result = Result.Success;

			if (this.GetControlValue("ddUserProp").ToString() != "")
			{
				result = SetControlValue("ebComparisonValue", "");
				result = SetControlAttribute("ebComparisonValue", "Enabled", "Enabled", false);
			}
			else
			{
				result = SetControlAttribute("ebComparisonValue", "Enabled", "Enabled", true);
			}

			return result;
		}
		/// <summary>
		/// Splits a Condition of the form "path operator value" into state values. For example,
		/// "Customer.Name = Smith" gives the moniker ProductFamilies[0] + ".Customer", the
		/// comparison "=", the value "Smith" and the bind "Customer.Name". The Condition needs a
		/// dot and two spaces, or Substring throws.
		/// </summary>
		private Result GetFilterInformation(Nodes filterNode)
		{
			Result result = Result.Success;

            string businessObject = filterNode.ProductFamilies[0].ToString();

            string property = filterNode.Condition;
            businessObject = businessObject + "." + property.Substring(0, property.IndexOf("."));

            // The value is the text after the last space, and the comparison is the text between
            // the first and second spaces.
            string value = property.Substring(property.LastIndexOf(" ") + 1);

            int firstSpace = property.IndexOf(" ");
            int secondSpace = property.IndexOf(" ", firstSpace + 1);
            string comparison = property.Substring(firstSpace + 1, secondSpace - (firstSpace + 1));

            property = property.Substring(0, property.IndexOf(" "));

                this.SaveStateValue(m_sBind, property);

                //getting business object
                this.SaveStateValue(m_sBusinessObject, businessObject);

                //getting comparison
                this.SaveStateValue(m_sOperation, comparison);

                //getting value
                this.SaveStateValue(m_sCondition, value);

			return result;
		}

        /// <summary>
        /// Walks a dotted bind path by reflection. It loads the class named by the moniker and
        /// scans its public properties for one named binds[bindArrayIndex]. An interface-typed
        /// match is followed by recursing into a derived moniker with the next index. Any other
        /// match records parent moniker, full type name and "E" for enums or "P" otherwise. With no
        /// match, the node is left unchanged.
        /// </summary>
        private Result SetStateValues(string moniker, string bind, int bindArrayIndex, Nodes node)
        {
            Result result = Result.Success;
            string[] binds = bind.Split('.');

            string parent = null;
            string type = null;
            string systemType = "P";

            Moniker m = null;
            result = ServerApplication.GetMoniker(moniker, false, ref m);

            if (result.IsSuccess)
            {
                result = ServerApplication.LoadMonikerAssembly(m);
                if (result.IsSuccess)
                {
                    System.Type componentType = m.Assembly.GetType(m.Namespace + "." + m.ClassName);
                    PropertyInfo[] infos = componentType.GetProperties();
                    foreach (PropertyInfo info in infos)
                    {
                        // Names in this list are skipped, so these properties can never match a
                        // path segment.
                        if (Array.IndexOf("TableName|SystemLicense|SystemFlags|MonikerName|ModuleName|AssemblyName|ClassName|ComponentName|IsLoaded|IsDirty|AutoLoad|Children|PrimaryTableName|Row|IsCheckedOut|PrimaryKey|ProcessCollectionsRecursively|Undefined|Password|Item|Data".
                            Split('|'), info.Name) == -1)
                        {
                            if (info.Name == binds[bindArrayIndex])
                            {

                                if (info.PropertyType.IsInterface)
                                {
                                    string temp = info.PropertyType.FullName;
                                    string check = temp.Substring(temp.LastIndexOf(".") + 1);
                                    // Drops the first character of the interface's simple name,
                                    // turning "Ns.ICustomer" into the moniker "Ns.Customer".
                                    check = check.Substring(1);

                                    temp = temp.Substring(0, temp.LastIndexOf("."));

                                    temp = temp + "." + check;
                                    result = SetStateValues(temp, bind, bindArrayIndex + 1, node);

                                    // If the recursion fails, scanning continues with the
                                    // remaining properties. A success stops the loop.
                                    if (!result.IsSuccess) continue;
                                    break;
                                }
                                else
                                {
                                    type = info.PropertyType.FullName;
                                    parent = moniker;

                                    if (info.PropertyType.IsEnum)
                                    {
                                        systemType = "E";
                                    }

                                    node.Parent = parent;
                                    node.ObjectType = type;
                                    node.SystemType = systemType;

                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the operator list from eight fixed items. "All" adds all eight, "Bool" adds "=",
        /// "String" adds =, &lt;&gt;, LIKE and NOT LIKE, and "Int" adds =, &gt;, &lt;, &gt;= and
        /// &lt;=. Any other category adds nothing.
        /// </summary>
        private Result BuildDropDownEnums(DropDownBox dropBox, string enums)
        {
            Result result = Result.Success;


            DropDownItem ddi1 = new DropDownItem("=", "=", null);
            DropDownItem ddi2 = new DropDownItem(">", ">", null);
            DropDownItem ddi3 = new DropDownItem("<", "<", null);
            DropDownItem ddi4 = new DropDownItem(">=", ">=", null);
            DropDownItem ddi5 = new DropDownItem("<=", "<=", null);
            DropDownItem ddi6 = new DropDownItem("<>", "<>", null);
            DropDownItem ddi7 = new DropDownItem("LIKE", "LIKE", null);
            DropDownItem ddi8 = new DropDownItem("NOT LIKE", "NOT LIKE", null);

            if (enums == "All")
            {
                dropBox.Items.Add(ddi1);
                dropBox.Items.Add(ddi2);
                dropBox.Items.Add(ddi3);
                dropBox.Items.Add(ddi4);
                dropBox.Items.Add(ddi5);
                dropBox.Items.Add(ddi6);
                dropBox.Items.Add(ddi7);
                dropBox.Items.Add(ddi8);
            }
            else if (enums == "Bool")
            {
                dropBox.Items.Add(ddi1);
            }
            else if (enums == "String")
            {
                dropBox.Items.Add(ddi1);
                dropBox.Items.Add(ddi6);
                dropBox.Items.Add(ddi7);
                dropBox.Items.Add(ddi8);
            }
            else if (enums == "Int")
            {
                dropBox.Items.Add(ddi1);
                dropBox.Items.Add(ddi2);
                dropBox.Items.Add(ddi3);
                dropBox.Items.Add(ddi4);
                dropBox.Items.Add(ddi5);
            }

            

            // Preselection runs after the items are added so that the saved operator can match one
            // of them. The saved "Operation" value comes from InitView(Nodes).
            object i = this.GetStateValue(m_sOperation);
            if (i != null)
            {
                dropBox.SelectedValue = i.ToString();
            }
            

            return result;
        }

        /// <summary>
        /// Parameter order is left, top, label offset, then width. enumBind is used for both Bind
        /// and ListBindEnum.
        /// </summary>
        private DropDownBox CreateDropDownBox(string text, string ID, int leftOffset, int topOffset, int labelOffset,
    int width, bool enabled, DropDownItemCollection col, string enumBind, string moniker)
        {
            DropDownBox dropBox = new DropDownBox();
            dropBox.ID = ID;
            dropBox.LabelText = text;
            dropBox.LabelOffset = Unit.Pixel(labelOffset);
            dropBox.Width = Unit.Pixel(width);

            dropBox.Style["POSITION"] = "absolute";
            dropBox.Style["TOP"] = topOffset.ToString() + "px";
            dropBox.Style["LEFT"] = leftOffset.ToString() + "px";
            dropBox.Enabled = enabled;

            dropBox.Moniker = moniker;
            dropBox.Bind = enumBind;
            dropBox.ListBindEnum = enumBind;

            foreach (DropDownItem ddi in col)
            {
                dropBox.Items.Add(ddi);
            }

            // Preselects from the saved "Condition" state value, if there is one.
            object i = this.GetStateValue(m_sCondition);
            if (i != null)
            {
                dropBox.SelectedValue = i.ToString();
            }

            return dropBox;
        }

        /// <summary>
        /// Every element of items must be a string, or the cast in foreach throws
        /// InvalidCastException. Each string is used for both item arguments.
        /// </summary>
        private DropDownItemCollection CreateItemCollection(ArrayList items)
        {
            DropDownItemCollection col = new DropDownItemCollection();

            foreach (string i in items)
            {
                col.Add(new DropDownItem(i, i, ""));
            }

            return col;
        }

        /// <summary>
        /// Parameter order is label offset, left, top. The box's text is left for the caller to
        /// set.
        /// </summary>
        private EditBox CreateEditBox(string labelText, string ID, int labelOffset, int leftOffset, int topOffset,
            EditBox.TextFormats format, short decimalPlaces, int width)
        {
            EditBox eb = new EditBox();

            eb.LabelText = labelText;
            eb.LabelOffset = Unit.Pixel(labelOffset);
            eb.Style["POSITION"] = "absolute";
            eb.Style["TOP"] = topOffset.ToString() + "px";
            eb.Style["LEFT"] = leftOffset + "px";
            eb.FormatType = format;
            eb.DecimalPlaces = decimalPlaces;
            eb.Width = Unit.Pixel(width);
            eb.ID = ID;

            return eb;
        }

        /// <summary>
        /// Returns the first property type whose full name equals objectType. type stays null when
        /// nothing matches even though the result can still be Success, so callers must check both.
        /// </summary>
        private Result GetSystemType(string businessObject, string objectType, bool isInterface, out Type type)
        {
            type = null;

            Result result = Result.Success;
            Moniker m = null;

            result = ServerApplication.GetMoniker(businessObject, false, ref m);

            if (result.IsSuccess)
            {
                result = ServerApplication.LoadMonikerAssembly(m);
                if (result.IsSuccess)
                {
                    System.Type componentType = m.Assembly.GetType(m.Namespace + "." + m.ClassName);
                    PropertyInfo[] infos = componentType.GetProperties();
                    foreach (PropertyInfo info in infos)
                    {
                        if (info.PropertyType.FullName == objectType)
                        {
                            type = info.PropertyType;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// State keys shared by all handlers across requests. A key's string value must stay the
        /// same between the save and the read of that entry.
        /// </summary>
        private const string m_sBusinessObject = "BusinessObject";
        private const string m_sType = "Type";
        private const string m_sProperty = "Property";
        private const string m_sBind = "Bind";
        private const string m_sObjectType = "ObjectType";
        private const string m_sSystemTypeChar = "SystemTypeChar";
        private const string m_sParentName = "ParentName";
        private const string m_sOperation = "Operation";
        private const string m_sCondition = "Condition";
        private const string m_sUpdate = "Updating";
        private const string m_sNode = "FilterNode";

		#endregion
    }
}
