/*
 * Stateless reference-type constraint; any instance equals every other IReferenceTypeConstraint,
 * and all hash to 0, so they act as one value.
 */
namespace Reflector.CodeModel.Memory
{
    using System;

    public sealed class ReferenceTypeConstraint : IReferenceTypeConstraint, IType, IComparable
    {
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            IReferenceTypeConstraint constraint = obj as IReferenceTypeConstraint;
            if (constraint != null)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public int CompareTo(object value)
        {
            // Always -1, even against itself.
            return -1;
        }
    }
}
