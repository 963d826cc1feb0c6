/*
 * Holds a variable declaration's data: a token, a name, a numeric identifier, a type and several
 * flags. Equals uses only Identifier, Name, VariableType and Pinned, and GetHashCode uses Name,
 * which equal declarations always share. ToString writes the type, a $-prefixed identifier and the
 * name. Token, Symbol, IntroducedViaAnonymousMethod and Dynamic play no part in equality or text.
 * Each accessor and override except Resolve reports any exception through ExceptionReporter.Report
 * with its locals and rethrows it.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Diagnostics;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId(959)]
    public sealed class VariableDeclaration : IVariableDeclaration, IDynamicVariableDeclaration
    {
        /// <summary>
        /// Returns this same instance, with no lookup and no copy.
        /// </summary>
        public IVariableDeclaration Resolve()
        {
            return this;
        }
        
        #region IVariableDeclaration Members

        /// <summary>
        /// Starts at -1 until a token is assigned; only the Token getter reads it.
        /// </summary>
        private int m_token = -1;

        public int Token
        {
            get
            {
                try
                {
                    return this.m_token;
                } catch (Exception exP_9001)
                {
                    ExceptionReporter.Report(exP_9001, 9001, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.m_token = value;
                } catch (Exception exP_9002)
                {
                    ExceptionReporter.Report(exP_9002, 9002, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Equals and GetHashCode call into it, so it must be non-null before either is used.
        /// </summary>
        private string m_name;

        public string Name
        {
            get
            {
                try
                {
                    return this.m_name;
                } catch (Exception exP_9003)
                {
                    ExceptionReporter.Report(exP_9003, 9003, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.m_name = value;
                } catch (Exception exP_9004)
                {
                    ExceptionReporter.Report(exP_9004, 9004, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Compared in Equals and printed after a $ sign in ToString.
        /// </summary>
        private int m_identifier;

        public int Identifier
        {
            get
            {
                try
                {
                    return this.m_identifier;
                } catch (Exception exP_9005)
                {
                    ExceptionReporter.Report(exP_9005, 9005, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.m_identifier = value;
                } catch (Exception exP_9006)
                {
                    ExceptionReporter.Report(exP_9006, 9006, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Exposed as VariableType. Equals and ToString call into it, so it must be set before they
        /// are used.
        /// </summary>
        private IType m_type;

        public IType VariableType
        {
            get
            {
                try
                {
                    return this.m_type;
                } catch (Exception exP_9007)
                {
                    ExceptionReporter.Report(exP_9007, 9007, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.m_type = value;
                } catch (Exception exP_9008)
                {
                    ExceptionReporter.Report(exP_9008, 9008, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// The only flag that takes part in equality.
        /// </summary>
        private bool m_pinned;

        public bool Pinned
        {
            get
            {
                try
                {
                    return this.m_pinned;
                } catch (Exception exP_9009)
                {
                    ExceptionReporter.Report(exP_9009, 9009, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.m_pinned = value;
                } catch (Exception exP_9010)
                {
                    ExceptionReporter.Report(exP_9010, 9010, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Only stored; not read by Equals, GetHashCode or ToString.
        /// </summary>
        private bool m_symbol;

        public bool Symbol
        {
            get
            {
                try
                {
                    return this.m_symbol;
                } catch (Exception exP_9011)
                {
                    ExceptionReporter.Report(exP_9011, 9011, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.m_symbol = value;
                } catch (Exception exP_9012)
                {
                    ExceptionReporter.Report(exP_9012, 9012, this, value);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Exposed as IntroducedViaAnonymousMethod; it is only stored and plays no part in equality
        /// or text.
        /// </summary>
        private bool m_anonymous = false;

        public bool IntroducedViaAnonymousMethod
        {
            get
            {
                try
                {
                    return this.m_anonymous;
                } catch (Exception exP_9013)
                {
                    ExceptionReporter.Report(exP_9013, 9013, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.m_anonymous = value;
                } catch (Exception exP_9014)
                {
                    ExceptionReporter.Report(exP_9014, 9014, this, value);
                    throw;
                }
            }
        }
        #endregion

        #region ICodeNode Members
        /// <summary>
        /// Compares Identifier, then Name, then VariableType, then Pinned, stopping at the first
        /// mismatch. It works against any IVariableDeclaration through the interface, and two
        /// declarations that differ only in Token, Symbol or Dynamic are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            IVariableDeclaration variable = null;
            int identifier = default(int);
            bool pinned = default(bool);

            try
            {
                if (this == obj)
                    return true;
                variable = obj as IVariableDeclaration;
                if (variable != null)
                {
                    if (this == variable)
                        return true;
                    identifier = this.Identifier;
                    if (!identifier.Equals(variable.Identifier))
                        return false;
                    if (!this.Name.Equals(variable.Name))
                        return false;
                    if (!this.VariableType.Equals(variable.VariableType))
                        return false;
                    pinned = this.Pinned;
                    if (!pinned.Equals(variable.Pinned))
                        return false;
                    return true;
                }
                return false;
            } catch (Exception exP_9015)
            {
                ExceptionReporter.Report(exP_9015, 9015, variable, identifier, pinned, this, obj);
                throw;
            }
        }
        
        /// <summary>
        /// Exposed as Dynamic; like Symbol, it plays no part in equality or text.
        /// </summary>
        private bool m_dynamic = false;
        public bool Dynamic
        {
        	get
            {
            	try
            	{
            		return this.m_dynamic;
            	} catch (Exception exP_9016)
            	{
            		ExceptionReporter.Report(exP_9016, 9016, this);
            		throw;
            	}
            }
            set
            {
            	try
            	{
            		this.m_dynamic = value;
            	} catch (Exception exP_9017)
            	{
            		ExceptionReporter.Report(exP_9017, 9017, this, value);
            		throw;
            	}
            }
        }
        
        /// <summary>
        /// Uses Name alone. Equal declarations have equal names, so this agrees with Equals. A null
        /// Name throws here.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this.Name.GetHashCode();
            } catch (Exception exP_9018)
            {
                ExceptionReporter.Report(exP_9018, 9018, this);
                throw;
            }
        }

        /// <summary>
        /// Example: a type printing as int, identifier 3 and name count give "int $3 count". A null
        /// Name writes nothing after the trailing space, while a null VariableType throws.
        /// </summary>
        public override string ToString()
        {
            StringWriter writer = default(StringWriter);
            string result = default(string);
            int identifier = default(int);

            try
            {
                writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                try
                {
                    writer.Write(this.VariableType.ToString());
                    writer.Write(" ");
                    identifier = this.Identifier;
                    writer.Write("$" + identifier.ToString() + " ");
                    writer.Write(this.Name);
                    result = writer.ToString();
                } finally
                {
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_9019)
            {
                ExceptionReporter.Report(exP_9019, 9019, writer, result, identifier, this);
                throw;
            }
        }
        #endregion
    }
}
