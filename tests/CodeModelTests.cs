using System;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using Xunit;

namespace Security.Tests
{
	public class CodeModelTests
	{
		[Fact]
		public void AssemblyReferenceTakesItsTokenFromThePublicKeyAndShowsItsDisplayName()
		{
			// The 16-byte standard public key has the well-known token b77a5c561934e089.
			AssemblyReference reference = new AssemblyReference();
			reference.Name = "mscorlib";
			reference.Version = new Version(4, 0, 0, 0);
			reference.PublicKey = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 4, 0, 0, 0, 0, 0, 0, 0 };

			Assert.Equal("mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", reference.ToString());

			// A key shorter than 16 bytes is refused by the setter with this message; eight bytes
			// is below that minimum.
			InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => reference.PublicKey = new byte[8]);
			Assert.Equal("A public key must be at least 16 bytes long.", error.Message);
		}

		[Fact]
		public void TypeReferenceEqualsTheDeclarationItNamesInAnotherAssemblyObject()
		{
			AssemblyReference mscorlib = new AssemblyReference();
			mscorlib.Name = "mscorlib";
			TypeReference reference = new TypeReference();
			reference.Namespace = "System";
			reference.Name = "String";
			reference.Owner = mscorlib;

			TypeDeclaration declaration = new TypeDeclaration();
			declaration.Namespace = "System";
			declaration.Name = "String";
			TypeDeclaration other = new TypeDeclaration();
			other.Namespace = "System";
			other.Name = "Object";

			// A reference and a declaration compare equal by namespace and name alone, in both
			// directions, even though only the reference has an owner.
			Assert.True(reference.Equals(declaration));
			Assert.True(declaration.Equals(reference));
			Assert.False(reference.Equals(other));
			// String sorts after Object, so the comparison is positive.
			Assert.True(reference.CompareTo(other) > 0);
		}
	}
}
