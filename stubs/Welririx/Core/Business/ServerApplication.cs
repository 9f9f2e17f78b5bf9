// Stand-in for the Welririx server application (Welririx.Core.Business): monikers and component creation. Not the real product.
namespace Welririx.Core.Business
{
	using System;
	using System.IO;
	using System.Reflection;
	using Welririx.Core;
	using Welririx.Core.Security;

	/// <summary>
	/// A class named by its full type name, and the assembly that holds it.
	/// </summary>
	public class Moniker
	{
		private string		m_sAssemblyFile;
		private Assembly	m_Assembly;
		private string		m_sNamespace;
		private string		m_sClassName;

		internal Moniker(string assemblyFile, string fullName)
		{
			m_sAssemblyFile	= assemblyFile;
			m_sNamespace	= fullName.Substring(0, Math.Max(0, fullName.LastIndexOf(".")));
			m_sClassName	= fullName.Substring(fullName.LastIndexOf(".") + 1);
		}

		/// <summary>
		/// The assembly, once LoadMonikerAssembly has loaded it.
		/// </summary>
		public Assembly Assembly
		{
			get { return m_Assembly; }
		}

		public string Namespace
		{
			get { return m_sNamespace; }
		}

		public string ClassName
		{
			get { return m_sClassName; }
		}

		internal Result Load()
		{
			m_Assembly = Assembly.LoadFrom(m_sAssemblyFile);
			return Result.Success;
		}
	}

	/// <summary>
	/// Finds classes by moniker among the assemblies beside the running program, as ASP.NET loads bin/.
	/// </summary>
	public static class ServerApplication
	{
		private static bool m_bLoaded;

		/// <summary>
		/// Resolves a moniker; fails for a name that no assembly holds.
		/// </summary>
		public static Result GetMoniker(string name, bool loadAssembly, ref Moniker m)
		{
			Type type = FindType(name);
			if (type == null)
			{
				return new Result(44001, ResultSeverity.ERR_SEVERE, "Unknown moniker " + name);
			}
			m = new Moniker(type.Assembly.Location, type.FullName);
			return loadAssembly ? m.Load() : Result.Success;
		}

		/// <summary>
		/// Loads the assembly a moniker names.
		/// </summary>
		public static Result LoadMonikerAssembly(Moniker m)
		{
			return m.Load();
		}

		/// <summary>
		/// Creates a component by moniker for a user; null for an unknown moniker.
		/// </summary>
		public static object NewComponent(string moniker, object owner, User user)
		{
			Type type = FindType(moniker);
			if (type == null)
			{
				return null;
			}
			object created = Activator.CreateInstance(type);
			Component component = created as Component;
			if (component != null)
			{
				component.InitComponent(user);
			}
			return created;
		}

		/// <summary>
		/// The type with a full name, among the assemblies beside the program.
		/// </summary>
		public static Type FindType(string fullName)
		{
			LoadBin();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(fullName);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		/// <summary>
		/// Loads, once, every assembly beside the running program.
		/// </summary>
		public static void LoadBin()
		{
			lock (typeof(ServerApplication))
			{
				if (!m_bLoaded)
				{
					foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
					{
						try
						{
							Assembly.LoadFrom(file);
						}
						catch (BadImageFormatException)
						{
						}
					}
					m_bLoaded = true;
				}
			}
		}
	}
}
