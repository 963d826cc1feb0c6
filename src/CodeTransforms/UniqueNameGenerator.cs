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
    }
}
