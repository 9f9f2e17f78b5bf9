<%@ Page Language="c#" Inherits="Welririx.UI.Web.Controls.InfoViewerPage" %>
<wx:EditBox id="ebGroupName" runat="server" />
<wx:Button id="btnSave" runat="server" />
