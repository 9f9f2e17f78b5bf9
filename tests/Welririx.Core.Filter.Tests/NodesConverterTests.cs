/*
 * Checks the type converter for Nodes. It writes eleven fields joined by ";", with the product
 * families joined by ":", and reading that string back gives an equal node. Every NodeType name
 * reads back as itself, and a name outside the enum reads as Where.
 */
namespace Welririx.Core.Filter.Tests
{
	using System.Collections;
	using System.ComponentModel;
	using Xunit;

	/// <summary>
	/// A filter node to its string form and back.
	/// </summary>
	public class NodesConverterTests
	{
		[Fact]
		public void NodeGoesToItsStringFormAndBack()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Nodes));
			Nodes node = new Nodes("Welririx8.FilterTest.TestingFilter", "TestingFilter.Priority", "3", "And_TestingFilter_Priority", "System.Int32", ">=",
				new ArrayList { "Welririx8.FilterTest", "Welririx.Permits" }, NodeType.And, "TestingFilter.Priority >= 3", "Welririx8.FilterTest.TestingFilter", "P");

			string text = converter.ConvertToString(node);
			Nodes back = (Nodes)converter.ConvertFromString(text);

			// The field order is business object, column path, compare value, id, object type,
			// operator, product families, type, condition, parent and system type.
			Assert.Equal("Welririx8.FilterTest.TestingFilter;TestingFilter.Priority;3;And_TestingFilter_Priority;System.Int32;>=;Welririx8.FilterTest:Welririx.Permits;And;TestingFilter.Priority >= 3;Welririx8.FilterTest.TestingFilter;P", text);
			Assert.Equal(new object[] { node.BusinessObject, node.ColumnPath, node.CompareValue, node.ID, node.ObjectType, node.Operator, node.Type, node.Condition, node.Parent, node.SystemType },
				new object[] { back.BusinessObject, back.ColumnPath, back.CompareValue, back.ID, back.ObjectType, back.Operator, back.Type, back.Condition, back.Parent, back.SystemType });
			Assert.Equal(node.ProductFamilies.ToArray(), back.ProductFamilies.ToArray());

			// The compare value and condition now contain ";" and ":". The check below shows that
			// these fields still come back unchanged.
			node.CompareValue = "8:30; 9:45";
			node.Condition = "TestingFilter.TestName = 8:30; 9:45";
			back = (Nodes)converter.ConvertFromString(converter.ConvertToString(node));
			Assert.Equal(new object[] { node.CompareValue, node.ID, node.Type, node.Condition, node.Parent, node.SystemType },
				new object[] { back.CompareValue, back.ID, back.Type, back.Condition, back.Parent, back.SystemType });
		}

		[Fact]
		public void EachNodeTypeNameReadsBackAndAnUnknownOneReadsAsWhere()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Nodes));
			foreach (NodeType type in System.Enum.GetValues(typeof(NodeType)))
			{
				// The eighth field carries the type name.
				Nodes back = (Nodes)converter.ConvertFromString("b;c;v;id;t;=;pf;" + type + ";cond;p;P");
				Assert.Equal(type, back.Type);
			}
			// Every enum value was read back in the loop above, so "Nested" is not one of them and
			// it falls back to Where.
			Assert.Equal(NodeType.Where, ((Nodes)converter.ConvertFromString("b;c;v;id;t;=;pf;Nested;cond;p;P")).Type);
		}
	}
}
