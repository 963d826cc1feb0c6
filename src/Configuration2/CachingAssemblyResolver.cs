/*
 * Wraps another resolver and remembers its answer per reference, so the inner resolver runs once
 * per reference.
 */
using System;
using System.Collections;
using Reflector.CodeModel;

namespace Configuration2
{
	internal sealed class CachingAssemblyResolver : IAssemblyResolver
	{
		private IDictionary cache;

		private IAssemblyResolver innerResolver;

		public CachingAssemblyResolver(IAssemblyResolver resolver)
		{
			this.cache = new Hashtable();
			this.innerResolver = resolver;
		}

		public IAssembly Resolve(IAssemblyReference reference, string localPath)
		{
			// Keyed by reference only: later calls with another localPath reuse the first result,
			// null results included.
			if (!this.cache.Contains(reference))
			{
				IAssembly assembly = this.innerResolver.Resolve(reference, localPath);
				this.cache.Add(reference, assembly);
			}
			return (IAssembly)this.cache[reference];
		}
	}
}
