using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.MetaData;
using Welririx.Core.Business;

namespace Welririx.Core.Filter
{
	public class PropertiesTree : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// Field names must match the control IDs in the page markup, or these fields stay null.
		/// </summary>
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Tree BindInfo;	

		#region Web Form Designer generated code
		/// <summary>
		/// Handlers are attached before base.OnInit raises Init, so Page_Load is already subscribed
		/// when Load fires.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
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

		//------------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
