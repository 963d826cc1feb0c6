/*
 * Finds running automation hosts through the COM Running Object Table and sets Connected on the
 * add-in whose name matches the one InstallFor writes into the descriptor. Errors restart the
 * whole scan, up to five times with a short pause between tries. The nested interfaces are minimal
 * dual-dispatch COM declarations, with dispatch IDs, for the host, its add-in collection and an
 * add-in.
 */
namespace VisualStudioAddinSetup
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Threading;
	using StringTable = Resources2.StringTable;

	/// <summary>
	/// Stateless: each call to ConnectAddins enumerates the Running Object Table again.
	/// </summary>
	internal sealed class AddinConnector
	{
		/// <summary>
		/// The HRESULT these ole32 calls return is not checked by the callers.
		/// </summary>
		[DllImport("ole32.dll")]
		private static extern int GetRunningObjectTable(int reserved, out UCOMIRunningObjectTable prot);

		[DllImport("ole32.dll")]
		private static extern int CreateBindCtx(int reserved, out UCOMIBindCtx ppbc);

		/// <summary>
		/// Walks the table one moniker at a time; Next returns 0 while a moniker was fetched. Each
		/// moniker gets a fresh bind context for GetDisplayName. Objects whose display name
		/// contains a string-table substring are collected in table order.
		/// </summary>
		[STAThread]
		private static ArrayList FindRunningInstances()
		{
			ArrayList instances = new ArrayList();
			UCOMIRunningObjectTable table;
			GetRunningObjectTable(0, out table);
			UCOMIEnumMoniker monikers;
			table.EnumRunning(out monikers);
			monikers.Reset();
			// A one-element array because each Next call requests exactly one moniker.
			UCOMIMoniker[] moniker = new UCOMIMoniker[1];
			int fetched;
			while (monikers.Next(1, moniker, out fetched) == 0)
			{
				UCOMIBindCtx context;
				CreateBindCtx(0, out context);
				string displayName;
				moniker[0].GetDisplayName(context, null, out displayName);
				if (displayName.IndexOf(StringTable.GetString(0x2358)) != -1)
				{
					object instance;
					table.GetObject(moniker[0], out instance);
					instances.Add(instance);
				}
			}
			return instances;
		}

		/// <summary>
		/// Starts the retry loop with five attempts.
		/// </summary>
		public static void ConnectAddins()
		{
			ConnectAddins(5);
		}

		/// <summary>
		/// Each failure sleeps 50 ms and recurses with one fewer attempt, and zero returns at once.
		/// On attempts 5 to 2, an error on any add-in is rethrown so the whole scan restarts. On
		/// attempt 1, such errors are swallowed so the remaining add-ins are still tried. An outer
		/// failure on attempt 1 recurses with 0 and stops.
		/// </summary>
		private static void ConnectAddins(int attempts)
		{
			if (attempts == 0)
			{
				return;
			}
			try
			{
				foreach (object instance in FindRunningInstances())
				{
					// The cast queries the COM object for IDteApplication, and a failure raises an
					// exception that triggers a retry.
					IDteApplication application = (IDteApplication)instance;
					IAddInCollection addIns = application.AddIns;
					// The collection is indexed from 1, so the loop runs from 1 to Count
					// inclusive.
					for (int index = 1; index <= addIns.Count; index++)
					{
						try
						{
							IAddIn addIn = addIns.Item(index);
							// Compared with the same string-table entry that InstallFor writes as
							// the add-in name.
							if (addIn.Name == StringTable.GetString(0x1091))
							{
								addIn.Connected = true;
							}
						}
						catch (Exception)
						{
							if (attempts > 1)
							{
								throw;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				Thread.Sleep(50);
				ConnectAddins(attempts - 1);
			}
		}

		public AddinConnector()
		{
		}

		/// <summary>
		/// Item is the default member with dispatch ID 0. ConnectAddins uses only Item and Count.
		/// </summary>
		[ComImport]
		[DefaultMember("Item")]
		[Guid("50590801-D13E-4404-80C2-5CA30A4D0EE8")]
		[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
		public interface IAddInCollection : IEnumerable
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			IAddIn Item([In] [MarshalAs(UnmanagedType.Struct)] object index);

			[DispId(2)]
			object Parent
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(2)]
				[return: MarshalAs(UnmanagedType.IDispatch)]
				get;
			}

			[DispId(40)]
			int Count
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(40)]
				get;
			}
		}

		/// <summary>
		/// ConnectAddins uses only AddIns from this interface.
		/// </summary>
		[ComImport]
		[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
		[DefaultMember("Name")]
		[Guid("04A72314-32E9-48E2-9B87-A63603454F3E")]
		public interface IDteApplication
		{
			[DispId(0)]
			string Name
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(0)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(10)]
			string FileName
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[TypeLibFunc(TypeLibFuncFlags.FHidden)]
				[DispId(10)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(100)]
			string Version
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(100)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(108)]
			object CommandBars
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(108)]
				[return: MarshalAs(UnmanagedType.IDispatch)]
				get;
			}

			[DispId(110)]
			object Windows
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(110)]
				[return: MarshalAs(UnmanagedType.IUnknown)]
				get;
			}

			[DispId(111)]
			object Events
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(111)]
				[return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(200)]
			IAddInCollection AddIns
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(200)]
				[return: MarshalAs(UnmanagedType.Interface)]
				get;
			}
		}

		/// <summary>
		/// ConnectAddins reads Name and sets Connected; the other members are declared but not
		/// called here.
		/// </summary>
		[ComImport]
		[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
		[Guid("53A87FA1-CE93-48BF-958B-C6DA793C5028")]
		[DefaultMember("Description")]
		public interface IAddIn
		{
			[DispId(0)]
			string Description
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(0)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(0)]
				[param: In]
				[param: MarshalAs(UnmanagedType.BStr)]
				set;
			}

			[DispId(2)]
			IAddInCollection Collection
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(2)]
				[return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(3)]
			string ProgID
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(3)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(4)]
			string Guid
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(4)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(6)]
			bool Connected
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(6)]
				get;
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(6)]
				[param: In]
				set;
			}

			[DispId(7)]
			object Object
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(7)]
				[return: MarshalAs(UnmanagedType.IDispatch)]
				get;
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(7)]
				[param: In]
				[param: MarshalAs(UnmanagedType.IDispatch)]
				set;
			}

			[DispId(301)]
			IDteApplication DTE
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(301)]
				[return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(302)]
			string Name
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(302)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(303)]
			void Remove();

			[DispId(304)]
			string SatelliteDllPath
			{
				[MethodImpl(MethodImplOptions.InternalCall)]
				[DispId(304)]
				[return: MarshalAs(UnmanagedType.BStr)]
				get;
			}
		}
	}

	/// <summary>
	/// Declares only an empty public constructor and no other members.
	/// </summary>
	internal sealed class EmbeddedResourceReader
	{
		public EmbeddedResourceReader()
		{
		}
	}
}
