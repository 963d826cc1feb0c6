/*
 * Expression node that declares a variable. It compares equal to any declaration expression or
 * variable reference expression that resolves to an equal variable, so a declaration and a later
 * use of that variable match. The hash comes from the variable and is 0 when none is set. ToString
 * shows the variable's own text.
 */
using System;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
   [TypeId(961)]
   public sealed class VariableDeclarationExpression : Expression, IVariableDeclarationExpression, IExpression,
                                                       IHasIlOffset
   {
      /// <summary>
      /// The declared variable; null until assigned.
      /// </summary>
      private IVariableDeclaration variable;

      #region IVariableDeclarationExpression Members

      public IVariableDeclaration Variable
      {
         get
         {
            try
            {
               return this.variable;
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 9038, this);
               throw;
            }
         }
         set
         {
            try
            {
               // The identity check only skips re-assigning the same object; it has no other
               // effect.
               if (this.variable != value)
               {
                  this.variable = value;
               }
            }
            catch (Exception _Exception)
            {
               ExceptionReporter.Report(_Exception, 9039, this, value);
               throw;
            }
         }
      }

      /// <summary>
      /// A reference expression is tried before a declaration expression, and both sides are
      /// resolved before comparing. There is no identity shortcut, so even comparing with itself
      /// goes through Resolve. A null object gives false, and a null own Variable raises
      /// NullReferenceException, which is reported and rethrown.
      /// </summary>
      public override bool Equals(object obj)
      {
         IVariableReferenceExpression referenceExpression = null;
         IVariableDeclarationExpression declarationExpression = null;

         try
         {
            referenceExpression = obj as IVariableReferenceExpression;
            if (referenceExpression != null)
            {
               return this.Variable.Resolve().Equals(referenceExpression.Variable.Resolve());
            }
            declarationExpression = obj as IVariableDeclarationExpression;
            if (declarationExpression != null)
            {
               return this.Variable.Resolve().Equals(declarationExpression.Variable.Resolve());
            }
            return false;
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9040, referenceExpression, declarationExpression, this, obj);
            throw;
         }
      }

      /// <summary>
      /// An unset variable hashes to 0 instead of throwing.
      /// </summary>
      public override int GetHashCode()
      {
         try
         {
            if (this.Variable == null)
            {
               return 0;
            }
            return this.Variable.GetHashCode();
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9041, this);
            throw;
         }
      }

      /// <summary>
      /// Returns the variable's text unchanged; it throws when no variable is set.
      /// </summary>
      public override string ToString()
      {
         try
         {
            return this.Variable.ToString();
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9042, this);
            throw;
         }
      }

      #endregion

      public VariableDeclarationExpression()
      {
         try
         {
         }
         catch (Exception _Exception)
         {
            ExceptionReporter.Report(_Exception, 9043, this);
            throw;
         }
      }
   }
}
