// Stand-in for the Welririx applet base classes (Welririx.UI.Web): the applet life, its view, state and child applets. Not the real product.
namespace Welririx.UI.Web
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Security;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;

	/// <summary>
	/// A server-side controller with a view.
	/// </summary>
	public abstract class VisualApplet
	{
		private const string m_sCompList = "VisualApplet.CompList";

		private AppletHost		m_Host;
		private VisualApplet	m_Parent;
		private EventDelegate	m_OnClosed;
		private string			m_sMoniker;
		private string			m_sContainerId;
		private AppletPage		m_Page;
		private bool			m_bViewLoaded;
		private object[]		m_CloseValues;
		private ComponentList	m_CompList;
		private Hashtable		m_State		= new Hashtable();
		private ArrayList		m_Children	= new ArrayList();

		protected VisualApplet()
		{
		}

		#region Life

		/// <summary>
		/// Creates an applet by moniker; fails for an unknown moniker.
		/// </summary>
		internal static Result Create(AppletHost host, VisualApplet parent, string moniker, EventDelegate onClosed, out VisualApplet applet)
		{
			applet = null;
			Moniker m = null;
			Result result = ServerApplication.GetMoniker(moniker, true, ref m);
			if (result.IsSuccess)
			{
				applet				= (VisualApplet)Activator.CreateInstance(m.Assembly.GetType(m.Namespace + "." + m.ClassName));
				applet.m_Host		= host;
				applet.m_Parent		= parent;
				applet.m_OnClosed	= onClosed;
				applet.m_sMoniker	= moniker;
			}
			return result;
		}

		/// <summary>
		/// SetDefaultValues, the InitView that fits the argument, the view, InitialLoad.
		/// </summary>
		internal Result Start(object[] args)
		{
			Result result = SetDefaultValues();
			if (result.IsSuccess)
			{
				object key = args == null || args.Length == 0 ? null : args[0];
				MethodInfo exact = key == null ? null : GetType().GetMethod("InitView", new Type[] { key.GetType() });
				if (key == null)
				{
					result = InitView();
				}
				else if (exact != null && exact.GetParameters()[0].ParameterType != typeof(object))
				{
					result = Invoke(exact, new object[] { key });
				}
				else
				{
					result = InitView(key);
				}
			}
			if (result.IsSuccess && m_Page != null)
			{
				result = InitialLoad();
			}
			return Finish(result);
		}

		/// <summary>
		/// An event: the state is retrieved, the method runs, the state is saved.
		/// </summary>
		internal Result Run(EventDelegate method, params object[] args)
		{
			Result result = RetrieveStateSettings();
			if (result.IsSuccess)
			{
				result = method(args);
			}
			return Finish(result);
		}

		/// <summary>
		/// Calls a public method of the applet by name.
		/// </summary>
		internal Result Call(string methodName, params object[] args)
		{
			MethodInfo method = GetType().GetMethod(methodName);
			if (method == null)
			{
				return new Result(46001, ResultSeverity.ERR_SEVERE, GetType().Name + " has no method " + methodName);
			}
			return Run(delegate(object[] values) { return Invoke(method, values); }, args);
		}

		/// <summary>
		/// Calls a method of the applet by reflection; its own exception comes through unwrapped.
		/// </summary>
		private Result Invoke(MethodInfo method, object[] args)
		{
			try
			{
				return (Result)method.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		private Result Finish(Result result)
		{
			if (m_bViewLoaded)
			{
				m_bViewLoaded = false;
				result += InitialLoad(m_Page.ViewPage);
			}
			if (m_CloseValues != null)
			{
				return result + Close(m_CloseValues);
			}
			SaveStateSettings(false);
			return result;
		}

		/// <summary>
		/// Closes the applet; a parent's callback gets the values it closed with.
		/// </summary>
		internal Result Close(object[] values)
		{
			SaveStateSettings(true);
			CleanUpStateSettings();
			m_Host.CloseWindow(this);
			if (values != null && m_OnClosed != null)
			{
				return m_Parent.Run(m_OnClosed, values);
			}
			if (values != null)
			{
				m_Host.Log.Add("closed with " + String.Join(", ", Array.ConvertAll(values, delegate(object value) { return Convert.ToString(value); })));
			}
			return Result.Success;
		}

		#endregion

		#region Overridables

		protected abstract string PageUrl { get; }

		public abstract Result InitView();

		public virtual Result InitView(object key)
		{
			return InitView();
		}

		/// <summary>
		/// Runs once the first view is open.
		/// </summary>
		protected virtual Result InitialLoad()
		{
			return m_Page != null ? Result.Success : new Result(46002, ResultSeverity.ERR_SEVERE, "No view is open");
		}

		/// <summary>
		/// Runs each time a view page is loaded.
		/// </summary>
		protected virtual Result InitialLoad(string id)
		{
			return m_Page.ViewPage == id ? Result.Success : new Result(46003, ResultSeverity.ERR_SEVERE, id + " is not the view");
		}

		protected virtual Result SetDefaultValues()
		{
			m_CompList = new ComponentList(CurrentUser);
			return Result.Success;
		}

		protected virtual void CleanUpStateSettings()
		{
			m_State.Clear();
		}

		protected virtual Result RetrieveStateSettings()
		{
			m_CompList = (ComponentList)GetStateValue(m_sCompList);
			return Result.Success;
		}

		protected virtual void SaveStateSettings(bool final)
		{
			SaveStateValue(m_sCompList, m_CompList);
		}

		#endregion

		#region Context

		/// <summary>
		/// The folder of the applet's pages.
		/// </summary>
		protected string PagePath
		{
			get { return "~/" + GetType().Namespace.Replace('.', '/'); }
		}

		public AppletPage Page
		{
			get { return m_Page; }
		}

		protected ViewContext VContext
		{
			get { return new ViewContext(m_Page); }
		}

		protected User CurrentUser
		{
			get { return m_Host.User; }
		}

		protected ComponentList CompList
		{
			get { return m_CompList; }
		}

		protected IComponent NewComponent(string moniker)
		{
			return (IComponent)ServerApplication.NewComponent(moniker, null, CurrentUser);
		}

		protected object NewComponent(string moniker, User user)
		{
			return ServerApplication.NewComponent(moniker, null, user);
		}

		#endregion

		#region Controls and state

		protected object GetControlValue(string controlId)
		{
			IValueControl control = FindControl(controlId) as IValueControl;
			return control == null ? null : control.Value;
		}

		protected Result SetControlValue(string controlId, object value)
		{
			IValueControl control = FindControl(controlId) as IValueControl;
			if (control == null)
			{
				return new Result(46004, ResultSeverity.ERR_SEVERE, "No control " + controlId);
			}
			control.Value = value;
			return Result.Success;
		}

		/// <summary>
		/// Sets an attribute of a control, or takes it away; "Enabled" enables or disables the control.
		/// </summary>
		protected Result SetControlAttribute(string controlId, string attribute, string value, bool set)
		{
			WebControl control = FindControl(controlId) as WebControl;
			if (control == null)
			{
				return new Result(46004, ResultSeverity.ERR_SEVERE, "No control " + controlId);
			}
			if (attribute == "Enabled")
			{
				control.Enabled = set;
			}
			else
			{
				control.Attributes[attribute] = set ? value : null;
			}
			return Result.Success;
		}

		protected Control FindControl(string controlId)
		{
			return m_Page == null ? null : m_Page.FindControl(controlId);
		}

		protected object GetStateValue(string key)
		{
			return m_State[key];
		}

		protected void SaveStateValue(string key, object value)
		{
			m_State[key] = value;
		}

		protected void ClearStateValue(string key)
		{
			m_State.Remove(key);
		}

		#endregion

		#region Windows

		/// <summary>
		/// Shows a view: in the applet's window, in its parent's container, or in a new window.
		/// </summary>
		protected Result SetViewPage(string pageUrl)
		{
			AppletPage page = new AppletPage(m_Host, pageUrl);
			Result result = Result.Success;
			if (m_sContainerId != null)
			{
				string containerId = m_sContainerId.Length > 0 ? m_sContainerId : FirstContainer(m_Parent.Page.View).ID;
				result = m_Parent.Page.AddCommand(new CmdSwapControlContent(containerId, page.View));
			}
			else
			{
				m_Host.ShowWindow(this, page, m_Page == null ? "window opened" : "view");
			}
			m_Page			= page;
			m_bViewLoaded	= true;
			return result;
		}

		private static Control FirstContainer(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				Control found = child is UserControlContainer ? child : FirstContainer(child);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		protected Result OpenWindow(string pageUrl)
		{
			return OpenModalWindow(pageUrl, 0, 0, null);
		}

		protected Result OpenWindow(string pageUrl, int width, int height)
		{
			return OpenModalWindow(pageUrl, width, height, null);
		}

		/// <summary>
		/// Opens a window; a title makes it modal.
		/// </summary>
		protected Result OpenModalWindow(string pageUrl, int width, int height, string title)
		{
			m_Page			= new AppletPage(m_Host, pageUrl);
			m_bViewLoaded	= true;
			m_Host.ShowWindow(this, m_Page, title == null ? "window opened" : "modal window \"" + title + "\" opened");
			return Result.Success;
		}

		protected Result OpenMessageBox(string text)
		{
			return m_Page.AddCommand(new CmdShowMessageBox(text, CmdShowMessageBox.MessageBoxType.MBT_INFO, CmdShowMessageBox.MessageBoxButton.MB_OK));
		}

		protected Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type, string caption, CmdShowMessageBox.MessageBoxButton buttons)
		{
			return m_Page.AddCommand(new CmdShowMessageBox(caption == null ? text : caption + ": " + text, type, buttons));
		}

		/// <summary>
		/// Closes the applet once the event is over; the parent's callback gets the values.
		/// </summary>
		protected Result CloseView(params object[] values)
		{
			m_CloseValues = values;
			return Result.Success;
		}

		protected Result CloseModalView(object[] values)
		{
			return CloseView(values);
		}

		#endregion

		#region Child applets

		/// <summary>
		/// Opens a child applet in its own window; it calls onClosed back when it closes.
		/// </summary>
		protected Result CallChildApplet(string moniker, EventDelegate onClosed, params object[] args)
		{
			VisualApplet child;
			Result result = Create(m_Host, this, moniker, onClosed, out child);
			return result.IsSuccess ? child.Start(args) : result;
		}

		/// <summary>
		/// Calls a method of a child that has no window of its own, by name.
		/// </summary>
		protected Result CallChildApplet(VisualDelegate child, string methodName, int arg)
		{
			return child.Applet.Call(methodName, arg);
		}

		/// <summary>
		/// Adds a child with no window of its own; its view goes in a container of this applet's view
		/// (the first one when containerId is null).
		/// </summary>
		protected Result AddChildApplet(string moniker, string containerId, EventDelegate onClosed, object key)
		{
			VisualApplet child;
			Result result = Create(m_Host, this, moniker, onClosed, out child);
			if (result.IsSuccess)
			{
				child.m_sContainerId = containerId == null ? String.Empty : containerId;
				m_Children.Add(child);
				result = child.SetDefaultValues();
				if (result.IsSuccess && key != null)
				{
					result = child.InitView(key);
				}
				child.SaveStateSettings(false);
			}
			return result;
		}

		protected VisualDelegate FindChild(string moniker)
		{
			foreach (VisualApplet child in m_Children)
			{
				if (child.m_sMoniker == moniker)
				{
					return new VisualDelegate(child);
				}
			}
			return null;
		}

		#endregion
	}

	/// <summary>
	/// An applet shown in a window of its own.
	/// </summary>
	public abstract class InfoViewerApplet : VisualApplet
	{
	}

	/// <summary>
	/// An applet opened by another one, that picks something for it.
	/// </summary>
	public abstract class ChildVisualApplet : VisualApplet
	{
		/// <summary>
		/// What a double click on a selected item does: close with nothing picked.
		/// </summary>
		public virtual Result DefaultSelectRule()
		{
			return CloseView(new object[0]);
		}
	}

	/// <summary>
	/// A handle on a child applet.
	/// </summary>
	public class VisualDelegate
	{
		internal VisualDelegate(VisualApplet applet)
		{
			Applet = applet;
		}

		internal VisualApplet Applet { get; private set; }
	}

	/// <summary>
	/// The context of an applet's view.
	/// </summary>
	public class ViewContext
	{
		internal ViewContext(AppletPage page)
		{
			Page = page;
		}

		public AppletPage Page { get; private set; }
	}

	/// <summary>
	/// The components an applet keeps by id.
	/// </summary>
	public class ComponentList
	{
		private User		m_User;
		private Hashtable	m_Components = new Hashtable();

		internal ComponentList(User user)
		{
			m_User = user;
		}

		public void Add(IComponent component, string id)
		{
			m_Components[id] = component;
		}

		/// <summary>
		/// Creates a component by moniker and keeps it.
		/// </summary>
		public void Add(string moniker, string id)
		{
			m_Components[id] = ServerApplication.NewComponent(moniker, null, m_User);
		}

		public object GetByID(string id)
		{
			return m_Components[id];
		}

		public void Clear()
		{
			m_Components.Clear();
		}

		internal ICollection IDs
		{
			get { return m_Components.Keys; }
		}
	}
}
