using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;


namespace Welririx.Core.Filter
{
	/// <summary>
	/// Summary description for FilterEditor.
	/// </summary>
	public class FilterEditor : InfoViewerPage
	{
		#region WebForm Controls
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button button3;
		protected Welririx.UI.Web.Controls.NavigationBar nvbFilterEdit;
		protected Welririx.UI.Web.Controls.EditBox ebFilterName;
		protected Welririx.UI.Web.Controls.EditBox ebBusinessObject;
		protected Welririx.UI.Web.Controls.GroupBox gbFilterEditor;
		#region Line that has to be manually added and the ASPX file updated to remove the tags for this control
		/// <summary>
		/// Declared by hand because the designer does not generate it; the field name must match
		/// the control ID in the ASPX markup, or the field stays null.
		/// </summary>
		protected Welririx.UI.Web.Controls.Tree FilterTree;
		#endregion Line that has to be manually added and the ASPX file updated to remove the tags for this control
		#endregion WebForm Controls

		/// <summary>
		/// Runs on every request, postbacks included.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{

		}
		
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load before base.OnInit raises the Init event, so the
		/// handler is in place well before the Load stage.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
