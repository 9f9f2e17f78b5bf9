<%@ Control Language="c#" Inherits="System.Web.UI.UserControl" %>
<wx:Grid id="grdRoles" runat="server" />
