<%@ Page Language="c#" Inherits="Welririx.Core.Filter.ProductFamilyTree" %>
<wx:GroupBox id="grpMainPage" runat="server" />
<wx:NavigationBar id="NavigationBar1" runat="server" />
<wx:Tree id="trProductFamily" runat="server" />
