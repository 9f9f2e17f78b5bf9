<%@ Page Language="c#" Inherits="Welririx.Core.Filter.FilterConditionProperty" %>
<wx:EditBox id="ebProperty" runat="server" />
<wx:NavigationBar id="nbProperty" runat="server" />
<wx:Button id="button1" runat="server" />
<wx:Button id="button2" runat="server" />
<wx:GroupBox id="gbProperty" runat="server" />
<wx:Button id="button3" runat="server" />
