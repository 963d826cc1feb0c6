using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Reflector;

namespace Configuration2
{
	/// <summary>
	/// An add-in assembly: each public package class in it is created and loaded with the
	/// program's services, and unloaded when the add-in is.
	/// </summary>
	internal sealed class PluginAssembly : IAddinHandle
	{
		private string location;
		private Assembly assembly;
		private PackageCollection packages = new PackageCollection();

		public PluginAssembly(string location, Assembly assembly)
		{
			this.location = location;
			this.assembly = assembly;
		}

		public string Location
		{
			get
			{
				return this.location;
			}
		}

		public string Name
		{
			get
			{
				return this.assembly.GetName().Name;
			}
		}

		public void Load(IServiceProvider serviceProvider)
		{
			foreach (Type type in this.assembly.GetExportedTypes())
			{
				if (typeof(IPackage).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
				{
					IPackage package = (IPackage)Activator.CreateInstance(type);
					package.Load(serviceProvider);
					this.packages.Add(package);
				}
			}
		}

		public IPackageCollection GetAddins()
		{
			return this.packages;
		}

		public void Dispose()
		{
			foreach (IPackage package in this.packages)
			{
				package.Unload();
			}
			this.packages.Clear();
		}

		private sealed class PackageCollection : CollectionBase, IPackageCollection
		{
			public void Add(IPackage package)
			{
				base.List.Add(package);
			}

			public IPackage this[int index]
			{
				get
				{
					return (IPackage)base.List[index];
				}
			}
		}
	}

	/// <summary>
	/// Checks an add-in path before its assembly is loaded.
	/// </summary>
	internal static class PathGuard
	{
		public static void Verify(string path)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException(null, path);
			}
		}
	}
}
