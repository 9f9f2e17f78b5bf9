// Stand-in for the Welririx search applet (Welririx.Search): criteria from bound edit boxes, matching rows into the view's grid. Not the real product.
namespace Welririx.Search
{
	using System;
	using System.Data;
	using System.Web.UI;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Looks up rows of the collections in CompList by the view's bound edit boxes and shows them in its grid.
	/// </summary>
	public abstract class SearchApplet : InfoViewerApplet
	{
		/// <summary>
		/// True: the search waits for the user; false: it runs as the view opens.
		/// </summary>
		protected bool SearchPerformFromWindow { get; set; }

		/// <summary>
		/// Opens the view in a window of its own, or in the current one.
		/// </summary>
		protected Result InitView(bool openWindow, string pageUrl)
		{
			return openWindow ? OpenWindow(pageUrl) : SetViewPage(pageUrl);
		}

		/// <summary>
		/// Opens the view, in a modal window when asked.
		/// </summary>
		protected Result InitView(bool openWindow, bool modal, string pageUrl)
		{
			return openWindow && modal ? OpenModalWindow(pageUrl, 0, 0, GetType().Name) : InitView(openWindow, pageUrl);
		}

		protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();
			if (result.IsSuccess && !SearchPerformFromWindow)
			{
				result = PerformSearch();
			}
			return result;
		}

		/// <summary>
		/// Empties the grid, then adds the matching rows of each collection in CompList.
		/// </summary>
		public virtual Result PerformSearch()
		{
			Result result = Result.Success;
			GridState grid = Grid;
			grid.Rows.Clear();
			grid.SelectedIndex = -1;
			foreach (string id in CompList.IDs)
			{
				ComponentCollection collection = CompList.GetByID(id) as ComponentCollection;
				if (collection != null)
				{
					result += AddGridRows(grid, id + "." + collection.KeyColumn);
				}
			}
			return result;
		}

		/// <summary>
		/// Adds the rows of one collection that match the criteria.
		/// </summary>
		/// <param name="comp">Componentname.ColumnName: the collection's id in CompList and its key column.</param>
		protected virtual Result AddGridRows(GridState grid, string comp)
		{
			string id = comp.Substring(0, comp.IndexOf("."));
			string key = comp.Substring(comp.IndexOf(".") + 1);
			string filter = String.Empty;
			foreach (Control control in Controls(Page.View))
			{
				EditBox box = control as EditBox;
				if (box != null && box.Bind != null && box.Bind.StartsWith(id + ".") && box.Text.Trim().Length > 0)
				{
					filter += (filter.Length > 0 ? " AND " : String.Empty) + box.Bind.Substring(id.Length + 1) + " LIKE '%" + SchemaLoader.Escape(box.Text.Trim()) + "%'";
				}
			}
			foreach (DataRow row in ((ComponentCollection)CompList.GetByID(id)).Select(filter))
			{
				System.Collections.ArrayList cells = new System.Collections.ArrayList();
				foreach (Control control in Controls(Page.View))
				{
					GridColumn column = control as GridColumn;
					if (column != null && column.Bind.StartsWith(id + "."))
					{
						cells.Add(row[column.Bind.Substring(id.Length + 1)].ToString());
					}
				}
				grid.Rows.Add(new GridRow(row[key].ToString(), (string[])cells.ToArray(typeof(string))));
			}
			return Result.Success;
		}

		/// <summary>
		/// Closes with the key of the selected row.
		/// </summary>
		public virtual Result SelectRecord()
		{
			GridState grid = Grid;
			if (grid.SelectedIndex < 0 || grid.SelectedIndex >= grid.Rows.Count)
			{
				return OpenMessageBox("Select a row first");
			}
			return CloseView(((GridRow)grid.Rows[grid.SelectedIndex]).Key);
		}

		/// <summary>
		/// Empties the criteria and the grid.
		/// </summary>
		public virtual Result ClearForm()
		{
			foreach (Control control in Controls(Page.View))
			{
				EditBox box = control as EditBox;
				if (box != null && box.Bind != null)
				{
					box.Text = String.Empty;
				}
			}
			Grid.Rows.Clear();
			Grid.SelectedIndex = -1;
			return Result.Success;
		}

		private GridState Grid
		{
			get
			{
				foreach (Control control in Controls(Page.View))
				{
					if (control is Grid)
					{
						return (GridState)((Grid)control).Value;
					}
				}
				return null;
			}
		}

		private static System.Collections.IEnumerable Controls(Control parent)
		{
			System.Collections.ArrayList all = new System.Collections.ArrayList();
			foreach (Control child in parent.Controls)
			{
				all.Add(child);
				all.AddRange((System.Collections.ICollection)Controls(child));
			}
			return all;
		}
	}
}
