/*
 * Entry point and host wrapper: it builds an AppShell from a window manager and an embedded flag,
 * then forwards service lookups and Run to it and disposes it if it implements IDisposable. Main
 * first asks the startup guard, then demands full trust; on success it runs a manager with a null
 * window manager inside a using block, otherwise it shows a message box captioned with the
 * assembly path.
 */
namespace Reflector
{
	using System;
	using System.Security;
	using System.Security.Permissions;
	using System.Windows.Forms;
	using Configuration2;

	public sealed class ApplicationManager : IServiceProvider, IDisposable
	{ 
		private AppShell applicationServices;

		public ApplicationManager(IWindowManager windowManager)
		{
			this.Initialize(windowManager, false);
		}

		public ApplicationManager(IWindowManager windowManager, bool embedded)
		{
			this.Initialize(windowManager, embedded);
		}

		private void Initialize(IWindowManager windowManager, bool embedded)
		 {
			this.applicationServices = new AppShell(windowManager, embedded);
		 }
		 
		[STAThread]
		private static void Main()
		{
			if (!StartupGuard.Check())
			{
				return;
			}
			if (CheckSecurityPermissions())
			{
				using(ApplicationManager appManager = new ApplicationManager(null)) 
					appManager.Run();
				return;
			}
			MessageBox.Show(Statements.ExceptionsFlag, typeof (ApplicationManager).Assembly.Location, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		} 

		public void Dispose(bool disposing)
		{
			if(disposing)
			{
				IDisposable service = this.applicationServices as IDisposable;
				if (service != null)
				{
					service.Dispose();
				}
			}
		}

		public object GetService(Type serviceType)
		{
			return this.applicationServices.GetService(serviceType);
		}
	 
		public void Run()
		{
			if (this.applicationServices != null)
			{
				this.applicationServices.Run();
			}
		}
		
		private static bool CheckSecurityPermissions()
		{
			try
			{
				// A SecurityException here means full trust is missing and turns into false; other
				// exception types are not caught.
				new PermissionSet(PermissionState.Unrestricted).Demand();
			}
			catch (SecurityException)
			{
				return false;
			}
			return true;
		}
	}
}
