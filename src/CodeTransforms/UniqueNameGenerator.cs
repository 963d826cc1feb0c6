using System;
using System.Globalization;
using Reflector.CodeModel;

namespace CodeTransforms
{
    internal sealed partial class UniqueNameGenerator
    {
        private UniqueNameGenerator()
        {
        }

        /// <summary>
        /// Appends 1, 2, 3 and so on to the base name until the result is not in existingNames, so
        /// the result never collides with a listed name. Example: with "x1" and "x2" taken, a base
        /// of "x" gives "x3".
        /// </summary>
        public static string GenerateUniqueName(IType type, string[] existingNames)
        {
            string result;
            string baseName;
            int i;
            result = string.Empty;
            baseName = GetBaseName(type);
            i = 1;
            do
            {
                // The invariant culture keeps the digits the same on every machine locale.
                result = baseName + i.ToString(CultureInfo.InvariantCulture);
                i++;
            }
            while (Array.IndexOf<string>(existingNames, result) != -1);
            return result;
        }

        /// <summary>
        /// The type's own name with its first letter in lower case and any generic arity suffix
        /// cut off; arrays add "Array" and pointers and by-reference types "Pointer" to their
        /// element's base name. Example: List`1 gives "list", Int32[] gives "intArray".
        /// </summary>
        private static string GetBaseName(IType type)
        {
            IArrayType arrayType = type as IArrayType;
            if (arrayType != null)
            {
                return GetBaseName(arrayType.ElementType) + "Array";
            }
            IPointerType pointerType = type as IPointerType;
            if (pointerType != null)
            {
                return GetBaseName(pointerType.ElementType) + "Pointer";
            }
            IReferenceType referenceType = type as IReferenceType;
            if (referenceType != null)
            {
                return GetBaseName(referenceType.ElementType) + "Pointer";
            }
            string name = null;
            ITypeReference typeReference = type as ITypeReference;
            if (typeReference != null)
            {
                name = typeReference.Name;
            }
            IGenericParameter genericParameter = type as IGenericParameter;
            if (genericParameter != null)
            {
                name = genericParameter.Name;
            }
            if (name == null || name.Length == 0)
            {
                return "obj";
            }
            int index = name.IndexOf('`');
            if (index > 0)
            {
                name = name.Substring(0, index);
            }
            // Trailing digits would run into the number appended to the name, so Int32 gives
            // "int" rather than "int32".
            name = name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (name.Length == 0)
            {
                return "obj";
            }
            return char.ToLower(name[0], CultureInfo.InvariantCulture) + name.Substring(1);
        }
    }
}
