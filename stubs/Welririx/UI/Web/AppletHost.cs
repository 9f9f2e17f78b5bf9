// Stand-in for the Welririx web host (Welririx.UI.Web): the session that opens applets, keeps their windows and calls their events. Not the real product.
namespace Welririx.UI.Web
{
	using System;
	using System.Collections;
	using Welririx.Core;
	using Welririx.Core.Security;

	/// <summary>
	/// One user's session: the open windows, and what the applets did.
	/// </summary>
	public class AppletHost
	{
		private User		m_User;
		private string		m_sImagePath;
		private ArrayList	m_Windows	= new ArrayList();
		private ArrayList	m_Log		= new ArrayList();
		private ArrayList	m_Messages	= new ArrayList();

		public AppletHost(User user, string imagePath)
		{
			m_User			= user;
			m_sImagePath	= imagePath;
		}

		public User User
		{
			get { return m_User; }
		}

		public string ImagePath
		{
			get { return m_sImagePath; }
		}

		/// <summary>
		/// Page commands, windows opened and closed, in order.
		/// </summary>
		public ArrayList Log
		{
			get { return m_Log; }
		}

		/// <summary>
		/// The texts of the message boxes shown.
		/// </summary>
		public ArrayList Messages
		{
			get { return m_Messages; }
		}

		/// <summary>
		/// The applet of the window on top; null when none is open.
		/// </summary>
		public VisualApplet ActiveApplet
		{
			get { return m_Windows.Count == 0 ? null : (VisualApplet)m_Windows[m_Windows.Count - 1]; }
		}

		/// <summary>
		/// Opens an applet by moniker, with a key for its InitView, or none.
		/// </summary>
		public Result Open(string moniker, object key)
		{
			VisualApplet applet;
			Result result = VisualApplet.Create(this, null, moniker, null, out applet);
			return result.IsSuccess ? applet.Start(key == null ? null : new object[] { key }) : result;
		}

		/// <summary>
		/// What a click does: calls a method of the active window's applet.
		/// </summary>
		public Result Do(string methodName)
		{
			return ActiveApplet.Call(methodName);
		}

		/// <summary>
		/// The user closes the active window: no value goes back to the parent.
		/// </summary>
		public Result Close()
		{
			return ActiveApplet.Close(null);
		}

		internal void ShowWindow(VisualApplet applet, AppletPage page, string what)
		{
			if (!m_Windows.Contains(applet))
			{
				m_Windows.Add(applet);
			}
			m_Log.Add(what + " " + page.ViewPage + " (" + applet.GetType().Name + ")");
		}

		internal void CloseWindow(VisualApplet applet)
		{
			if (m_Windows.Contains(applet))
			{
				m_Windows.Remove(applet);
				m_Log.Add("window closed " + applet.Page.ViewPage + " (" + applet.GetType().Name + ")");
			}
		}
	}
}
