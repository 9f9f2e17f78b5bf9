namespace Welririx.Core.Filter
{
	using System;

	using Welririx.UI.Web.Controls;

	/// <summary>
	/// Summary description for ProductFamilyTree.
	/// </summary>
	public class ProductFamilyTree : InfoViewerPage
	{
		protected Welririx.UI.Web.Controls.GroupBox grpMainPage;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Tree trProductFamily;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs on every load, postbacks included, so the title is reset each request.
			HeaderTitle = "Select a Table";
		}

		/// <summary>
		/// The Load handler is wired before base.OnInit so Page_Load runs on the first request.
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
