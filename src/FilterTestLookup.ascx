<%@ Control Language="c#" Inherits="Welririx.Core.Filter.FilterTestLookup" %>
<wx:SearchGridLayout id="SearchGridLayout1" runat="server" />
<wx:EditBox id="ebTestName" Bind="TestingFilterCollection.TestName" runat="server" />
<wx:NavigationBar id="NavigationBar1" runat="server" />
<wx:Button id="button1" runat="server" />
<wx:GridColumn id="gcComponentTest" Bind="TestingFilterCollection.TestName" runat="server" />
<wx:Grid id="Grid1" runat="server" />
