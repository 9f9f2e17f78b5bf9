// Stand-in for the Welririx page commands (Welririx.UI.Web.Controls): what an applet tells the browser, applied to the page's controls. Not the real product.
namespace Welririx.UI.Web.Controls
{
	using System;
	using System.Web.UI;
	using Welririx.Core;
	using Welririx.UI.Web;

	/// <summary>
	/// A command an applet adds to its page.
	/// </summary>
	public abstract class Command
	{
		/// <summary>
		/// Does to the page's controls what the browser does.
		/// </summary>
		internal abstract Result Apply(AppletPage page);

		internal static Result Missing(string what)
		{
			return new Result(45010, ResultSeverity.ERR_SEVERE, what + " was not found");
		}
	}

	/// <summary>
	/// A command on one node of a tree.
	/// </summary>
	public abstract class TreeCommand : Command
	{
		private string m_sTreeId;
		private string m_sNodeId;

		protected TreeCommand(string treeId, string nodeId)
		{
			m_sTreeId = treeId;
			m_sNodeId = nodeId;
		}

		internal override Result Apply(AppletPage page)
		{
			Tree tree = page.FindControl(m_sTreeId) as Tree;
			if (tree == null)
			{
				return Missing("Tree " + m_sTreeId);
			}
			TreeNodeWeb parent;
			TreeNodeWeb node = tree.Find(m_sNodeId, out parent);
			if (node == null)
			{
				return Missing("Node " + m_sNodeId + " of " + m_sTreeId);
			}
			Apply(tree, node, parent);
			return Result.Success;
		}

		protected abstract void Apply(Tree tree, TreeNodeWeb node, TreeNodeWeb parent);

		public override string ToString()
		{
			return GetType().Name + " " + m_sTreeId + " " + m_sNodeId;
		}
	}

	/// <summary>
	/// Adds a top node to a tree.
	/// </summary>
	public class CmdAddRootTreeNode : TreeCommand
	{
		private TreeNodeWeb m_Node;

		public CmdAddRootTreeNode(string treeId, TreeNodeWeb rootNode)
			: base(treeId, String.Empty)
		{
			m_Node = rootNode;
		}

		protected override void Apply(Tree tree, TreeNodeWeb node, TreeNodeWeb parent)
		{
			node.Children.Add(m_Node);
		}

		public override string ToString()
		{
			return base.ToString() + m_Node.NodeId;
		}
	}

	/// <summary>
	/// Removes a node's children.
	/// </summary>
	public class CmdResetNode : TreeCommand
	{
		public CmdResetNode(string treeId, string nodeId)
			: base(treeId, nodeId)
		{
		}

		protected override void Apply(Tree tree, TreeNodeWeb node, TreeNodeWeb parent)
		{
			node.Children.Clear();
		}
	}

	/// <summary>
	/// Tells the tree that a node has no children left to load.
	/// </summary>
	public class CmdNoMoreTreeNodes : TreeCommand
	{
		public CmdNoMoreTreeNodes(string treeId, string nodeId)
			: base(treeId, nodeId)
		{
		}

		protected override void Apply(Tree tree, TreeNodeWeb node, TreeNodeWeb parent)
		{
			node.MightHaveChildren = false;
		}
	}

	/// <summary>
	/// Puts a new node in the place of a node.
	/// </summary>
	public class CmdTreeReplaceNode : TreeCommand
	{
		private TreeNodeWeb m_Replacement;

		public CmdTreeReplaceNode(string treeId, string nodeId, TreeNodeWeb replacement)
			: base(treeId, nodeId)
		{
			m_Replacement = replacement;
		}

		protected override void Apply(Tree tree, TreeNodeWeb node, TreeNodeWeb parent)
		{
			parent.Children[parent.Children.IndexOf(node)] = m_Replacement;
		}
	}

	/// <summary>
	/// Adds a child node, and opens the parent when asked to.
	/// </summary>
	public class CmdAddTreeNode : TreeCommand
	{
		private TreeNodeWeb	m_Node;
		private bool		m_bExpandParent;

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node)
			: this(treeId, parentNodeId, node, false)
		{
		}

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node, bool expandParent)
			: base(treeId, parentNodeId)
		{
			m_Node			= node;
			m_bExpandParent	= expandParent;
		}

		protected override void Apply(Tree tree, TreeNodeWeb node, TreeNodeWeb parent)
		{
			node.Children.Add(m_Node);
			node.IsInitiallyExpanded |= m_bExpandParent;
		}

		public override string ToString()
		{
			return base.ToString() + " " + m_Node.NodeId;
		}
	}

	/// <summary>
	/// Gives a node context-menu entries, in place of its old ones when asked to.
	/// </summary>
	public class CmdAddTreeContextMenuCommands : TreeCommand
	{
		private bool					m_bReplace;
		private MenuCommandCollection	m_Commands;

		public CmdAddTreeContextMenuCommands(string treeId, string nodeId, bool replace, MenuCommandCollection commands)
			: base(treeId, nodeId)
		{
			m_bReplace	= replace;
			m_Commands	= commands;
		}

		protected override void Apply(Tree tree, TreeNodeWeb node, TreeNodeWeb parent)
		{
			if (m_bReplace)
			{
				node.ContextMenu.Clear();
			}
			foreach (MenuCommand command in m_Commands)
			{
				node.ContextMenu.Add(command);
			}
		}
	}

	/// <summary>
	/// Fills a container with HTML, or with a child applet's view; empty content empties it.
	/// </summary>
	public class CmdSwapControlContent : Command
	{
		private string	m_sControlId;
		private Control	m_Content;

		public CmdSwapControlContent(string controlId, string content)
		{
			m_sControlId	= controlId;
			m_Content		= content.Length == 0 ? null : new LiteralControl(content);
		}

		internal CmdSwapControlContent(string controlId, Control view)
		{
			m_sControlId	= controlId;
			m_Content		= view;
		}

		internal override Result Apply(AppletPage page)
		{
			Control container = page.FindControl(m_sControlId);
			if (container == null)
			{
				return Missing("Container " + m_sControlId);
			}
			container.Controls.Clear();
			if (m_Content != null)
			{
				container.Controls.Add(m_Content);
			}
			return Result.Success;
		}

		public override string ToString()
		{
			return "CmdSwapControlContent " + m_sControlId + (m_Content == null ? " emptied" : " filled");
		}
	}

	/// <summary>
	/// Shows a message box.
	/// </summary>
	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType
		{
			MBT_INFO,
			MBT_ERROR
		}

		public enum MessageBoxButton
		{
			MB_OK
		}

		private string				m_sText;
		private MessageBoxType		m_eType;
		private MessageBoxButton	m_eButtons;

		internal CmdShowMessageBox(string text, MessageBoxType type, MessageBoxButton buttons)
		{
			m_sText		= text;
			m_eType		= type;
			m_eButtons	= buttons;
		}

		internal override Result Apply(AppletPage page)
		{
			page.Host.Messages.Add(m_sText);
			return Result.Success;
		}

		public override string ToString()
		{
			return "CmdShowMessageBox " + m_eType + " [" + m_eButtons + "] " + m_sText;
		}
	}
}
