/*
 * Turns the paired start and end calls of an ILanguageWriterDelegate into disposable scopes. Each
 * Start method, and also IlOffset and IlOffsetWeak, sends the start call at once and returns an
 * object whose Dispose sends the matching end call with the same argument. A using block around
 * the writing therefore sends the end call even when the code inside throws. Nested using blocks
 * end in the reverse order of their starts. LocalVariableAlias and AddConstituentExpressionStart
 * have no end call and are forwarded directly.
 */
namespace Configuration2
{
	using Reflector.CodeModel;
	using System;

	internal sealed class ExceptionGuardingLanguageWriter
	{
		/// <summary>
		/// Shared with every scope this writer creates, so each end call goes to the same delegate
		/// as its start.
		/// </summary>
		private readonly ILanguageWriterDelegate writerDelegate;

		public ExceptionGuardingLanguageWriter(ILanguageWriterDelegate writerDelegate)
		{
			this.writerDelegate = writerDelegate;
		}

		public IDisposable StartType(ITypeDeclaration type)
		{
			// The start call comes before the scope exists, so if it throws, no scope is returned
			// and no end call is sent.
			writerDelegate.StartType(type);
			return new TypeScope(writerDelegate, type);
		}

		public IDisposable StartMethod(IMethodDeclaration method)
		{
			writerDelegate.StartMethod(method);
			return new MethodScope(writerDelegate, method);
		}

		public IDisposable StartInsideFault()
		{
			writerDelegate.StartInsideFault();
			return new InsideFaultScope(writerDelegate);
		}

		public IDisposable StartAnonymousMethod(IMethodDeclaration method)
		{
			writerDelegate.StartAnonymousMethod(method);
			return new AnonymousMethodScope(writerDelegate, method);
		}

		/// <summary>
		/// Property and event scopes are keyed by an IMethodDeclaration, and that same object is
		/// handed back to EndProperty or EndEvent.
		/// </summary>
		public IDisposable StartProperty(IMethodDeclaration method)
		{
			writerDelegate.StartProperty(method);
			return new PropertyScope(writerDelegate, method);
		}

		public IDisposable StartEvent(IMethodDeclaration method)
		{
			writerDelegate.StartEvent(method);
			return new EventScope(writerDelegate, method);
		}

		public IDisposable StartField(IFieldDeclaration field)
		{
			writerDelegate.StartField(field);
			return new FieldScope(writerDelegate, field);
		}

		public IDisposable IlOffset(int offset)
		{
			writerDelegate.IlOffset(offset);
			return new IlOffsetScope(writerDelegate, offset);
		}

		/// <summary>
		/// A weak offset is closed by the same IlOffsetEnd as a normal one, so the scope cannot
		/// tell which kind it ended.
		/// </summary>
		public IDisposable IlOffsetWeak(int offset)
		{
			writerDelegate.IlOffsetWeak(offset);
			return new IlOffsetScope(writerDelegate, offset);
		}

		/// <summary>
		/// The delegate's names differ from this method's: it opens with DefinitionEndStart, and
		/// its scope closes with DefinitionEndEnd.
		/// </summary>
		public IDisposable StartDefinitionEnd()
		{
			writerDelegate.DefinitionEndStart();
			return new DefinitionEndScope(writerDelegate);
		}

		public void LocalVariableAlias(int index, string alias)
		{
			writerDelegate.LocalVariableAlias(index, alias);
		}

		public void AddConstituentExpressionStart(int offset)
		{
			writerDelegate.AddConstituentExpressionStart(offset);
		}

		/// <summary>
		/// Keeps the type from the start call so that EndType receives the same object.
		/// </summary>
		private sealed class TypeScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			private readonly ITypeDeclaration type;

			public TypeScope(ILanguageWriterDelegate writerDelegate, ITypeDeclaration type)
			{
				this.writerDelegate = writerDelegate;
				this.type = type;
			}

			/// <summary>
			/// Has no guard against repeat calls, so each Dispose sends another EndType; dispose
			/// each scope once. The other scopes behave the same way.
			/// </summary>
			public void Dispose()
			{
				writerDelegate.EndType(type);
			}
		}

		private sealed class MethodScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			private readonly IMethodDeclaration method;

			public MethodScope(ILanguageWriterDelegate writerDelegate, IMethodDeclaration method)
			{
				this.writerDelegate = writerDelegate;
				this.method = method;
			}

			public void Dispose()
			{
				writerDelegate.EndMethod(method);
			}
		}

		private sealed class InsideFaultScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			public InsideFaultScope(ILanguageWriterDelegate writerDelegate)
			{
				this.writerDelegate = writerDelegate;
			}

			public void Dispose()
			{
				writerDelegate.EndInsideFault();
			}
		}

		private sealed class AnonymousMethodScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			private readonly IMethodDeclaration method;

			public AnonymousMethodScope(ILanguageWriterDelegate writerDelegate, IMethodDeclaration method)
			{
				this.writerDelegate = writerDelegate;
				this.method = method;
			}

			public void Dispose()
			{
				writerDelegate.EndAnonymousMethod(method);
			}
		}

		private sealed class PropertyScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			private readonly IMethodDeclaration method;

			public PropertyScope(ILanguageWriterDelegate writerDelegate, IMethodDeclaration method)
			{
				this.writerDelegate = writerDelegate;
				this.method = method;
			}

			public void Dispose()
			{
				writerDelegate.EndProperty(method);
			}
		}

		private sealed class EventScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			private readonly IMethodDeclaration method;

			public EventScope(ILanguageWriterDelegate writerDelegate, IMethodDeclaration method)
			{
				this.writerDelegate = writerDelegate;
				this.method = method;
			}

			public void Dispose()
			{
				writerDelegate.EndEvent(method);
			}
		}

		private sealed class FieldScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			private readonly IFieldDeclaration field;

			public FieldScope(ILanguageWriterDelegate writerDelegate, IFieldDeclaration field)
			{
				this.writerDelegate = writerDelegate;
				this.field = field;
			}

			public void Dispose()
			{
				writerDelegate.EndField(field);
			}
		}

		/// <summary>
		/// Used by both IlOffset and IlOffsetWeak; it stores the offset so that IlOffsetEnd gets
		/// the value the scope opened with.
		/// </summary>
		private sealed class IlOffsetScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			private readonly int offset;

			public IlOffsetScope(ILanguageWriterDelegate writerDelegate, int offset)
			{
				this.writerDelegate = writerDelegate;
				this.offset = offset;
			}

			public void Dispose()
			{
				writerDelegate.IlOffsetEnd(offset);
			}
		}

		private sealed class DefinitionEndScope : IDisposable
		{
			private readonly ILanguageWriterDelegate writerDelegate;

			public DefinitionEndScope(ILanguageWriterDelegate writerDelegate)
			{
				this.writerDelegate = writerDelegate;
			}

			public void Dispose()
			{
				writerDelegate.DefinitionEndEnd();
			}
		}
	}
}
