// Stand-in for the Welririx tree control (Welririx.UI.Web.Controls): nodes, context menus and selection. Not the real product.
namespace Welririx.UI.Web.Controls
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Web.UI.WebControls;

	/// <summary>
	/// A context-menu entry that calls an applet method.
	/// </summary>
	[Serializable]
	public class MenuCommand
	{
		public MenuCommand(string text, string methodName)
		{
			Text		= text;
			MethodName	= methodName;
		}

		public string Text { get; private set; }
		public string MethodName { get; private set; }

		/// <summary>
		/// Script the browser runs first; the command goes on when it answers true.
		/// </summary>
		public string ClientRule { get; set; }
	}

	[Serializable]
	public class MenuCommandCollection : CollectionBase
	{
		public void Add(MenuCommand command)
		{
			List.Add(command);
		}
	}

	[Serializable]
	public class TreeNodeWebCollection : CollectionBase
	{
		public void Add(TreeNodeWeb node)
		{
			List.Add(node);
		}

		public TreeNodeWeb this[int index]
		{
			get { return (TreeNodeWeb)List[index]; }
			internal set { List[index] = value; }
		}

		internal int IndexOf(TreeNodeWeb node)
		{
			return List.IndexOf(node);
		}
	}

	/// <summary>
	/// A node of a tree.
	/// </summary>
	[Serializable]
	public class TreeNodeWeb
	{
		private TreeNodeWebCollection	m_Children		= new TreeNodeWebCollection();
		private MenuCommandCollection	m_ContextMenu	= new MenuCommandCollection();

		public TreeNodeWeb(string nodeId, string displayText)
		{
			NodeId				= nodeId;
			DisplayText			= displayText;
			MightHaveChildren	= true;
		}

		public string NodeId { get; private set; }
		public string DisplayText { get; set; }
		public string IconUrl { get; set; }
		public bool IsSortedByText { get; set; }
		public bool MightHaveChildren { get; set; }
		public bool IsInitiallyExpanded { get; set; }

		public TreeNodeWebCollection Children
		{
			get { return m_Children; }
		}

		public MenuCommandCollection ContextMenu
		{
			get { return m_ContextMenu; }
		}

		/// <summary>
		/// This node or the descendant with an id, and its parent; null when there is none.
		/// </summary>
		internal TreeNodeWeb Find(string nodeId, out TreeNodeWeb parent)
		{
			parent = null;
			if (NodeId == nodeId)
			{
				return this;
			}
			foreach (TreeNodeWeb child in m_Children)
			{
				TreeNodeWeb found = child.Find(nodeId, out parent);
				if (found != null)
				{
					if (parent == null)
					{
						parent = this;
					}
					return found;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The node the user acted on and the nodes selected.
	/// </summary>
	[Serializable]
	public class TreeSelectionState
	{
		private StringCollection m_SelectedNodeIds = new StringCollection();

		public string ActionNodeId { get; set; }

		public StringCollection SelectedNodeIds
		{
			get { return m_SelectedNodeIds; }
		}
	}

	public class Tree : WebControl, IValueControl
	{
		private TreeNodeWeb			m_RootNode	= new TreeNodeWeb(String.Empty, String.Empty);
		private TreeSelectionState	m_Selection	= new TreeSelectionState();

		/// <summary>
		/// The hidden node that holds the tree's top nodes.
		/// </summary>
		public TreeNodeWeb RootNode
		{
			get { return m_RootNode; }
		}

		public object Value
		{
			get { return m_Selection; }
			set { m_Selection = (TreeSelectionState)value; }
		}

		internal TreeNodeWeb Find(string nodeId, out TreeNodeWeb parent)
		{
			return m_RootNode.Find(nodeId, out parent);
		}
	}
}
