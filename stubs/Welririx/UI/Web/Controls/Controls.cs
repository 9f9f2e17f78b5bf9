// Stand-in for the Welririx web controls (Welririx.UI.Web.Controls): server controls on System.Web's WebControl. Not the real product.
namespace Welririx.UI.Web.Controls
{
	using System;
	using System.Collections;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;

	/// <summary>
	/// A control whose value the applet reads and sets.
	/// </summary>
	public interface IValueControl
	{
		object Value { get; set; }
	}

	/// <summary>
	/// A page of an applet's view.
	/// </summary>
	public class InfoViewerPage : System.Web.UI.Page
	{
		/// <summary>
		/// The title shown above the view.
		/// </summary>
		public string HeaderTitle
		{
			get { return Title; }
			set { Title = value; }
		}
	}

	public class Page : System.Web.UI.Page
	{
	}

	public class NavigationBar : WebControl
	{
	}

	public class Button : WebControl
	{
	}

	public class Label : WebControl
	{
	}

	public class GroupBox : WebControl
	{
	}

	public class SearchGridLayout : WebControl
	{
	}

	/// <summary>
	/// Holds the view of a child applet.
	/// </summary>
	public class UserControlContainer : WebControl
	{
	}

	/// <summary>
	/// A column of the view's grid, bound to "ComponentID.Column".
	/// </summary>
	public class GridColumn : WebControl
	{
		public string Bind { get; set; }
	}

	/// <summary>
	/// One row of a grid: its key and its cells.
	/// </summary>
	[Serializable]
	public class GridRow
	{
		public GridRow(string key, string[] cells)
		{
			Key		= key;
			Cells	= cells;
		}

		public string Key { get; private set; }
		public string[] Cells { get; private set; }
	}

	/// <summary>
	/// The rows of a grid and the selected one (-1 for none).
	/// </summary>
	[Serializable]
	public class GridState
	{
		private ArrayList m_Rows = new ArrayList();

		public GridState()
		{
			SelectedIndex = -1;
		}

		public ArrayList Rows
		{
			get { return m_Rows; }
		}

		public int SelectedIndex { get; set; }
	}

	public class Grid : WebControl, IValueControl
	{
		private GridState m_State = new GridState();

		public object Value
		{
			get { return m_State; }
			set { m_State = (GridState)value; }
		}
	}

	public class EditBox : WebControl, IValueControl
	{
		public enum TextFormats
		{
			CharacterMask,
			OpenNumeric
		}

		public EditBox()
		{
			Text = String.Empty;
		}

		public string Text { get; set; }
		public string LabelText { get; set; }
		public Unit LabelOffset { get; set; }
		public TextFormats FormatType { get; set; }
		public short DecimalPlaces { get; set; }

		/// <summary>
		/// The column the box holds, as "ComponentID.Column".
		/// </summary>
		public string Bind { get; set; }

		public object Value
		{
			get { return Text; }
			set { Text = value == null ? String.Empty : value.ToString(); }
		}
	}

	public class DropDownItem : WebControl
	{
		public DropDownItem()
		{
		}

		public DropDownItem(string text, string value, string toolTip)
		{
			Text	= text;
			Value	= value;
			ToolTip	= toolTip;
		}

		public string Text { get; set; }
		public string Value { get; set; }
	}

	public class DropDownItemCollection : CollectionBase
	{
		public void Add(DropDownItem item)
		{
			List.Add(item);
		}
	}

	public class DropDownBox : WebControl, IValueControl
	{
		private DropDownItemCollection m_Items = new DropDownItemCollection();

		public DropDownBox()
		{
			SelectedValue = String.Empty;
		}

		public string LabelText { get; set; }
		public Unit LabelOffset { get; set; }
		public string SelectedValue { get; set; }
		public string Moniker { get; set; }
		public string Bind { get; set; }
		public string ListBindEnum { get; set; }

		public DropDownItemCollection Items
		{
			get { return m_Items; }
		}

		/// <summary>
		/// Offers the names of an enum, optionally after an empty item.
		/// </summary>
		public Result SetItemsFromEnum(Type enumType, bool addEmpty, bool useValues)
		{
			if (!enumType.IsEnum)
			{
				return new Result(45001, ResultSeverity.ERR_SEVERE, enumType.FullName + " is not an enum");
			}
			if (addEmpty)
			{
				m_Items.Add(new DropDownItem(String.Empty, String.Empty, null));
			}
			foreach (object value in Enum.GetValues(enumType))
			{
				string name = Enum.GetName(enumType, value);
				m_Items.Add(new DropDownItem(name, useValues ? Convert.ToInt64(value).ToString() : name, null));
			}
			return Result.Success;
		}

		/// <summary>
		/// The selected item's value; with items and none of them selected, the first one's, as a browser posts it.
		/// </summary>
		public object Value
		{
			get
			{
				string first = null;
				foreach (DropDownItem item in m_Items)
				{
					if (item.Value == SelectedValue)
					{
						return SelectedValue;
					}
					first = first ?? item.Value;
				}
				return first ?? SelectedValue;
			}
			set { SelectedValue = value == null ? String.Empty : value.ToString(); }
		}
	}
}
