/*
 * Lays out and clears the on-disk cache beneath the root storage folder. Each combination folder
 * is root / framework name / one of two names picked by the boolean / one of two names picked by
 * whether the scope is Default / version name, with one fixed subfolder below it. Three more fixed
 * folders sit directly under the root. ClearStorage removes the combination contents first, then
 * the three extra folders. Any access or I/O failure while deleting becomes a PathAccessException
 * naming the entry that failed.
 */
using System;
using System.IO;

namespace Fusion
{
	internal sealed class StorageManager
	{
		public static string GetStorageRoot()
		{
			return Path.Combine(StorageFolderLocator.GetRootFolder(), Resources2.StringTable.adu(7047));
		}

		public static string GetCombinationPath(FrameworkLanguageKey key, bool option)
		{
			string path = StorageManager.GetCombinationRoot(key, option);
			return Path.Combine(path, Resources2.StringTable.adu(7056));
		}

		private static string GetFirstExtraFolder()
		{
			string path = StorageManager.GetStorageRoot();
			return Path.Combine(path, Resources2.StringTable.adu(7069));
		}

		private static string GetSecondExtraFolder()
		{
			string path = StorageManager.GetStorageRoot();
			return Path.Combine(path, Resources2.StringTable.adu(7082));
		}

		private static string GetThirdExtraFolder()
		{
			string path = StorageManager.GetStorageRoot();
			return Path.Combine(path, Resources2.StringTable.adu(7099));
		}

		private static string BuildCombinationPath(string root, FrameworkLanguageKey key, bool option)
		{
			// The framework and version segments come from the enum names via ToString. The two
			// middle segments are each one of two string-table entries, chosen by option and by
			// whether the scope is Default.
			return Path.Combine(root, Path.Combine(key.Framework.ToString(), Path.Combine(option ? Resources2.StringTable.adu(7121) : Resources2.StringTable.adu(7112), Path.Combine((key.Language == InstallScope.Default) ? Resources2.StringTable.adu(7135) : Resources2.StringTable.adu(7130), key.Version.ToString()))));
		}

		public static string GetCombinationRoot(FrameworkLanguageKey key, bool option)
		{
			return StorageManager.BuildCombinationPath(StorageManager.GetStorageRoot(), key, option);
		}

		public static void ClearStorage()
		{
			StorageManager.ClearCombinations();
			StorageManager.ClearFirstExtraFolder();
			StorageManager.ClearSecondExtraFolder();
			StorageManager.ClearThirdExtraFolder();
		}

		private static void ClearSecondExtraFolder()
		{
			string text = StorageManager.GetSecondExtraFolder();
			if (Directory.Exists(text))
			{
				StorageManager.DeleteDirectoryTree(text);
			}
		}

		private static void ClearThirdExtraFolder()
		{
			string text = StorageManager.GetThirdExtraFolder();
			if (Directory.Exists(text))
			{
				StorageManager.DeleteDirectoryTree(text);
			}
		}

		private static void ClearFirstExtraFolder()
		{
			string text = StorageManager.GetFirstExtraFolder();
			if (Directory.Exists(text))
			{
				StorageManager.DeleteDirectoryTree(text);
			}
		}

		private static void ClearCombinations()
		{
			foreach (FrameworkLanguageKey key in FrameworkLanguageKey.AllCombinations)
			{
				// Both option values are tried for every key, since either one may have produced a
				// folder.
				foreach (bool flag in new bool[] { true, false })
				{
					string text = StorageManager.GetCombinationPath(key, flag);
					if (Directory.Exists(text))
					{
						// Only files matching the cached-file pattern are removed from the inner
						// folder.
						StorageManager.DeleteCachedFiles(text);
					}
					string text2 = StorageManager.GetCombinationRoot(key, flag);
					if (Directory.Exists(text2))
					{
						// Matching files at the combination root are removed first.
						// DeleteDirectoryTree then empties the root's subfolders and remaining
						// files but leaves the root folder itself in place.
						StorageManager.DeleteCachedFiles(text2);
						StorageManager.DeleteDirectoryTree(text2);
					}
				}
			}
		}

		public static void DeleteDirectoryTree(string path)
		{
			// Subfolders are deleted first, then files, and the folder passed in is emptied but
			// kept. The first entry that fails stops the whole walk with a PathAccessException
			// naming that entry.
			foreach (string text in Directory.GetDirectories(path))
			{
				try
				{
					StorageManager.DeleteFileSystemEntry(new DirectoryInfo(text));
				}
				catch (UnauthorizedAccessException)
				{
					throw new PathAccessException(text);
				}
				catch (IOException)
				{
					throw new PathAccessException(text);
				}
			}
			foreach (string text2 in Directory.GetFiles(path))
			{
				try
				{
					StorageManager.DeleteFileSystemEntry(new FileInfo(text2));
				}
				catch (UnauthorizedAccessException)
				{
					throw new PathAccessException(text2);
				}
				catch (IOException)
				{
					throw new PathAccessException(text2);
				}
			}
		}

		public static void DeleteFileSystemEntry(FileSystemInfo entry)
		{
			// Resetting attributes to Normal lets read-only entries be deleted. A directory's
			// children are then deleted depth-first, so it is empty by the time the non-recursive
			// Delete runs.
			entry.Attributes = FileAttributes.Normal;
			DirectoryInfo directoryInfo = entry as DirectoryInfo;
			if (directoryInfo != null)
			{
				foreach (FileSystemInfo fileSystemInfo in directoryInfo.GetFileSystemInfos())
				{
					StorageManager.DeleteFileSystemEntry(fileSystemInfo);
				}
			}
			entry.Delete();
		}

		private static void DeleteCachedFiles(string path)
		{
			StorageManager.DeleteFiles(path, Resources2.StringTable.adu(7140));
		}

		private static void DeleteFiles(string path, string searchPattern)
		{
			foreach (string text in Directory.GetFiles(path, searchPattern))
			{
				try
				{
					File.Delete(text);
				}
				catch (UnauthorizedAccessException)
				{
					throw new PathAccessException(text);
				}
				catch (IOException)
				{
					throw new PathAccessException(text);
				}
			}
		}
	}
}
