/*
 * Builds, once at construction, a lookup from each type declaration to the visible types that name
 * it as base type or interface. The constructor walks every type of every assembly the manager
 * holds, nested types included, through TypeEnumerator. For each visible type, cec resolves its
 * base type and each interface and appends the type to the list kept under that declaration.
 * GetDerivedTypes then reads the list, or returns an empty array when there is none.
 */
using System;
using System.Collections;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class InheritanceMap
    {
        /// <summary>
        /// Keys are resolved declarations; values are ArrayLists of derived types, in the order the
        /// enumerator met them.
        /// </summary>
        IDictionary pairs;

        public InheritanceMap(IAssemblyManager assemblyManager, IVisibilityConfiguration visibility)
        {
            this.pairs = new Hashtable();

            IAssembly[] assemblies = new IAssembly[assemblyManager.Assemblies.Count];
            assemblyManager.Assemblies.CopyTo(assemblies, 0);

            TypeEnumerator enumerator = new TypeEnumerator(assemblies);
            while (enumerator.MoveNext())
            {
                ITypeDeclaration type = (ITypeDeclaration)enumerator.Current;
                // Only the derived type's visibility is checked; the base it points to is recorded
                // whatever its own visibility.
                if (MemberNameFormatter.IsVisible(type, visibility))
                {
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

        /// <summary>
        /// Records the type under the declaration of a base type or interface it names; a name
        /// that can't be resolved records nothing.
        /// </summary>
        private void cec(ITypeReference baseType, ITypeDeclaration type)
        {
            ITypeDeclaration declaration = baseType.Resolve();
            if (declaration != null)
            {
                ArrayList types = (ArrayList)this.pairs[declaration];
                if (types == null)
                {
                    types = new ArrayList();
                    this.pairs[declaration] = types;
                }
                types.Add(type);
            }
        }

        /// <summary>
        /// The visible types that derive from or implement the type.
        /// </summary>
        public ICollection GetDerivedTypes(ITypeDeclaration type)
        {
            ICollection types = (ICollection)this.pairs[type];
            return (types != null) ? types : new ITypeDeclaration[0];
        }
    }
}
