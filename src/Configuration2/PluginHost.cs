/*
 * Loads plugin assemblies from file paths, keeps the ones that load and expose add-ins, and
 * reports failures in one batched error dialog. Load runs LoadAssembly for each path and then
 * calls ShowMessage once. LoadAssembly expands environment variables, passes the path to
 * PathGuard.Verify and loads the assembly. It rejects a name that is already loaded or an assembly
 * with no add-ins, and records every failure through AddError.
 */
using Reflector;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VisualStudioAddinSetup;

namespace Configuration2
{
	internal sealed class PluginHost : IAddinManager
	{
		private IServiceProvider serviceProvider;
		/// <summary>
		/// Created by AddError on the first failure of a batch and reset by ShowMessage, so one
		/// dialog collects every error from a single Load call.
		/// </summary>
		private ErrorDialog errorDialog;
		private PluginCollection addins;

		public IAddinCollection GetAddins()
		{
			return this.addins;
		}

		private sealed class PluginCollection : CollectionBase, IAddinCollection, ICollection, IEnumerable
		{
			public PluginCollection()
			{
			}

			public void Add(IAddinHandle addin)
			{
				base.List.Add(addin);
			}

			public IAddinHandle this[int index]
			{
				get
				{
					return (IAddinHandle)base.List[index];
				}
			}

			public bool Contains(IAddinHandle addin)
			{
				return base.List.Contains(addin);
			}

			public void Remove(IAddinHandle addin)
			{
				base.List.Remove(addin);
			}
		}

		public PluginHost(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
			this.addins = new PluginCollection();
		}

		public void Load(string[] fileNames)
		{
			foreach (string fileName in fileNames)
			{
				this.LoadAssembly(fileName);
			}
			// Runs only after every file has been tried, so failures appear together rather than
			// one dialog per file.
			this.ShowMessage();
		}

		public void Unload(IAddinHandle addin)
		{
			if (addin != null)
			{
				if (this.addins.Contains(addin))
				{
					this.addins.Remove(addin);
				}
				// Disposed even when the handle was never in the collection.
				addin.Dispose();
			}
		}

		private IAddinHandle LoadAssembly(string fileName)
		{
			Assembly assembly = null;
			try
			{
				string text = Environment.ExpandEnvironmentVariables(fileName);
				PathGuard.Verify(text);
				assembly = Assembly.LoadFrom(text);
			}
			catch (FileNotFoundException ex)
			{
				this.AddError(fileName, ex);
			}
			catch (FileLoadException ex2)
			{
				this.AddError(fileName, ex2);
			}
			catch (ReflectionTypeLoadException ex3)
			{
				this.AddError(fileName, ex3);
			}
			catch (BadImageFormatException ex4)
			{
				this.AddError(fileName, ex4);
			}
			catch (TypeLoadException ex5)
			{
				this.AddError(fileName, ex5);
			}

			if (assembly == null)
			{
				return null;
			}

			string name = assembly.GetName().Name;
			// Matches the simple assembly name against each loaded plugin's Name; a match is
			// recorded as an error and the file is skipped.
			foreach (PluginAssembly loaded in this.GetAddins())
			{
				if (name == loaded.Name)
				{
					InvalidOperationException duplicate = new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources2.StringTable.GetString(0x2473), new object[]
					{
						name
					}));
					this.AddError(fileName, duplicate);
					return null;
				}
			}

			PluginAssembly plugin = null;
			try
			{
				plugin = new PluginAssembly(fileName, assembly);
				plugin.Load(this.serviceProvider);
				// Only plugins exposing at least one add-in join the collection.
				if (plugin.GetAddins().Count != 0)
				{
					this.addins.Add(plugin);
				}
				else
				{
					InvalidOperationException empty = new InvalidOperationException(Resources2.StringTable.GetString(0x24B4));
					this.AddError(fileName, empty);
				}
			}
			catch (OutOfMemoryException)
			{
				// These runtime exceptions are rethrown; any other exception from construction or
				// Load is recorded instead.
				throw;
			}
			catch (StackOverflowException)
			{
				throw;
			}
			catch (ExecutionEngineException)
			{
				throw;
			}
			catch (Exception ex)
			{
				this.AddError(fileName, ex);
			}
			// May be non-null even though the plugin was not added, when Load threw or found no
			// add-ins.
			return plugin;
		}

		private void AddError(string fileName, Exception exception)
		{
			if (this.errorDialog == null)
			{
				this.errorDialog = new ErrorDialog();
			}
			this.errorDialog.AddError(fileName, exception);
		}

		private void ShowMessage()
		{
			if (this.errorDialog != null)
			{
				IWin32Window owner = this.serviceProvider.GetService(typeof(IWindowManager)) as IWin32Window;
				this.errorDialog.ShowDialog(owner);
			}
			// Cleared so the next Load starts with no pending errors.
			this.errorDialog = null;
		}
	}
}
