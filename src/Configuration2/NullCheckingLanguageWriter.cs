/*
 * Implements ILanguageWriterDelegate by passing every call, with its arguments unchanged, to a
 * wrapped delegate. When that delegate is null, every call does nothing at all. A caller holding
 * this wrapper can therefore make any call without first checking for a missing delegate.
 */
namespace Configuration2
{
	using Reflector.CodeModel;

	internal sealed class NullCheckingLanguageWriter : ILanguageWriterDelegate
	{
		/// <summary>
		/// Readonly, so whether it is null is fixed at construction, and every method's check gives
		/// the same answer for the life of the object.
		/// </summary>
		private readonly ILanguageWriterDelegate writerDelegate;

		/// <summary>
		/// Null is accepted and yields a writer on which every call is ignored.
		/// </summary>
		public NullCheckingLanguageWriter(ILanguageWriterDelegate writerDelegate)
		{
			this.writerDelegate = writerDelegate;
		}

		/// <summary>
		/// Only the delegate is checked; arguments, including a null type, are forwarded as given.
		/// </summary>
		public void StartType(ITypeDeclaration type)
		{
			if (writerDelegate != null)
			{
				writerDelegate.StartType(type);
			}
		}

		/// <summary>
		/// End calls are forwarded without checking that a matching start came first; this class
		/// keeps no state besides the delegate.
		/// </summary>
		public void EndType(ITypeDeclaration type)
		{
			if (writerDelegate != null)
			{
				writerDelegate.EndType(type);
			}
		}

		public void StartMethod(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.StartMethod(method);
			}
		}

		public void EndMethod(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.EndMethod(method);
			}
		}

		public void StartInsideFault()
		{
			if (writerDelegate != null)
			{
				writerDelegate.StartInsideFault();
			}
		}

		public void EndInsideFault()
		{
			if (writerDelegate != null)
			{
				writerDelegate.EndInsideFault();
			}
		}

		public void StartAnonymousMethod(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.StartAnonymousMethod(method);
			}
		}

		public void EndAnonymousMethod(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.EndAnonymousMethod(method);
			}
		}

		public void StartProperty(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.StartProperty(method);
			}
		}

		public void EndProperty(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.EndProperty(method);
			}
		}

		public void StartEvent(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.StartEvent(method);
			}
		}

		public void EndEvent(IMethodDeclaration method)
		{
			if (writerDelegate != null)
			{
				writerDelegate.EndEvent(method);
			}
		}

		public void StartField(IFieldDeclaration field)
		{
			if (writerDelegate != null)
			{
				writerDelegate.StartField(field);
			}
		}

		public void EndField(IFieldDeclaration field)
		{
			if (writerDelegate != null)
			{
				writerDelegate.EndField(field);
			}
		}

		public void IlOffset(int offset)
		{
			if (writerDelegate != null)
			{
				writerDelegate.IlOffset(offset);
			}
		}

		public void IlOffsetEnd(int offset)
		{
			if (writerDelegate != null)
			{
				writerDelegate.IlOffsetEnd(offset);
			}
		}

		/// <summary>
		/// Weak offsets pass through like IlOffset, and the offset value is not checked, so a
		/// negative one reaches the delegate unchanged.
		/// </summary>
		public void IlOffsetWeak(int offset)
		{
			if (writerDelegate != null)
			{
				writerDelegate.IlOffsetWeak(offset);
			}
		}

		public void DefinitionEndStart()
		{
			if (writerDelegate != null)
			{
				writerDelegate.DefinitionEndStart();
			}
		}

		public void DefinitionEndEnd()
		{
			if (writerDelegate != null)
			{
				writerDelegate.DefinitionEndEnd();
			}
		}

		public void LocalVariableAlias(int index, string alias)
		{
			if (writerDelegate != null)
			{
				writerDelegate.LocalVariableAlias(index, alias);
			}
		}

		public void AddConstituentExpressionStart(int offset)
		{
			if (writerDelegate != null)
			{
				writerDelegate.AddConstituentExpressionStart(offset);
			}
		}
	}
}
