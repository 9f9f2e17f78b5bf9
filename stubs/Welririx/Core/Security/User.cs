// Stand-in for the Welririx security module (Welririx.Core.Security): the signed-in user and the access roles. Not the real product; sign-in is not rebuilt.
namespace Welririx.Core.Security
{
	using System;
	using Welririx.Core.Business;
	using Welririx.Core.Data;

	/// <summary>
	/// The user the host signed in.
	/// </summary>
	[Serializable]
	public class User
	{
		private string			m_sName;
		[NonSerialized]
		private DataProvider	m_Provider;

		private User(string name, DataProvider provider)
		{
			m_sName		= name;
			m_Provider	= provider;
		}

		/// <summary>
		/// Signs a user in on a database; the stand-in asks for no password.
		/// </summary>
		public static User SignIn(string name, DataProvider provider)
		{
			return new User(name, provider);
		}

		public string Name
		{
			get { return m_sName; }
		}

		/// <summary>
		/// The database the user works on.
		/// </summary>
		public DataProvider GetProvider()
		{
			return m_Provider;
		}
	}

	/// <summary>
	/// An access role.
	/// </summary>
	public class AccessRole : Component
	{
		public AccessRole()
			: base("AccessRole", "AccessRoleKey")
		{
		}

		public string RoleName
		{
			get { return GetValue("RoleName"); }
		}
	}

	/// <summary>
	/// All access roles.
	/// </summary>
	public class AccessRoleCollection : ComponentCollection
	{
		public AccessRoleCollection()
			: base("AccessRole", "AccessRoleKey", typeof(AccessRole))
		{
		}
	}
}
