using System;
using System.Runtime.InteropServices;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Configuration2
{
	[TypeId(397)]
	internal sealed class SignatureVerifier
	{
		public SignatureVerifier()
		{
			try
			{
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 3935, this);
				throw;
			}
		}

		/// <summary>
		/// Accepts an assembly only when the runtime's strong-name check verifies the signature of
		/// its file. Where that check cannot run (no mscoree, as on Mono), the assembly is refused.
		/// </summary>
		public static bool IsTrustedAssembly(System.Reflection.Assembly assembly)
		{
			byte wasVerified = 0;
			try
			{
				return SignatureNative.StrongNameSignatureVerificationEx(assembly.Location, 1, ref wasVerified) && wasVerified != 0;
			}
			catch (DllNotFoundException)
			{
				return false;
			}
			catch (EntryPointNotFoundException)
			{
				return false;
			}
		}

		[TypeId(398)]
		private sealed class SignatureNative
		{
			/// <summary>
			/// Returns whether the file's strong-name signature verified; wasVerified reports
			/// whether verification actually ran.
			/// </summary>
			[DllImport("mscoree.dll", EntryPoint = "StrongNameSignatureVerificationEx", CharSet = CharSet.Unicode)]
			internal static extern bool StrongNameSignatureVerificationEx(string filePath, byte forceVerification, ref byte wasVerified);

			public SignatureNative()
			{
				try
				{
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 3937, this);
					throw;
				}
			}
		}
	}
}
