<%@ Control Language="c#" Inherits="System.Web.UI.UserControl" %>
<wx:EditBox id="ebRoleName" Bind="AccessRoles.RoleName" runat="server" />
<wx:GridColumn id="gcRoleName" Bind="AccessRoles.RoleName" runat="server" />
<wx:Grid id="grdAccessRoles" runat="server" />
