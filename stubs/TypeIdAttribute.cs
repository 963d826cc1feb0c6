// Stand-in for the obfuscator's run-time attribute SmartAssembly.SmartExceptionsCore.TypeIdAttribute,
// which marks each type with a number for its exception reports. Nothing reads it.
using System;

namespace SmartAssembly.SmartExceptionsCore
{
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class TypeIdAttribute : Attribute
	{
		public TypeIdAttribute(int id)
		{
		}
	}
}
