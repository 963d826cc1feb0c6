/*
 * Resolves the per-user folders where the add-in stores data. A folder path is read from a named
 * value under the user's registry key. If the value is missing or the registry access fails, a
 * path under local application data is used instead. Each result is cached by value name under a
 * lock, so later calls skip the registry. A failure while building the fallback path itself is
 * rethrown as a StorageFoldersException.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Fusion
{
	internal sealed class StorageFolderLocator
	{
		/// <summary>
		/// Typed to return string so the catch blocks can assign its result, but it always throws,
		/// keeping the original exception as the inner exception.
		/// </summary>
		private static string ThrowStorageFoldersException(Exception A_0)
		{
			throw new ZalriLio.Reflector.Addin.Application.StorageFoldersException(string.Format(Resources2.StringTable.adu(7149), A_0.Message), A_0);
		}

		public static string GetFallbackFolder()
		{
			string result;
			try
			{
				result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.Combine(Resources2.StringTable.adu(7226), ProductInfo.atm()));
			}
			catch (ArgumentException ex)
			{
				result = StorageFolderLocator.ThrowStorageFoldersException(ex);
			}
			catch (FormatException ex2)
			{
				result = StorageFolderLocator.ThrowStorageFoldersException(ex2);
			}
			catch (InvalidOperationException ex3)
			{
				result = StorageFolderLocator.ThrowStorageFoldersException(ex3);
			}
			catch (IOException ex4)
			{
				result = StorageFolderLocator.ThrowStorageFoldersException(ex4);
			}
			catch (NotSupportedException ex5)
			{
				result = StorageFolderLocator.ThrowStorageFoldersException(ex5);
			}
			catch (System.Security.SecurityException ex6)
			{
				result = StorageFolderLocator.ThrowStorageFoldersException(ex6);
			}
			catch (UnauthorizedAccessException ex7)
			{
				result = StorageFolderLocator.ThrowStorageFoldersException(ex7);
			}
			return result;
		}

		private static string GetFolder(string valueName)
		{
			object obj;
			// The lock spans the cache lookup, the registry read, the directory creation and the
			// cache insert. Without it, two threads asking for the same name could both reach
			// Hashtable.Add, which rejects a duplicate key.
			Monitor.Enter(obj = StorageFolderLocator.syncRoot);
			string result;
			try
			{
				string text;
				if (StorageFolderLocator.folderCache.Contains(valueName))
				{
					text = (string)StorageFolderLocator.folderCache[valueName];
				}
				else
				{
					try
					{
						// CreateSubKey opens the user key, or creates it first if it does not
						// exist.
						RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryPaths.GetUserKeyPath());
						try
						{
							text = (registryKey.GetValue(valueName) as string);
							if (text == null)
							{
								text = StorageFolderLocator.GetFallbackFolder();
							}
							// The folder is created only on this path. A fallback chosen in the
							// catch blocks below is cached without being created.
							if (!Directory.Exists(text))
							{
								Directory.CreateDirectory(text);
							}
						}
						finally
						{
							if (registryKey != null)
							{
								((IDisposable)registryKey).Dispose();
							}
						}
					}
					catch (ArgumentException)
					{
						text = StorageFolderLocator.GetFallbackFolder();
					}
					catch (FormatException)
					{
						text = StorageFolderLocator.GetFallbackFolder();
					}
					catch (InvalidOperationException)
					{
						text = StorageFolderLocator.GetFallbackFolder();
					}
					catch (IOException)
					{
						text = StorageFolderLocator.GetFallbackFolder();
					}
					catch (NotSupportedException)
					{
						text = StorageFolderLocator.GetFallbackFolder();
					}
					catch (UnauthorizedAccessException)
					{
						text = StorageFolderLocator.GetFallbackFolder();
					}
					catch (System.Security.SecurityException)
					{
						text = StorageFolderLocator.GetFallbackFolder();
					}
					// The fallback result is cached too, so a failed registry read is not retried
					// for this name while the process runs.
					StorageFolderLocator.folderCache.Add(valueName, text);
				}
				result = text;
			}
			finally
			{
				Monitor.Exit(obj);
			}
			return result;
		}

		public static string GetRootFolder()
		{
			return StorageFolderLocator.GetFolder(Resources2.StringTable.adu(7239));
		}

		static StorageFolderLocator()
		{
			StorageFolderLocator.syncRoot = new object();
			StorageFolderLocator.folderCache = new Hashtable();
		}

		private static readonly object syncRoot;

		private static readonly IDictionary folderCache;
	}
}
