<%@ Page Language="c#" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<wx:Tree id="FilterGroupTree" runat="server" />
<wx:UserControlContainer id="uccView" runat="server" />
