// Stand-in for the Welririx applet events (Welririx.UI.Web.Events). Not the real product.
namespace Welririx.UI.Web.Events
{
	using Welririx.Core;

	/// <summary>
	/// A parent's method that a child applet calls back with the values it closed with.
	/// </summary>
	public delegate Result EventDelegate(params object[] values);
}
