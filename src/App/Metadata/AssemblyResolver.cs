/*
 * Resolves an assembly reference by asking the cache for its file location, then loading that file
 * through the assembly manager.
 */
namespace App.Metadata {
	using Reflector.CodeModel;

	internal sealed class AssemblyResolver : IAssemblyResolver
	{
		private IAssemblyManager assemblyManager;
		private IAssemblyCache assemblyCache;
		
		public IAssembly Resolve(IAssemblyReference value, string localPath)
		{
			string location; IAssembly assembly;
			location = assemblyCache.QueryLocation(value, localPath);
			assembly = assemblyManager.LoadFile(location);
			return assembly;
		}
	}
}
