<%@ Control Language="c#" Inherits="System.Web.UI.UserControl" %>
<wx:Grid id="grdBusinessObjects" runat="server" />
