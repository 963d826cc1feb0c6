using System.Collections;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class InheritanceMap
    {
        IDictionary pairs;

        /// <summary>
        /// Builds the map from every type, nested types included, across all loaded assemblies.
        /// Only types passing the visibility check are recorded, keyed by each base type and
        /// interface they name.
        /// </summary>
        public InheritanceMap(IAssemblyManager assemblyManager, IVisibilityConfiguration visibility)
        {
            this.pairs = new Hashtable();

            // The collection is copied into an array because TypeEnumerator only takes arrays.
            IAssembly[] assemblies = new IAssembly[assemblyManager.Assemblies.Count];
            assemblyManager.Assemblies.CopyTo(assemblies, 0);

            TypeEnumerator enumerator = new TypeEnumerator(assemblies);
            while (enumerator.MoveNext())
            {
                ITypeDeclaration type = (ITypeDeclaration)enumerator.Current;
                if (MemberNameFormatter.bbf(type, visibility))
                {
                    // Types with no base type, such as interfaces, add only their interface
                    // entries.
                    if (type.BaseType != null)
                    {
                        this.cec(type.BaseType, type);
                    }

                    foreach (ITypeReference item in type.Interfaces)
                    {
                        this.cec(item, type);
                    }
                }
            }
        }
    }
}
