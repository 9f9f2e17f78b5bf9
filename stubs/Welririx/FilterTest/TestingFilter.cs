// Stand-in for a Welririx business object of the FilterTest product family (Welririx8.FilterTest), the kind of class a table's moniker names. Not the real product.
namespace Welririx8.FilterTest
{
	using System;
	using System.Globalization;
	using Welririx.Core.Business;

	public enum TestingStatus
	{
		Open,
		Passed,
		Failed
	}

	/// <summary>
	/// The person a filter test belongs to, reached through an interface.
	/// </summary>
	public interface ITestingOwner
	{
		string OwnerName { get; }
		int Level { get; }
	}

	public class TestingOwner : Component, ITestingOwner
	{
		public TestingOwner()
			: base("TestingOwner", "TestingOwnerKey")
		{
		}

		public string OwnerName
		{
			get { return GetValue("OwnerName"); }
		}

		public int Level
		{
			get { return int.Parse(GetValue("Level"), CultureInfo.InvariantCulture); }
		}
	}

	/// <summary>
	/// A filter test: a business object with properties of each kind a condition handles.
	/// </summary>
	public class TestingFilter : Component
	{
		public TestingFilter()
			: base("TestingFilter", "TestingFilterKey")
		{
		}

		public string TestName
		{
			get { return GetValue("TestName"); }
		}

		public int Priority
		{
			get { return int.Parse(GetValue("Priority"), CultureInfo.InvariantCulture); }
		}

		public decimal Threshold
		{
			get { return decimal.Parse(GetValue("Threshold"), CultureInfo.InvariantCulture); }
		}

		public bool IsEnabled
		{
			get { return bool.Parse(GetValue("IsEnabled")); }
		}

		public TestingStatus Status
		{
			get { return (TestingStatus)Enum.Parse(typeof(TestingStatus), GetValue("Status")); }
		}

		public DateTime CreatedOn
		{
			get { return DateTime.Parse(GetValue("CreatedOn"), CultureInfo.InvariantCulture); }
		}

		public ITestingOwner Owner
		{
			get
			{
				TestingOwner owner = new TestingOwner();
				owner.InitComponent(User);
				owner.PrimaryKey = GetValue("TestingOwnerKey");
				return owner.LoadByKey().IsSuccess ? owner : null;
			}
		}
	}

	public class TestingFilterCollection : ComponentCollection
	{
		public TestingFilterCollection()
			: base("TestingFilter", "TestingFilterKey", typeof(TestingFilter))
		{
		}
	}
}
