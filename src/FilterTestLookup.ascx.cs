namespace Welririx.Core.Filter
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Welririx.UI.Web.Controls;

	/// <summary>
	///		Summary description for FilterTestLookup.
	/// </summary>
	public class FilterTestLookup : System.Web.UI.UserControl
	{
		/// <summary>
		/// These fields are assigned by the page framework from controls with the same IDs in the
		/// markup, so a field renamed without its control stays null.
		/// </summary>
		protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
		protected Welririx.UI.Web.Controls.EditBox ebTestName;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.GridColumn gcComponentTest;
		protected Welririx.UI.Web.Controls.Grid Grid1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so Page_Load is attached before the Load
		/// event can fire.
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
