// Stand-in for the Welririx applet page (Welririx.UI.Web): a view, read from its markup, with the controls its code-behind gets by id. Not the real product.
namespace Welririx.UI.Web
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Text.RegularExpressions;
	using System.Web.UI;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.UI.Web.Controls;

	/// <summary>
	/// The view an applet shows, in a window of its own or in its parent's container.
	/// </summary>
	public class AppletPage
	{
		private static readonly Regex m_Directive	= new Regex("<%@\\s*(?:Page|Control)[^%]*Inherits=\"([^\"]+)\"");
		private static readonly Regex m_Tag			= new Regex("<wx:(\\w+)((?:\\s+\\w+=\"[^\"]*\")*)\\s*/?>");
		private static readonly Regex m_Attribute	= new Regex("(\\w+)=\"([^\"]*)\"");

		private AppletHost	m_Host;
		private string		m_sViewPage;
		private Control		m_View;

		/// <summary>
		/// Reads a view's markup, creates its controls, sets the code-behind's fields by id, and raises Init and Load.
		/// </summary>
		internal AppletPage(AppletHost host, string pageUrl)
		{
			m_Host		= host;
			m_sViewPage	= pageUrl.Substring(pageUrl.LastIndexOf("/") + 1);
			string markup = ReadMarkup(m_sViewPage);
			Match directive = m_Directive.Match(markup);
			m_View = (Control)Activator.CreateInstance(ServerApplication.FindType(directive.Groups[1].Value));
			foreach (Match tag in m_Tag.Matches(markup))
			{
				Control control = (Control)Activator.CreateInstance(typeof(Tree).Assembly.GetType(typeof(Tree).Namespace + "." + tag.Groups[1].Value, true));
				foreach (Match attribute in m_Attribute.Matches(tag.Groups[2].Value))
				{
					string name = attribute.Groups[1].Value;
					if (name == "id")
					{
						control.ID = attribute.Groups[2].Value;
						FieldInfo field = m_View.GetType().GetField(control.ID, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
						if (field != null)
						{
							field.SetValue(m_View, control);
						}
					}
					else if (name != "runat")
					{
						control.GetType().GetProperty(name).SetValue(control, attribute.Groups[2].Value, null);
					}
				}
				m_View.Controls.Add(control);
			}
			Raise("OnInit");
			Raise("OnLoad");
		}

		private static string ReadMarkup(string viewPage)
		{
			ServerApplication.LoadBin();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Stream stream = assembly.IsDynamic ? null : assembly.GetManifestResourceStream(viewPage);
				if (stream != null)
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						return reader.ReadToEnd();
					}
				}
			}
			throw new FileNotFoundException("No view " + viewPage);
		}

		private void Raise(string method)
		{
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_View, new object[] { EventArgs.Empty });
		}

		internal AppletHost Host
		{
			get { return m_Host; }
		}

		/// <summary>
		/// The bare file name of the view.
		/// </summary>
		public string ViewPage
		{
			get { return m_sViewPage; }
		}

		public string ImagePath
		{
			get { return m_Host.ImagePath; }
		}

		public Control View
		{
			get { return m_View; }
		}

		/// <summary>
		/// Applies a command to the page's controls and keeps it for the host to print.
		/// </summary>
		public Result AddCommand(Command command)
		{
			Result result = command.Apply(this);
			m_Host.Log.Add(command.ToString() + (result.IsSuccess ? String.Empty : " -> " + result));
			return result;
		}

		/// <summary>
		/// The control with an id, at any depth of the view.
		/// </summary>
		public Control FindControl(string id)
		{
			return Find(m_View, id);
		}

		private static Control Find(Control parent, string id)
		{
			foreach (Control child in parent.Controls)
			{
				Control found = child.ID == id ? child : Find(child, id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
