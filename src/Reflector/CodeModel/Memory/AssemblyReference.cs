/*
 * Describes a module's reference to another assembly by its identity fields, and turns it into a
 * loaded assembly on demand through the assembly manager reached from its Context module. Setting
 * a public key derives the eight-byte token with a nested SHA-1 implementation, and setting the
 * token directly clears the key. Equality uses the same manager-comparer-or-AssemblyUtilities
 * choice as Assembly, reached through Context.
 */
using System;
using System.Configuration.Assemblies;
using System.IO;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed partial class AssemblyReference : IAssemblyReference, IComparable
	{
		/// <summary>
		/// The loaded target is held weakly so the referenced assembly can be collected. Resolve
		/// loads it again once the reference is dead.
		/// </summary>
		private WeakReference assembly;
		private IModule context;
		/// <summary>
		/// Name and Culture start as empty strings rather than null, so GetHashCode works on a
		/// fresh reference.
		/// </summary>
		private string name = string.Empty;
		private Version version;
		private string culture = string.Empty;
		private byte[] publicKey;
		private byte[] publicKeyToken;
		private byte[] hashValue;
		private bool retargetable;

		/// <summary>
		/// Needs Context, its Assembly and that assembly's AssemblyManager to be set. The directory
		/// of the context module's file is passed to Load, so references are looked up next to the
		/// module that made them.
		/// </summary>
		public IAssembly Resolve()
		{
			if (this.assembly == null || !this.assembly.IsAlive)
			{
				IAssemblyManager assemblyManager = this.Context.Assembly.AssemblyManager;
				object target = assemblyManager.Load(this, Path.GetDirectoryName(this.Context.Location));
				this.assembly = new WeakReference(target);
			}
			return (IAssembly)this.assembly.Target;
		}
		public IModule Context
		{
			get
			{
				return this.context;
			}
			set
			{
				this.context = value;
			}
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public Version Version
		{
			get
			{
				return this.version;
			}
			set
			{
				this.version = value;
			}
		}
		public string Culture
		{
			get
			{
				return this.culture;
			}
			set
			{
				this.culture = value;
			}
		}
		public byte[] PublicKey
		{
			get
			{
				return this.publicKey;
			}
			set
			{
				this.publicKey = value;
				// The token is reset first, so a null or empty key leaves an empty token rather
				// than a stale one.
				this.publicKeyToken = new byte[0];
				if (value != null && value.Length != 0)
				{
					if (value.Length < 16) throw new InvalidOperationException(ExceptionMessages.ResourceManager.GetString("PublicKeyTokenMustBe16Bytes"));
					// The token is the last eight bytes of the 20-byte hash in reverse order:
					// bytes[19] becomes token[0] and bytes[12] becomes token[7].
					byte[] bytes = new Sha1Hasher(value).GetHash();
					this.publicKeyToken = new byte[8];
					for (int i = 0; i < 8; i++)
					{
						this.publicKeyToken[i] = bytes[bytes.Length - 1 - i];
					}
				}
			}
		}
		public byte[] PublicKeyToken
		{
			get
			{
				return this.publicKeyToken;
			}
			set
			{
				// Assigning a token directly discards the key, since the stored key could no
				// longer be the one the token came from.
				this.publicKey = new byte[0];
				this.publicKeyToken = value;
			}
		}
		public byte[] HashValue
		{
			get
			{
				return this.hashValue;
			}
			set
			{
				this.hashValue = value;
			}
		}
		public bool Retargetable
		{
			get
			{
				return this.retargetable;
			}
			set
			{
				this.retargetable = value;
			}
		}
		public override bool Equals(object obj)
		{
			if (this == obj) return true;
			IAssemblyReference assemblyReference = obj as IAssemblyReference;
			if (assemblyReference != null)
			{
				// The comparer is looked up through Context and its Assembly, so both must be set
				// before comparing.
				IAssemblyManager assemblyManager = this.Context.Assembly.AssemblyManager;
				if (assemblyManager.Comparer != null)
					return assemblyManager.Comparer.Equals(this, assemblyReference);
				else
					return AssemblyUtilities.Equals(this, assemblyReference);
			}
			return false;
		}
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}
		public override string ToString()
		{
			return AssemblyUtilities.ToString(this);
		}
		public int CompareTo(object obj)
		{
			IAssemblyReference reference = obj as IAssemblyReference;
			if (reference != null)
				return AssemblyUtilities.CompareTo(this, reference);
			throw new ArgumentException(ExceptionMessages.ResourceManager.GetString("ObjectCannotBeCompared"), ExceptionMessages.ResourceManager.GetString("ObjectArgument"));
		}


		private sealed partial class Sha1Hasher
		{
			/// <summary>
			/// Total bytes fed to Update, padding included. Its low six bits give the fill level of
			/// the current 64-byte block.
			/// </summary>
			private long bytecountlo;
			/// <summary>
			/// Holds the partial 64-byte block while hashing. After construction it is replaced by
			/// the 20-byte result that GetHash returns.
			/// </summary>
			private byte[] data;
			private uint[] digest;
			private uint[] expandedBuffer;

			public Sha1Hasher(byte[] buffer)
			{
				this.digest = new uint[5];
				this.data = new byte[0x40];
				this.expandedBuffer = new uint[80];
				this.bytecountlo = 0L;
				// These are SHA-1's five starting words. The whole input is hashed right here, so
				// one instance serves exactly one message.
				this.digest[0] = 0x67452301;
				this.digest[1] = 0xefcdab89;
				this.digest[2] = 0x98badcfe;
				this.digest[3] = 0x10325476;
				this.digest[4] = 0xc3d2e1f0;
				Array.Clear(this.data, 0, this.data.Length);
				Array.Clear(this.expandedBuffer, 0, this.expandedBuffer.Length);
				this.Update(buffer, 0, buffer.Length);
				this.data = this.Final();
			}
			private void Update(byte[] buffer, int offset, int count)
			{
				// index counts the bytes already waiting in data. Example: index 60 with count 10
				// copies 4 bytes to complete the block and transforms it, then the remaining 6 go
				// to data[0..5].
				int index = (int)(this.bytecountlo & 0x3fL);
				this.bytecountlo += count;
				if ((index > 0) && ((index + count) >= 0x40))
				{
					Buffer.BlockCopy(buffer, offset, this.data, index, 0x40 - index);
					offset += 0x40 - index;
					count -= 0x40 - index;
					SHATransform(this.digest, this.data);
					index = 0;
				}
				// Whole blocks are copied into data and transformed one at a time. A tail under 64
				// bytes waits in data for more input or for padding.
				while (count >= 0x40)
				{
					Buffer.BlockCopy(buffer, offset, this.data, 0, 0x40);
					offset += 0x40;
					count -= 0x40;
					SHATransform(this.digest, this.data);
				}
				if (count > 0) Buffer.BlockCopy(buffer, offset, this.data, index, count);
			}
			/// <summary>
			/// Pads the message with a one bit, zeros and the message length in bits (big-endian),
			/// so that the last block is full, and returns the 20-byte digest.
			/// </summary>
			private byte[] Final()
			{
				// Captured before the padding goes through Update, because that call advances
				// bytecountlo too.
				long bitCount = this.bytecountlo * 8;
				int index = (int)(this.bytecountlo & 0x3fL);
				// The padding ends the message on a block boundary with eight bytes left for the
				// length. Example: index 20 gives padLength 36 and 44 padding bytes, 64 in total;
				// index 60 gives padLength 60 and 68 bytes, for 128.
				int padLength = (index < 56) ? (56 - index) : (120 - index);
				byte[] padding = new byte[padLength + 8];
				padding[0] = 0x80;
				for (int i = 0; i < 8; i++)
				{
					// i = 0 takes the top byte of bitCount, so the length is written most
					// significant byte first.
					padding[padLength + i] = (byte)(bitCount >> (56 - (8 * i)));
				}
				this.Update(padding, 0, padding.Length);
				byte[] hash = new byte[20];
				WordsToBytes(hash, this.digest, 5);
				return hash;
			}
			public byte[] GetHash()
			{
				return this.data;
			}
			/// <summary>
			/// Runs 80 rounds on one block in four stages of 20, each stage with its own mixing
			/// function (choice, parity, majority, parity) and its own constant. Each loop pass
			/// unrolls five rounds and rotates the roles of a to e between statements instead of
			/// moving values around; t carries over from one loop to the next. Shifts by 5 and 27
			/// form a left rotation by 5, and shifts by 30 and 2 a rotation by 30. The results are
			/// added into state, not stored over it.
			/// </summary>
			private void SHATransform(uint[] state, byte[] block)
			{
				uint a = state[0];
				uint b = state[1];
				uint c = state[2];
				uint d = state[3];
				uint e = state[4];

				BytesToWords(this.expandedBuffer, 0x10, block);
				SHAExpand(this.expandedBuffer);
				int t;
				for (t = 0; t < 20; t += 5)
				{
					e += ((a << 5) | (a >> 0x1b)) + (d ^ (b & (c ^ d))) + this.expandedBuffer[t] + 0x5a827999;
					b = (b << 30) | (b >> 2);
					d += ((e << 5) | (e >> 0x1b)) + (c ^ (a & (b ^ c))) + this.expandedBuffer[t + 1] + 0x5a827999;
					a = (a << 30) | (a >> 2);
					c += ((d << 5) | (d >> 0x1b)) + (b ^ (e & (a ^ b))) + this.expandedBuffer[t + 2] + 0x5a827999;
					e = (e << 30) | (e >> 2);
					b += ((c << 5) | (c >> 0x1b)) + (a ^ (d & (e ^ a))) + this.expandedBuffer[t + 3] + 0x5a827999;
					d = (d << 30) | (d >> 2);
					a += ((b << 5) | (b >> 0x1b)) + (e ^ (c & (d ^ e))) + this.expandedBuffer[t + 4] + 0x5a827999;
					c = (c << 30) | (c >> 2);
				}
				while (t < 40)
				{
					e += ((a << 5) | (a >> 0x1b)) + (b ^ c ^ d) + this.expandedBuffer[t] + 0x6ed9eba1;
					b = (b << 30) | (b >> 2);
					d += ((e << 5) | (e >> 0x1b)) + (a ^ b ^ c) + this.expandedBuffer[t + 1] + 0x6ed9eba1;
					a = (a << 30) | (a >> 2);
					c += ((d << 5) | (d >> 0x1b)) + (e ^ a ^ b) + this.expandedBuffer[t + 2] + 0x6ed9eba1;
					e = (e << 30) | (e >> 2);
					b += ((c << 5) | (c >> 0x1b)) + (d ^ e ^ a) + this.expandedBuffer[t + 3] + 0x6ed9eba1;
					d = (d << 30) | (d >> 2);
					a += ((b << 5) | (b >> 0x1b)) + (c ^ d ^ e) + this.expandedBuffer[t + 4] + 0x6ed9eba1;
					c = (c << 30) | (c >> 2);
					t += 5;
				}
				while (t < 60)
				{
					e += ((a << 5) | (a >> 0x1b)) + ((b & c) | (d & (b | c))) + this.expandedBuffer[t] + 0x8f1bbcdc;
					b = (b << 30) | (b >> 2);
					d += ((e << 5) | (e >> 0x1b)) + ((a & b) | (c & (a | b))) + this.expandedBuffer[t + 1] + 0x8f1bbcdc;
					a = (a << 30) | (a >> 2);
					c += ((d << 5) | (d >> 0x1b)) + ((e & a) | (b & (e | a))) + this.expandedBuffer[t + 2] + 0x8f1bbcdc;
					e = (e << 30) | (e >> 2);
					b += ((c << 5) | (c >> 0x1b)) + ((d & e) | (a & (d | e))) + this.expandedBuffer[t + 3] + 0x8f1bbcdc;
					d = (d << 30) | (d >> 2);
					a += ((b << 5) | (b >> 0x1b)) + ((c & d) | (e & (c | d))) + this.expandedBuffer[t + 4] + 0x8f1bbcdc;
					c = (c << 30) | (c >> 2);
					t += 5;
				}
				while (t < 80)
				{
					e += ((a << 5) | (a >> 0x1b)) + (b ^ c ^ d) + this.expandedBuffer[t] + 0xca62c1d6;
					b = (b << 30) | (b >> 2);
					d += ((e << 5) | (e >> 0x1b)) + (a ^ b ^ c) + this.expandedBuffer[t + 1] + 0xca62c1d6;
					a = (a << 30) | (a >> 2);
					c += ((d << 5) | (d >> 0x1b)) + (e ^ a ^ b) + this.expandedBuffer[t + 2] + 0xca62c1d6;
					e = (e << 30) | (e >> 2);
					b += ((c << 5) | (c >> 0x1b)) + (d ^ e ^ a) + this.expandedBuffer[t + 3] + 0xca62c1d6;
					d = (d << 30) | (d >> 2);
					a += ((b << 5) | (b >> 0x1b)) + (c ^ d ^ e) + this.expandedBuffer[t + 4] + 0xca62c1d6;
					c = (c << 30) | (c >> 2);
					t += 5;
				}
				state[0] += a;
				state[1] += b;
				state[2] += c;
				state[3] += d;
				state[4] += e;
			}
			/// <summary>
			/// Builds schedule words 16 to 79. Each is the XOR of the words 3, 8, 14 and 16 places
			/// back, rotated left by one bit.
			/// </summary>
			private static void SHAExpand(uint[] array)
			{
				int i = 0x10;
				while (i < 80)
				{
					uint num2 = ((array[i - 3] ^ array[i - 8]) ^ array[i - 14]) ^ array[i - 0x10];
					array[i] = (num2 << 1) | (num2 >> 0x1f);
					i++;
				}
			}
			/// <summary>
			/// Writes each word big-endian, so 0x01020304 becomes bytes 01 02 03 04. outputLength
			/// counts words, so output needs four times as many bytes.
			/// </summary>
			internal static void WordsToBytes(byte[] output, uint[] input, int outputLength)
			{
				int num2 = 0;
				int index = 0;
				while (num2 < outputLength)
				{
					output[index] = (byte)((input[num2] >> 0x18) & 0xff);
					output[index + 1] = (byte)((input[num2] >> 0x10) & 0xff);
					output[index + 2] = (byte)((input[num2] >> 8) & 0xff);
					output[index + 3] = (byte)(input[num2] & 0xff);
					num2++;
					index += 4;
				}
			}
			/// <summary>
			/// Reverse of WordsToBytes: packs four bytes per word, first byte highest, reading 4 ×
			/// outputLength bytes from input.
			/// </summary>
			internal static void BytesToWords(uint[] output, int outputLength, byte[] input)
			{
				int num2 = 0;
				int index = 0;
				while (num2 < outputLength)
				{
					output[num2] = (uint)((((input[index] << 0x18) | (input[index + 1] << 0x10)) | (input[index + 2] << 8)) | input[index + 3]);
					num2++;
					index += 4;
				}
			}
		}
	}
}
