/*
 * Reference to a variable declaration, fixed when constructed. Resolve returns that declaration.
 * Two references are equal when their resolved declarations are equal. The hash comes from the
 * declaration's name, or 0 when the name is null. ToString writes the identifier between two
 * string-table texts, followed by the name.
 */
using System;
using System.Globalization;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
   [TypeId(962)]
   public sealed class VariableReference : IVariableReference
   {
      /// <summary>
      /// Set only by the constructor, so a reference always resolves to the same declaration.
      /// </summary>
      private IVariableDeclaration variable;

      /// <summary>
      /// The declaration is stored as given, and null is accepted. A null declaration makes Equals,
      /// GetHashCode and ToString fail with NullReferenceException, which each reports and
      /// rethrows.
      /// </summary>
      public VariableReference(IVariableDeclaration variable)
      {
         try
         {
            this.variable = variable;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9044, this, variable);
            throw;
         }
      }

      public IVariableDeclaration Resolve()
      {
         try
         {
            return this.variable;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9045, this);
            throw;
         }
      }

      /// <summary>
      /// Identity short-circuits to true. Any other IVariableReference is equal when its resolved
      /// declaration equals this one's; null or other objects give false.
      /// </summary>
      public override bool Equals(object obj)
      {
         IVariableReference other = null;

         try
         {
            if (this == obj)
            {
               return true;
            }
            other = obj as IVariableReference;
            if (other != null)
            {
               if (!this.Resolve().Equals(other.Resolve()))
               {
                  return false;
               }
               return true;
            }
            return false;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9046, other, this, obj);
            throw;
         }
      }

      /// <summary>
      /// Hashes only the declaration's name. A null name gives 0, and references to different
      /// declarations with the same name share a hash.
      /// </summary>
      public override int GetHashCode()
      {
         try
         {
            if (this.Resolve().Name == null)
            {
               return 0;
            }
            return this.Resolve().Name.GetHashCode();
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9047, this);
            throw;
         }
      }

      public override string ToString()
      {
         System.IO.StringWriter writer = null;
         string text = null;

         try
         {
            writer = new System.IO.StringWriter(CultureInfo.InvariantCulture);
            try
            {
               // The identifier is placed between two string-table texts by string concatenation.
               // The name is then written right after it.
               writer.Write(Resources2.StringTable.adu(300) + this.Resolve().Identifier + Resources2.StringTable.adu(1313));
               writer.Write(this.Resolve().Name);
               text = writer.ToString();
            }
            finally
            {
               if (writer != null)
               {
                  writer.Dispose();
               }
            }
            return text;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9048, writer, text, this);
            throw;
         }
      }
   }
}
