/*
 * Expression node with a single operand expression. Equality and hashing depend only on that
 * operand. The starting IL offset is the earlier of the node's own offset and the operand's, with
 * negative values treated as absent.
 */
using System;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
   [TypeId(949)]
   public sealed class TypeOfTypedReferenceExpression : Expression, ITypeOfTypedReferenceExpression, IExpression,
                                                        IHasIlOffset
   {
      /// <summary>
      /// The operand; it is stored as given, and null is not rejected.
      /// </summary>
      private IExpression expression;

      #region ITypeOfTypedReferenceExpression Members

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
               ExceptionReporter.Report(_Exception, 8890, this);
               throw;
            }
         }
         set
         {
            try
            {
               this.expression = value;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8891, this, value);
               throw;
            }
         }
      }

      /// <summary>
      /// Reference identity short-circuits to true. Another ITypeOfTypedReferenceExpression is
      /// equal when its operand equals this one's. A null own operand raises
      /// NullReferenceException, which is reported and rethrown.
      /// </summary>
      public override bool Equals(object obj)
      {
         ITypeOfTypedReferenceExpression other = null;

         try
         {
            if (this == obj)
            {
               return true;
            }
            other = obj as ITypeOfTypedReferenceExpression;
            if (other != null)
            {
               return this.Expression.Equals(other.Expression);
            }
            return false;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8892, other, this, obj);
            throw;
         }
      }

      public override int GetHashCode()
      {
         try
         {
            return this.Expression.GetHashCode();
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8893, this);
            throw;
         }
      }

      #endregion

      #region IHasIlOffset Members

      /// <summary>
      /// Negative offsets mean no position. For example, base 10 and operand 4 give 4; base -1 and
      /// operand 7 give 7; base 10 and operand -1 give 10; both -1 give -1.
      /// </summary>
      public override int StartIlOffset
      {
         get
         {
            int offset = 0;
            int expressionOffset = 0;

            try
            {
               offset = base.StartIlOffset;
               expressionOffset = this.expression.StartIlOffset;
               // The && binds tighter than ||, so this reads: offset < 0 || (expressionOffset >= 0
               // && expressionOffset < offset).
               if (offset < 0 || expressionOffset >= 0 && expressionOffset < offset)
               {
                  offset = expressionOffset;
               }
               return offset;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8894, offset, expressionOffset, this);
               throw;
            }
         }
      }

      #endregion

      public TypeOfTypedReferenceExpression()
      {
         try
         {
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8895, this);
            throw;
         }
      }
   }
}
