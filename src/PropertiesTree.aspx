<%@ Page Language="c#" Inherits="Welririx.Core.Filter.PropertiesTree" %>
<wx:NavigationBar id="NavigationBar1" runat="server" />
<wx:Tree id="BindInfo" runat="server" />
