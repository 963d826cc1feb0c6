/*
 * Statement node for a using block, holding a resource expression and a block body. Both setters
 * assign only when the new value differs by reference, and the check has no other effect. Two
 * statements are equal when their expressions and their bodies are both equal, and the hash adds
 * the two hashes. ToString lays out an opening text, the expression, a closing text, the body, and
 * line breaks.
 */
using System;
using System.Globalization;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
   [TypeId(956)]
   public sealed class UsingStatement : Statement, IUsingStatement, IStatement, IHasIlOffset
   {
      private IExpression expression;
      private IBlockStatement body;

      #region IUsingStatement Members

      public IExpression Expression
      {
         get
         {
            try
            {
               return this.expression;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8979, this);
               throw;
            }
         }
         set
         {
            try
            {
               if (this.expression != value)
               {
                  this.expression = value;
               }
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8980, this, value);
               throw;
            }
         }
      }

      public IBlockStatement Body
      {
         get
         {
            try
            {
               return this.body;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8981, this);
               throw;
            }
         }
         set
         {
            try
            {
               if (this.body != value)
               {
                  this.body = value;
               }
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8982, this, value);
               throw;
            }
         }
      }

      /// <summary>
      /// Identity short-circuits to true. Otherwise the expression is compared first, and a
      /// mismatch returns false before the body is compared. A null own Expression or Body raises
      /// NullReferenceException, which is reported and rethrown.
      /// </summary>
      public override bool Equals(object obj)
      {
         IUsingStatement other = null;

         try
         {
            if (this == obj)
            {
               return true;
            }
            other = obj as IUsingStatement;
            if (other != null)
            {
               if (!this.Expression.Equals(other.Expression))
               {
                  return false;
               }
               if (!this.Body.Equals(other.Body))
               {
                  return false;
               }
               return true;
            }
            return false;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8983, other, this, obj);
            throw;
         }
      }

      public override int GetHashCode()
      {
         try
         {
            // Adds the two hashes. In C#'s default unchecked context an overflowing sum wraps
            // instead of throwing. Both parts must be non-null.
            return this.Expression.GetHashCode() + this.Body.GetHashCode();
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8984, this);
            throw;
         }
      }

      #endregion

      /// <summary>
      /// The output is the opening text, the expression text, a closing text, a newline, the body
      /// text and a final newline, all written with the invariant culture.
      /// </summary>
      public override string ToString()
      {
         System.IO.StringWriter writer = null;
         string text = null;

         try
         {
            writer = new System.IO.StringWriter(CultureInfo.InvariantCulture);
            try
            {
               writer.Write(Resources2.StringTable.adu(63399));
               writer.Write(this.Expression.ToString());
               writer.Write(Resources2.StringTable.adu(3103));
               writer.WriteLine();
               writer.Write(this.Body.ToString());
               writer.WriteLine();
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
            ExceptionReporter.Report(_Exception, 8985, writer, text, this);
            throw;
         }
      }

      public UsingStatement()
      {
         try
         {
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8986, this);
            throw;
         }
      }
   }
}
