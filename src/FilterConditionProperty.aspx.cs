using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Filter
{
	/// <summary>
	/// Summary description for FilterConditionProperty.
	/// </summary>
	public class FilterConditionProperty : Welririx.UI.Web.Controls.InfoViewerPage
	{
		/// <summary>
		/// Each field is bound to the markup control with the same ID; a name that does not match
		/// leaves the field null.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox ebProperty;
		protected Welririx.UI.Web.Controls.NavigationBar nbProperty;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.GroupBox gbProperty;
		protected Welririx.UI.Web.Controls.Button button3;
	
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
			// Wiring runs first so the Load handler is attached before the base init sequence
			// continues.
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
