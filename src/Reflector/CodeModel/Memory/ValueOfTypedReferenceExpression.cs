/*
 * Expression node pairing an operand with a target type. Equality needs both parts equal, and the
 * hash sums their hashes. ToString joins five pieces into one string. The starting IL offset comes
 * from the operand whenever the operand has one.
 */
using System;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
   [TypeId(957)]
   public sealed class ValueOfTypedReferenceExpression : Expression, IValueOfTypedReferenceExpression, IExpression,
                                                         IHasIlOffset
   {
      /// <summary>
      /// Operand expression; stored as given.
      /// </summary>
      private IExpression expression;
      /// <summary>
      /// Type the operand is read as; stored as given.
      /// </summary>
      private IType targetType;

      #region IValueOfTypedReferenceExpression Members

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
               ExceptionReporter.Report(_Exception, 8987, this);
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
               ExceptionReporter.Report(_Exception, 8988, this, value);
               throw;
            }
         }
      }

      public IType TargetType
      {
         get
         {
            try
            {
               return this.targetType;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8989, this);
               throw;
            }
         }
         set
         {
            try
            {
               this.targetType = value;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8990, this, value);
               throw;
            }
         }
      }

      /// <summary>
      /// Identity returns true. Otherwise the operand is compared before the target type, so a
      /// differing operand returns false without touching the type. Null own parts raise
      /// NullReferenceException, which is reported and rethrown.
      /// </summary>
      public override bool Equals(object obj)
      {
         IValueOfTypedReferenceExpression other = null;

         try
         {
            if (this == obj)
            {
               return true;
            }
            other = obj as IValueOfTypedReferenceExpression;
            if (other != null)
            {
               if (!this.Expression.Equals(other.Expression))
               {
                  return false;
               }
               if (!this.TargetType.Equals(other.TargetType))
               {
                  return false;
               }
               return true;
            }
            return false;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8991, other, this, obj);
            throw;
         }
      }

      public override int GetHashCode()
      {
         try
         {
            // The sum wraps on overflow in the default unchecked context, and both parts must be
            // non-null.
            return this.Expression.GetHashCode() + this.TargetType.GetHashCode();
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8992, this);
            throw;
         }
      }

      /// <summary>
      /// The five slots are an opening text, the operand, a separator, the target type and a
      /// closing text, each text taken from the string table. A null operand or target type throws
      /// when its ToString is called, before Concat runs.
      /// </summary>
      public override string ToString()
      {
         string[] parts = null;

         try
         {
            parts = new string[5];
            parts[0] = (Resources2.StringTable.adu(63412));
            parts[1] = this.Expression.ToString();
            parts[2] = (Resources2.StringTable.adu(25498));
            parts[3] = this.TargetType.ToString();
            parts[4] = (Resources2.StringTable.adu(3103));
            return string.Concat(parts);
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8993, parts, this);
            throw;
         }
      }

      #endregion

      #region IHasIlOffset Members

      /// <summary>
      /// The operand's offset wins whenever it is non-negative, even if the base offset is smaller:
      /// operand 12 and base 3 give 12. Only an operand offset of -1 or lower falls back to the
      /// base value.
      /// </summary>
      public override int StartIlOffset
      {
         get
         {
            int offset = 0;

            try
            {
               offset = this.expression.StartIlOffset;
               if (offset >= 0)
               {
                  return offset;
                }
               return base.StartIlOffset;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 8994, offset, this);
               throw;
            }
         }
      }

      #endregion

      public ValueOfTypedReferenceExpression()
      {
         try
         {
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 8995, this);
            throw;
         }
      }
   }
}
