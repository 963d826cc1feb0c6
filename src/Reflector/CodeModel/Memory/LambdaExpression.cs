/*
 * Holds a lambda expression: its parameter list, its body expression, an IL offset and a captured
 * method declaration. The parameter collection is created on first read, so it is never null to
 * callers. Equality looks only at the parameters, compared in order, so lambdas with equal
 * parameters but different bodies count as equal. ToString needs Body to be set.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class LambdaExpression : ILambdaExpression
	{
		public IMethodDeclaration CapturedMethodDeclaration
		{
			get
			{
				return this.capturedMethodDeclaration;
			}
			set
			{
				this.capturedMethodDeclaration = value;
			}
		}
		public IVariableDeclarationCollection Parameters
		{
			get
			{
				// Check if it is time to initialize the method parameters.
				if (this.parameters == null)
				{
					// Create and initialize the parameter collection.
					this.parameters = new VariableDeclarationCollection();
				}

				return this.parameters;
			}
		}
		public int IlOffset
		{
			get
			{
				return this.ilOffset;
			}
			set
			{
				this.ilOffset = value;
			}
		}
		/// <summary>
		/// Always -2, whatever IlOffset holds. The ilOffset field is separate and starts at -1
		/// until set.
		/// </summary>
		public int StartIlOffset
		{
			get
			{
				return -2;
			}
		}
		public IExpression Body
		{
			get
			{
				return this.body;
			}
			set
			{
				this.body = value;
			}
		}

		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			ILambdaExpression instance = obj as ILambdaExpression;
			if(instance != null)
			{
				// Counts are checked first, so the loop below can index both lists safely up to
				// the same length.
				if(this.Parameters.Count != instance.Parameters.Count)
					return false;

				for(int index = 0; index < this.Parameters.Count; index++)
				{
					if(!this.Parameters[index].Equals(instance.Parameters[index]))
						return false;
				}

				return true;
			}
			return false;
		}
		public override int GetHashCode()
		{
			// Based only on what Equals compares, so equal lambdas give equal hashes.
			return this.Parameters.Count;
		}
		public override string ToString()
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(Expression.LambdaSymbol);

				// Parameters are separated by ", ". For example, two parameters a and b give "a,
				// b" between the lambda symbol and ") => ".
				for(int index = 0; index < this.Parameters.Count; index++)
				{
					if(index != 0)
						writer.Write(", ");

					writer.Write(this.Parameters[index].ToString());
				}

				writer.Write(")"); writer.Write(" => ");
				writer.Write(this.Body.ToString());

				return writer.ToString();
			}
		}

		private IVariableDeclarationCollection parameters;
		private IExpression body;
		private IMethodDeclaration capturedMethodDeclaration;
		private int ilOffset = -1;
	}
}
