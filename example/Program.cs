/*
 * Drives an applet host from the console. It signs a fixed user in against a data provider seeded
 * from its default file. It opens an applet if command-line arguments are given, then reads one
 * command per line until end of input or "quit". Execute dispatches each line on its first word,
 * turns any exception into a failed Result, then prints and clears the host's log before reporting
 * the failure. Show walks the active window's controls recursively and prints values, drop-down
 * items, tree nodes and grid rows.
 */
namespace Welririx.Core.Filter.Example
{
	using System;
	using System.Collections;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;
	using Welririx.Core.Data;
	using Welririx.Core.Security;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Plays the web host's part: signs the stand-in user in, opens applets and passes the user's actions on.
	/// Lines: open MONIKER [KEY] | set CONTROL VALUE | pick TREE NODE | row GRID N | do METHOD | close | show | quit
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			AppletHost host = new AppletHost(User.SignIn("filter-admin", new DataProvider(DataProvider.DefaultSeedFile)), "~/Images/");
			Console.WriteLine("signed in as " + host.User.Name);
			if (args.Length > 0)
			{
				// The arguments are joined into an "open" line, so "Foo KEY" follows the same path
				// as typing "open Foo KEY".
				Execute(host, "open " + String.Join(" ", args));
			}
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				if (line.Trim().Length > 0 && !line.StartsWith("#"))
				{
					Console.WriteLine("> " + line);
					Execute(host, line.Trim());
				}
			}
			return 0;
		}

		private static void Execute(AppletHost host, string line)
		{
			// Splitting into at most three words keeps spaces in the last one: "set Name John
			// Smith" gives control "Name" and value "John Smith"; a missing word throws and is
			// caught below.
			string[] words = line.Split(new char[] { ' ' }, 3);
			string verb = words[0];
			Result result = Result.Success;
			try
			{
				if (verb == "open")
				{
					result = host.Open(words[1], words.Length > 2 ? words[2] : null);
				}
				else if (host.ActiveApplet == null)
				{
					// Every verb except "open" needs an active applet, so Find and Show never see
					// a null ActiveApplet.
					result = new Result(1, ResultSeverity.ERR_SEVERE, "no window is open");
				}
				else if (verb == "set")
				{
					((IValueControl)Find(host, words[1])).Value = words.Length > 2 ? words[2] : String.Empty;
				}
				else if (verb == "pick")
				{
					// The picked node becomes both the action node and the only selected node
					// before the state is assigned to the tree.
					TreeSelectionState selection = new TreeSelectionState();
					selection.ActionNodeId = words[2];
					selection.SelectedNodeIds.Add(words[2]);
					((Tree)Find(host, words[1])).Value = selection;
				}
				else if (verb == "row")
				{
					((GridState)((Grid)Find(host, words[1])).Value).SelectedIndex = int.Parse(words[2]);
				}
				else if (verb == "do")
				{
					result = host.Do(words[1]);
				}
				else if (verb == "close")
				{
					result = host.Close();
				}
				else if (verb == "show")
				{
					Show(host);
				}
				else
				{
					result = new Result(1, ResultSeverity.ERR_SEVERE, "unknown line: " + line);
				}
			}
			catch (Exception e)
			{
				// Wrong control types, failed parses and missing controls all end here as code 2;
				// the stack trace is appended only when FILTERHOST_TRACE is set.
				result = new Result(2, ResultSeverity.ERR_SEVERE, e.GetType().Name + ": " + e.Message + (Environment.GetEnvironmentVariable("FILTERHOST_TRACE") != null ? e.StackTrace : String.Empty));
			}
			// The log is printed even after a failure and then cleared, so each line shows only
			// its own entries.
			foreach (string entry in host.Log)
			{
				Console.WriteLine("  " + entry);
			}
			host.Log.Clear();
			if (!result.IsSuccess)
			{
				Console.WriteLine("  failed: " + result);
			}
		}

		private static Control Find(AppletHost host, string id)
		{
			// A null is turned into an exception so that Execute reports the missing id instead of
			// failing on a cast.
			Control control = host.ActiveApplet.Page.FindControl(id);
			if (control == null)
			{
				throw new ArgumentException("no control " + id);
			}
			return control;
		}

		private static void Show(AppletHost host)
		{
			AppletPage page = host.ActiveApplet.Page;
			Console.WriteLine("  window " + page.ViewPage + " (" + host.ActiveApplet.GetType().Name + ")");
			Show(page.View, "    ");
		}

		private static void Show(Control parent, string indent)
		{
			foreach (Control control in parent.Controls)
			{
				string line = indent + control.GetType().Name + " " + control.ID;
				WebControl web = control as WebControl;
				if (web != null && !web.Enabled)
				{
					line += " (disabled)";
				}
				if (control is EditBox || control is DropDownBox)
				{
					line += " = \"" + ((IValueControl)control).Value + "\"";
				}
				if (control is LiteralControl)
				{
					line += ((LiteralControl)control).Text;
				}
				Console.WriteLine(line);
				if (control is DropDownBox)
				{
					foreach (DropDownItem item in ((DropDownBox)control).Items)
					{
						Console.WriteLine(indent + "  item " + item.Value);
					}
				}
				if (control is Tree)
				{
					Show(((Tree)control).RootNode, indent + "  ");
				}
				if (control is Grid)
				{
					// The selected row is marked with "*": with SelectedIndex 1, the rows print as
					// "row 0" and "row 1*".
					GridState grid = (GridState)((Grid)control).Value;
					for (int i = 0; i < grid.Rows.Count; i++)
					{
						GridRow row = (GridRow)grid.Rows[i];
						Console.WriteLine(indent + "  row " + i + (i == grid.SelectedIndex ? "*" : "") + " [" + row.Key + "] " + String.Join(" | ", row.Cells));
					}
				}
				// Every control's children are listed after the control's own details, including
				// those of trees and grids.
				Show(control, indent + "  ");
			}
		}

		private static void Show(TreeNodeWeb node, string indent)
		{
			// The sort works on a copy, so the node's own child order is left unchanged.
			ArrayList children = new ArrayList(node.Children);
			if (node.IsSortedByText)
			{
				children.Sort(new NodeTextComparer());
			}
			foreach (TreeNodeWeb child in children)
			{
				string menu = String.Empty;
				foreach (MenuCommand command in child.ContextMenu)
				{
					// The first command opens the brace, and later ones are joined with ", ",
					// giving " {Text -> Method, ...}".
					menu += (menu.Length > 0 ? ", " : " {") + command.Text + " -> " + command.MethodName;
				}
				Console.WriteLine(indent + child.NodeId + " \"" + child.DisplayText + "\"" + (menu.Length > 0 ? menu + "}" : String.Empty));
				Show(child, indent + "  ");
			}
		}

		private class NodeTextComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				// The comparison is ordinal, so uppercase display texts sort before lowercase
				// ones.
				return String.CompareOrdinal(((TreeNodeWeb)x).DisplayText, ((TreeNodeWeb)y).DisplayText);
			}
		}
	}
}
