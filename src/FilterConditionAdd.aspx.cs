using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.Core.Business;
using Welririx.Core;

namespace Welririx.Core.Filter
{
	/// <summary>
	/// Summary description for FilterConditionAdd.
	/// </summary>
	public class FilterConditionAdd : Welririx.UI.Web.Controls.InfoViewerPage
	{
		/// <summary>
		/// ASP.NET fills these protected fields from the markup controls with the same ID, so
		/// renaming one in only one place leaves it null at run time.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox ebProperty;
		protected Welririx.UI.Web.Controls.NavigationBar nbFinal;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.Button button3;
		protected Welririx.UI.Web.Controls.Button button4;
		protected Welririx.UI.Web.Controls.GroupBox gbFinal;
		protected Welririx.UI.Web.Controls.DropDownBox ddUserProp;
		protected Welririx.UI.Web.Controls.Label lblOr;
		protected Welririx.UI.Web.Controls.DropDownItem ddiEmpty;
		protected Welririx.UI.Web.Controls.DropDownBox ddbOperator;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Handlers are wired before base.OnInit raises Init, so anything attached in
			// InitializeComponent already sees that event.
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
