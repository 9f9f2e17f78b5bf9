<%@ Page Language="c#" Inherits="Welririx.Core.Filter.FilterEditor" %>
<wx:GroupBox id="GroupBox1" runat="server" />
<wx:NavigationBar id="NavigationBar1" runat="server" />
<wx:Button id="button1" runat="server" />
<wx:Button id="button2" runat="server" />
<wx:Button id="button3" runat="server" />
<wx:NavigationBar id="nvbFilterEdit" runat="server" />
<wx:EditBox id="ebFilterName" runat="server" />
<wx:EditBox id="ebBusinessObject" runat="server" />
<wx:GroupBox id="gbFilterEditor" runat="server" />
<wx:Tree id="FilterTree" runat="server" />
