<%@ Page Language="c#" Inherits="Welririx.Core.Filter.FilterConditionAdd" %>
<wx:EditBox id="ebProperty" runat="server" />
<wx:NavigationBar id="nbFinal" runat="server" />
<wx:Button id="button1" runat="server" />
<wx:Button id="button2" runat="server" />
<wx:Button id="button3" runat="server" />
<wx:Button id="button4" runat="server" />
<wx:GroupBox id="gbFinal" runat="server" />
<wx:DropDownBox id="ddUserProp" runat="server" />
<wx:Label id="lblOr" runat="server" />
<wx:DropDownItem id="ddiEmpty" runat="server" />
<wx:DropDownBox id="ddbOperator" runat="server" />
