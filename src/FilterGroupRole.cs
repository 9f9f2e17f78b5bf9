namespace Welririx.Core.Filter
{
	using System;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Security;

	/// <summary>
	/// An access role of a filter group.
	/// </summary>
	public interface IFilterGroupRole
	{
		int AccessRoleKey { get; }
		string AccessRoleName { get; }
		Result DeleteFilterGroupRole();
	}

	/// <summary>
	/// A filter group's access role, stored in the FilterGroupRole table.
	/// </summary>
	public class FilterGroupRole : Component, IFilterGroupRole
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FilterGroupRole()
			: base("FilterGroupRole", "FilterGroupRoleKey")
		{
		}

		public int AccessRoleKey
		{
			// The key comes from the AccessRoleKey column of this link row.
			get { return Converter.CastToInt(GetValue("AccessRoleKey")); }
		}

		/// <summary>
		/// The name of the access role.
		/// </summary>
		public string AccessRoleName
		{
			get
			{
				// Every read builds and loads a new AccessRole by key. If that load fails, the
				// name is null and no error is raised.
				AccessRole role = (AccessRole)ServerApplication.NewComponent("Welririx.Core.Security.AccessRole", null, User);
				role.PrimaryKey = AccessRoleKey;
				return role.LoadByKey().IsSuccess ? role.RoleName : null;
			}
		}

		public Result DeleteFilterGroupRole()
		{
			return Delete();
		}
	}
}
