/*
 * Turns Reflector code-model objects into text through an IFormatter: methods, properties and
 * types carrying one specific attribute, and the namespace with one chosen name. Eight public
 * entry points only emit the fixed line from WriteNotSupported. WriteTypeDeclaration and
 * WriteNamespace drive the main flow. A type either becomes a single listing of cases built from
 * its nested types, or its nested types and methods are written one by one through
 * WriteMethodDeclaration. Method and property bodies are first rewritten by ReturnChainFolder,
 * then walked recursively by WriteBlock, WriteStatement and the private WriteExpression. The only
 * mutable state shared between calls is labelCounter, and fixed text other than the words null,
 * if, then and else comes from Resources2.StringTable.adu.
 */
namespace CSharpOutput {
    using CodeTransforms;
    using Reflector;
    using Reflector.CodeModel;
    using System;
    using System.Collections;

    internal sealed partial class CSharpLanguageWriter : ILanguageWriter, ILanguageWriterTranslatorConfiguration {
        // Fields
        private readonly IFormatter formatter;
        private readonly ILanguageWriterConfiguration configuration;
        /// <summary>
        /// Starts null and is replaced on each SetTranslator call.
        /// </summary>
        private ITranslator translator = null;
        /// <summary>
        /// Counts labels issued by NextLabel over the writer's whole life and is never reset, so
        /// each method or property body continues the numbering where the previous one stopped.
        /// </summary>
        private int labelCounter = 0;

        // Methods
        public CSharpLanguageWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
        {
            this.formatter = formatter;
            this.configuration = configuration;
        }

        /// <summary>
        /// Emits one fixed table string on the writer's own formatter and ends the line, so an
        /// input with no translation still leaves a line in the output.
        /// </summary>
        private void WriteNotSupported()
        {
            this.formatter.Write(Resources2.StringTable.adu(0x529b));
            this.formatter.WriteLine();
        }

        public void WriteAssembly(IAssembly value)
        {
            this.WriteNotSupported();
        }

        public void WriteAssemblyReference(IAssemblyReference value)
        {
            this.WriteNotSupported();
        }

        public void WriteEventDeclaration(IEventDeclaration value)
        {
            this.WriteNotSupported();
        }

        public void WriteExpression(IExpression value)
        {
            this.WriteNotSupported();
        }

        /// <summary>
        /// Recursive dispatcher: each branch tests one code-model interface, writes that node and
        /// returns, so the order of the checks decides which branch wins for an object implementing
        /// several interfaces. A null expression at any depth throws, while an unmatched kind falls
        /// through to the fixed adu(0x53c7) text instead of throwing.
        /// </summary>
        private void WriteExpression(IExpression expression, IFormatter output)
        {
            if (expression == null) {
                throw new ArgumentNullException(Resources2.StringTable.adu(0x52c0));
            }
            if (expression is ILiteralExpression) {
                ILiteralExpression literal = expression as ILiteralExpression;
                // Literal values are written through ToString, and a null value becomes the word
                // null.
                output.Write((literal.Value != null) ? literal.Value.ToString() : "null");
                return;
            }
            if (expression is IBinaryExpression) {
                IBinaryExpression binary = expression as IBinaryExpression;
                // Every binary expression, whatever its operator or nesting, is enclosed in
                // adu(0x52d1) and adu(0xc1f), the same pair cgj writes around a conditional
                // expression.
                output.Write(Resources2.StringTable.adu(0x52d1));
                this.WriteExpression(binary.Left, output);
                // Identity and value comparisons share one string for equality and one for
                // inequality. Any operator not listed takes the default string, so both operands
                // are still written. The equality string adu(0x52fc) is also the one written after
                // method headers, labels and declared variable names in this class.
                switch (binary.Operator) {
                    case BinaryOperator.LessThan:
                        output.Write(Resources2.StringTable.adu(0x52d6));
                        break;

                    case BinaryOperator.GreaterThan:
                        output.Write(Resources2.StringTable.adu(0x52db));
                        break;

                    case BinaryOperator.LessThanOrEqual:
                        output.Write(Resources2.StringTable.adu(0x52e0));
                        break;

                    case BinaryOperator.GreaterThanOrEqual:
                        output.Write(Resources2.StringTable.adu(0x52e9));
                        break;

                    case BinaryOperator.Add:
                        output.Write(Resources2.StringTable.adu(0x52f2));
                        break;

                    case BinaryOperator.Subtract:
                        output.Write(Resources2.StringTable.adu(0x52f7));
                        break;

                    case BinaryOperator.IdentityEquality:
                    case BinaryOperator.ValueEquality:
                        output.Write(Resources2.StringTable.adu(0x52fc));
                        break;

                    case BinaryOperator.IdentityInequality:
                    case BinaryOperator.ValueInequality:
                        output.Write(Resources2.StringTable.adu(0x5301));
                        break;

                    default:
                        output.Write(Resources2.StringTable.adu(0x530a));
                        break;
                }
                this.WriteExpression(binary.Right, output);
                output.Write(Resources2.StringTable.adu(0xc1f));
                return;
            }
            if (expression is IArgumentReferenceExpression) {
                IArgumentReferenceExpression argumentReference = expression as IArgumentReferenceExpression;
                output.Write(argumentReference.Parameter.Name);
                return;
            }
            if (expression is IMethodInvokeExpression) {
                IMethodInvokeExpression invoke = expression as IMethodInvokeExpression;
                // A chain that GetListElements accepts is written as one list: adu(0x5337), the
                // elements separated by adu(0x533c), then adu(0x33f5). For example, a two-argument
                // adu(0x5341) call holding a, whose second argument is another such call holding b
                // and then the zero-argument adu(0x534f) call, gives the two elements a and b.
                ArrayList elements = this.GetListElements(invoke);
                if (elements != null) {
                    output.Write(Resources2.StringTable.adu(0x5337));
                    bool firstElement = true;
                    foreach (IExpression element in elements) {
                        if (firstElement) {
                            firstElement = false;
                        }
                        else {
                            output.Write(Resources2.StringTable.adu(0x533c));
                        }
                        this.WriteExpression(element, output);
                    }
                    output.Write(Resources2.StringTable.adu(0x33f5));
                    return;
                }
                // Reached only when the chain was not accepted, for instance when its tail is not
                // the zero-argument call. Just this link is then written as head, keyword
                // adu(0x534a) and tail, separated by adu(0xba), and the tail recurses, possibly
                // into this branch again.
                if (this.IsCallTo(invoke, 2, Resources2.StringTable.adu(0x5341))) {
                    this.WriteExpression(invoke.Arguments[0], output);
                    output.Write(Resources2.StringTable.adu(0xba));
                    output.WriteKeyword(Resources2.StringTable.adu(0x534a));
                    output.Write(Resources2.StringTable.adu(0xba));
                    this.WriteExpression(invoke.Arguments[1], output);
                    return;
                }
                // The zero-argument terminator on its own is written as the fixed adu(0x535c)
                // text, because GetListElements never returns a list for it.
                if (this.IsCallTo(invoke, 0, Resources2.StringTable.adu(0x534f))) {
                    output.Write(Resources2.StringTable.adu(0x535c));
                    return;
                }
                // Any other call writes the method expression, then adu(0xba), then its arguments
                // separated by adu(0xba), with no other delimiter.
                this.WriteExpression(invoke.Method, output);
                output.Write(Resources2.StringTable.adu(0xba));
                bool firstArgument = true;
                foreach (IExpression argument in invoke.Arguments) {
                    if (firstArgument) {
                        firstArgument = false;
                    }
                    else {
                        output.Write(Resources2.StringTable.adu(0xba));
                    }
                    this.WriteExpression(argument, output);
                }
                return;
            }
            if (expression is IMethodReferenceExpression) {
                IMethodReferenceExpression methodReference = expression as IMethodReferenceExpression;
                // Two method names on two declaring types, compared by name only, become a keyword
                // plus a trailing adu(0xba). Every other method is written by its bare name,
                // without its declaring type or target.
                string methodName = methodReference.Method.Name;
                ITypeReference declaringType = methodReference.Method.DeclaringType as ITypeReference;
                if (((declaringType != null) && (declaringType.Name == Resources2.StringTable.adu(0x5361))) && (methodName == Resources2.StringTable.adu(0x5382))) {
                    output.WriteKeyword(Resources2.StringTable.adu(0x5397));
                    output.Write(Resources2.StringTable.adu(0xba));
                    return;
                }
                if (((declaringType != null) && (declaringType.Name == Resources2.StringTable.adu(0x53a4))) && (methodName == Resources2.StringTable.adu(0x53b5))) {
                    output.WriteKeyword(Resources2.StringTable.adu(0x53ba));
                    output.Write(Resources2.StringTable.adu(0xba));
                    return;
                }
                output.Write(methodName);
                return;
            }
            if (expression is IConditionExpression) {
                IConditionExpression condition = expression as IConditionExpression;
                this.cgj(condition, output);
                return;
            }
            if (expression is IFieldReferenceExpression) {
                this.cgi(expression as IFieldReferenceExpression, output);
                return;
            }
            if (expression is IObjectCreateExpression) {
                this.cgf(expression as IObjectCreateExpression, output);
                return;
            }
            if (expression is IPropertyReferenceExpression) {
                IPropertyReferenceExpression propertyReference = expression as IPropertyReferenceExpression;
                // Properties are written by name only, without their target.
                output.Write(propertyReference.Property.Name);
                return;
            }
            if (expression is IVariableReferenceExpression) {
                IVariableReferenceExpression variableReference = expression as IVariableReferenceExpression;
                // The reference is resolved to its variable declaration to obtain the name.
                output.Write(variableReference.Variable.Resolve().Name);
                return;
            }
            output.Write(Resources2.StringTable.adu(0x53c7));
        }

        /// <summary>
        /// Writes a conditional expression on one line with the literal keywords if, then and else,
        /// separated by adu(0xba) and enclosed in the same pair as binary expressions. Unlike the
        /// statement form in cgp, the else branch is always written, and a null branch throws
        /// inside WriteExpression.
        /// </summary>
        private void cgj(IConditionExpression condition, IFormatter output)
        {
            output.Write(Resources2.StringTable.adu(0x52d1));
            output.WriteKeyword("if");
            output.Write(Resources2.StringTable.adu(0xba));
            this.WriteExpression(condition.Condition, output);
            output.Write(Resources2.StringTable.adu(0xba));
            output.WriteKeyword("then");
            output.Write(Resources2.StringTable.adu(0xba));
            this.WriteExpression(condition.Then, output);
            output.Write(Resources2.StringTable.adu(0xba));
            output.WriteKeyword("else");
            output.Write(Resources2.StringTable.adu(0xba));
            this.WriteExpression(condition.Else, output);
            output.Write(Resources2.StringTable.adu(0xc1f));
        }

        /// <summary>
        /// A field is written after its target, or alone when it has none.
        /// </summary>
        private void cgi(IFieldReferenceExpression fieldReference, IFormatter output)
        {
            if (fieldReference.Target != null) {
                this.WriteExpression(fieldReference.Target, output);
                // The target can itself be a field reference, so the recursion writes a chain of
                // field accesses from its root target out to the last field, each joined by
                // adu(22080).
                output.Write(Resources2.StringTable.adu(22080));
            }
            output.Write(fieldReference.Field.Name);
        }

        /// <summary>
        /// A new object is written as its type applied to the arguments, like a call.
        /// </summary>
        private void cgf(IObjectCreateExpression objectCreate, IFormatter output)
        {
            ITypeReference type = objectCreate.Type as ITypeReference;
            // When the type is not an ITypeReference, its ToString text stands in for a name.
            output.Write((type != null) ? type.Name : objectCreate.Type.ToString());
            foreach (IExpression argument in objectCreate.Arguments) {
                // The separator comes before each argument, so a creation with no arguments writes
                // only the type name.
                output.Write(Resources2.StringTable.adu(0xba));
                this.WriteExpression(argument, output);
            }
        }

        /// <summary>
        /// The branches are indented under their keywords; an empty else is left out.
        /// </summary>
        private void cgp(IConditionStatement condition, IFormatter output)
        {
            output.WriteKeyword("if");
            output.Write(Resources2.StringTable.adu(0xba));
            this.WriteExpression(condition.Condition, output);
            output.Write(Resources2.StringTable.adu(0xba));
            output.WriteKeyword("then");
            // The then-block starts on its own line one indent deeper, and WriteOutdent restores
            // the level before any else part, so both branches sit at the same depth under their
            // keywords.
            output.WriteLine();
            output.WriteIndent();
            this.WriteBlock(condition.Then, output);
            output.WriteOutdent();
            if ((condition.Else != null) && (condition.Else.Statements.Count > 0)) {
                output.WriteLine();
                output.WriteKeyword("else");
                output.WriteLine();
                output.WriteIndent();
                this.WriteBlock(condition.Else, output);
                output.WriteOutdent();
            }
        }

        /// <summary>
        /// True only when the call has exactly argumentCount arguments and its method is a method
        /// reference with that name. The declaring type is not checked, so a method of that name on
        /// any type matches.
        /// </summary>
        private bool IsCallTo(IMethodInvokeExpression invoke, int argumentCount, string methodName)
        {
            if (invoke.Arguments.Count == argumentCount) {
                IMethodReferenceExpression methodReference = invoke.Method as IMethodReferenceExpression;
                if ((methodReference != null) && (methodReference.Method.Name == methodName)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows a right-nested chain of two-argument adu(0x5341) calls, keeping each first
        /// argument and stepping into each second. The list is returned only when a second argument
        /// is the zero-argument adu(0x534f) call. If a second argument is not a call, or is a call
        /// of another shape, the loop ends and null is returned. A returned list therefore holds at
        /// least one element, and a bare terminator yields null.
        /// </summary>
        private ArrayList GetListElements(IMethodInvokeExpression invoke)
        {
            ArrayList elements = new ArrayList();
            while ((invoke != null) && this.IsCallTo(invoke, 2, Resources2.StringTable.adu(0x5341))) {
                elements.Add(invoke.Arguments[0]);
                invoke = invoke.Arguments[1] as IMethodInvokeExpression;
                if ((invoke != null) && this.IsCallTo(invoke, 0, Resources2.StringTable.adu(0x534f))) {
                    return elements;
                }
            }
            return null;
        }

        public void WriteFieldDeclaration(IFieldDeclaration value)
        {
            this.WriteNotSupported();
        }

        /// <summary>
        /// Writes keywords adu(0x5470) and adu(0x5475), the name, each parameter via
        /// WriteParameters, then adu(0x52fc) and a newline. The body is written one indent deeper
        /// only when it is a block statement, so a method without a block body leaves only this
        /// header.
        /// </summary>
        public void WriteMethodDeclaration(IMethodDeclaration value)
        {
            if (value == null) {
                throw new ArgumentNullException(Resources2.StringTable.adu(0x5467));
            }
            string name = value.Name;
            this.formatter.WriteKeyword(Resources2.StringTable.adu(0x5470));
            this.formatter.Write(Resources2.StringTable.adu(0xba));
            this.formatter.WriteKeyword(Resources2.StringTable.adu(0x5475));
            this.formatter.Write(Resources2.StringTable.adu(0xba));
            this.formatter.Write(name);
            this.formatter.Write(Resources2.StringTable.adu(0xba));
            this.WriteParameters(value.Parameters);
            this.formatter.Write(Resources2.StringTable.adu(0x52fc));
            this.formatter.WriteLine();
            IBlockStatement body = value.Body as IBlockStatement;
            if (body != null) {
                this.formatter.WriteIndent();
                this.WriteMethodBody(body, value);
                this.formatter.WriteOutdent();
                this.formatter.WriteLine();
            }
        }

        /// <summary>
        /// Picks one of three layouts after the body is replaced by ReturnChainFolder's result,
        /// cast back to a block. A lone return is written as just its expression. A run of variable
        /// declarations ending in a return becomes those declarations followed by the returned
        /// expression. Anything else is wrapped in a labelled, indented block followed by a fixed
        /// trailer.
        /// </summary>
        private void WriteMethodBody(IBlockStatement body, IMethodDeclaration method)
        {
            ReturnChainFolder folder = new ReturnChainFolder();
            body = (IBlockStatement) folder.TransformBlockStatement(body);
            if ((body.Statements.Count == 1) && (body.Statements[0] is IMethodReturnStatement)) {
                this.WriteExpression(((IMethodReturnStatement) body.Statements[0]).Expression, this.formatter);
                return;
            }
            if ((body.Statements.Count > 1) && (body.Statements[body.Statements.Count - 1] is IMethodReturnStatement)) {
                bool onlyDeclarations = true;
                // This first pass passes a null formatter, so it only tests the statements before
                // the return. The && stops testing at the first non-declaration, and nothing is
                // written unless every one of them passes.
                for (int index = 0; index < (body.Statements.Count - 1); index++) {
                    onlyDeclarations = onlyDeclarations && this.TryWriteVariableDeclaration(body.Statements[index], null);
                }
                if (onlyDeclarations) {
                    // This second pass writes for real. Every statement but the last was confirmed
                    // to be a declaration, and the last is a return, so the cast below only ever
                    // meets that return.
                    foreach (IStatement statement in body.Statements) {
                        if (!this.TryWriteVariableDeclaration(statement, this.formatter)) {
                            this.WriteExpression(((IMethodReturnStatement) statement).Expression, this.formatter);
                        }
                    }
                    return;
                }
            }
            // General layout: a fresh label is declared and the block is indented beneath it.
            // Afterwards a line with keyword adu(0x547a), the label between adu(0xba) separators
            // and keyword adu(0x5483) refers back to it. An empty body also lands here, and
            // WriteBlock writes its fixed empty text.
            string label = this.WriteLabelDeclaration(this.formatter);
            this.formatter.WriteLine();
            this.formatter.WriteIndent();
            this.WriteBlock(body, this.formatter);
            this.formatter.WriteOutdent();
            this.formatter.WriteLine();
            this.formatter.WriteKeyword(Resources2.StringTable.adu(0x547a));
            this.formatter.Write(Resources2.StringTable.adu(0xba) + label + Resources2.StringTable.adu(0xba));
            this.formatter.WriteKeyword(Resources2.StringTable.adu(0x5483));
            this.formatter.WriteLine();
            // The closing pair depends only on whether the declared return type is a type
            // reference named adu(0x548c). Any other return type, including one that is not a type
            // reference, gets the second pair.
            ITypeReference returnType = method.ReturnType.Type as ITypeReference;
            if ((returnType != null) && (returnType.Name == Resources2.StringTable.adu(0x548c))) {
                this.formatter.Write(Resources2.StringTable.adu(0x5495));
                this.formatter.WriteLine();
                this.formatter.Write(Resources2.StringTable.adu(0x54d6));
                return;
            }
            this.formatter.Write(Resources2.StringTable.adu(0x54e7));
            this.formatter.WriteLine();
            this.formatter.Write(Resources2.StringTable.adu(0x54fc));
        }

        /// <summary>
        /// Writes a statement list as nested continuation steps. Variable declarations are written
        /// inline without a label, and every other statement gets its own label. Unless that
        /// statement is the last, it is followed by a line naming its label with keywords
        /// adu(0x547a) and adu(0x5483) plus two fixed lines, and the rest of the block goes one
        /// indent deeper.
        /// </summary>
        private void WriteBlock(IBlockStatement block, IFormatter output)
        {
            if (block.Statements.Count == 0) {
                output.Write(Resources2.StringTable.adu(0x5539));
                return;
            }
            // remaining counts every statement, declarations included, so a statement is treated
            // as last only when nothing at all follows it; it then writes its bare label instead
            // of the continuation lines. For [s1, s2], s1 gets label n with its continuation and
            // one indent, and s2 gets label n+1 and ends with that label, leaving a depth of 1 to
            // undo.
            int remaining = block.Statements.Count;
            // A block holding only one return is written as its bare expression, the same shortcut
            // WriteMethodBody takes.
            if ((remaining == 1) && (block.Statements[0] is IMethodReturnStatement)) {
                this.WriteExpression(((IMethodReturnStatement) block.Statements[0]).Expression, output);
                return;
            }
            int depth = 0;
            foreach (IStatement statement in block.Statements) {
                // Declarations bypass labels and do not deepen the nesting, but they still use up
                // remaining.
                if (this.TryWriteVariableDeclaration(statement, output)) {
                    remaining--;
                    continue;
                }
                string label = this.WriteLabelDeclaration(output);
                this.WriteStatement(statement, output);
                output.WriteLine();
                remaining--;
                if (remaining == 0) {
                    output.Write(label);
                    continue;
                }
                output.WriteKeyword(Resources2.StringTable.adu(0x547a));
                output.Write(Resources2.StringTable.adu(0xba) + label + Resources2.StringTable.adu(0xba));
                output.WriteKeyword(Resources2.StringTable.adu(0x5483));
                output.WriteLine();
                output.Write(Resources2.StringTable.adu(0x5542));
                output.WriteLine();
                output.Write(Resources2.StringTable.adu(0x555b));
                output.WriteLine();
                output.WriteIndent();
                depth++;
            }
            // One outdent for each level opened above, so the block ends where it started.
            for (int level = 0; level < depth; level++) {
                output.WriteOutdent();
            }
        }

        /// <summary>
        /// Matches an expression statement that assigns to a new variable declaration. With a null
        /// output it only reports the match, which lets WriteMethodBody test a body before writing
        /// anything. When writing, it emits keyword adu(0x5470), then adu(0xba), the variable name,
        /// adu(0x52fc), the assigned value and a newline.
        /// </summary>
        private bool TryWriteVariableDeclaration(IStatement statement, IFormatter output)
        {
            IExpressionStatement expressionStatement = statement as IExpressionStatement;
            if (expressionStatement != null) {
                IAssignExpression assignment = expressionStatement.Expression as IAssignExpression;
                if (assignment != null) {
                    IVariableDeclarationExpression declaration = assignment.Target as IVariableDeclarationExpression;
                    if (declaration != null) {
                        if (output != null) {
                            output.WriteKeyword(Resources2.StringTable.adu(0x5470));
                            output.Write(Resources2.StringTable.adu(0xba) + declaration.Variable.Name + Resources2.StringTable.adu(0x52fc));
                            this.WriteExpression(assignment.Expression, output);
                            output.WriteLine();
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A nested block recurses through WriteBlock and so shares the same label numbering.
        /// Statement kinds not listed produce the fixed adu(0x557f) text rather than an error.
        /// </summary>
        private void WriteStatement(IStatement statement, IFormatter output)
        {
            if (statement is IBlockStatement) {
                this.WriteBlock(statement as IBlockStatement, output);
                return;
            }
            if (statement is IConditionStatement) {
                this.cgp(statement as IConditionStatement, output);
                return;
            }
            if (statement is IMethodReturnStatement) {
                IMethodReturnStatement returnStatement = statement as IMethodReturnStatement;
                // A return inside a larger block is framed by adu(0x556c) and adu(0xc1f), unlike
                // the bare expression used for a lone return.
                output.Write(Resources2.StringTable.adu(0x556c));
                this.WriteExpression(returnStatement.Expression, output);
                output.Write(Resources2.StringTable.adu(0xc1f));
                return;
            }
            if (statement is ICommentStatement) {
                ICommentStatement commentStatement = statement as ICommentStatement;
                output.Write(Resources2.StringTable.adu(0x5575));
                output.Write(commentStatement.Comment.Text);
                output.Write(Resources2.StringTable.adu(0x557a));
                return;
            }
            output.Write(Resources2.StringTable.adu(0x557f));
        }

        /// <summary>
        /// Increments before use, so the first label is the adu(0x55ac) prefix plus 1, the next
        /// plus 2, and so on for as long as the writer is used.
        /// </summary>
        private string NextLabel()
        {
            this.labelCounter++;
            return (Resources2.StringTable.adu(0x55ac) + this.labelCounter);
        }

        /// <summary>
        /// Writes the declaration as keyword adu(0x55b9), the label and adu(0x52fc), and returns
        /// the label so the caller can name it after the labelled part.
        /// </summary>
        private string WriteLabelDeclaration(IFormatter output)
        {
            string label = this.NextLabel();
            output.WriteKeyword(Resources2.StringTable.adu(0x55b9));
            output.Write(label);
            output.Write(Resources2.StringTable.adu(0x52fc));
            return label;
        }

        /// <summary>
        /// Each name is followed by adu(0xba), including the last, so the header's adu(0x52fc)
        /// always comes after a separator; parameter types are not written.
        /// </summary>
        private void WriteParameters(IParameterDeclarationCollection parameters)
        {
            foreach (IParameterDeclaration parameter in parameters) {
                this.formatter.Write(parameter.Name);
                this.formatter.Write(Resources2.StringTable.adu(0xba));
            }
        }

        public void WriteModule(IModule value)
        {
            this.WriteNotSupported();
        }

        public void WriteModuleReference(IModuleReference value)
        {
            this.WriteNotSupported();
        }

        public void WriteNamespace(INamespace value)
        {
            // Only the namespace named adu(0x873) is translated, with every type written including
            // its nested types; any other namespace gets the placeholder line.
            if (value.Name != Resources2.StringTable.adu(0x873)) {
                this.WriteNotSupported();
                return;
            }
            foreach (ITypeDeclaration typeDeclaration in value.Types) {
                this.WriteTypeDeclaration(typeDeclaration, true);
            }
        }

        /// <summary>
        /// A property is written only when it has a one-argument attribute whose type is named
        /// adu(0x55cb) and whose argument is a field named adu(0x52b) with a type named
        /// adu(0x55f0); every other property writes nothing. A match writes keyword adu(0x5470),
        /// the name and adu(0x52fc), then the getter's body, folded by ReturnChainFolder and
        /// written through WriteBlock one indent deeper.
        /// </summary>
        public void WritePropertyDeclaration(IPropertyDeclaration value)
        {
            foreach (ICustomAttribute attribute in value.Attributes) {
                IMethodReference constructor = attribute.Constructor;
                ITypeReference attributeType = constructor.DeclaringType as ITypeReference;
                if (((attributeType != null) && (attributeType.Name == Resources2.StringTable.adu(0x55cb))) && (attribute.Arguments.Count == 1)) {
                    IExpression argument = attribute.Arguments[0];
                    if (argument is IFieldReferenceExpression) {
                        IFieldReferenceExpression fieldReference = argument as IFieldReferenceExpression;
                        if (fieldReference.Field.Name == Resources2.StringTable.adu(0x52b)) {
                            ITypeReference fieldType = fieldReference.Field.FieldType as ITypeReference;
                            if ((fieldType != null) && (fieldType.Name == Resources2.StringTable.adu(0x55f0))) {
                                this.formatter.WriteKeyword(Resources2.StringTable.adu(0x5470));
                                this.formatter.Write(Resources2.StringTable.adu(0xba));
                                this.formatter.Write(value.Name);
                                this.formatter.Write(Resources2.StringTable.adu(0x52fc));
                                // The getter is resolved to its declaration to reach the body.
                                // When that body is not a block, the header is already written and
                                // the loop moves on to later attributes.
                                IBlockStatement body = value.GetMethod.Resolve().Body as IBlockStatement;
                                if (body != null) {
                                    ReturnChainFolder folder = new ReturnChainFolder();
                                    body = (IBlockStatement) folder.TransformBlockStatement(body);
                                    this.formatter.WriteIndent();
                                    this.WriteBlock(body, this.formatter);
                                    this.formatter.WriteOutdent();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void WriteResource(IResource value)
        {
            this.WriteNotSupported();
        }

        public void WriteStatement(IStatement value)
        {
            this.WriteStatement(value, this.formatter);
        }

        public void WriteTypeDeclaration(ITypeDeclaration value)
        {
            this.WriteTypeDeclaration(value, true);
        }

        /// <summary>
        /// Applies the same attribute test as WritePropertyDeclaration, but with field name
        /// adu(0x560d). If such a type also has a nested type named adu(0x561a), it is written as
        /// one case listing and the method returns at once, skipping the general path. Otherwise
        /// its nested types, when requested, and then its methods are written.
        /// </summary>
        public void WriteTypeDeclaration(ITypeDeclaration value, bool includeNestedTypes)
        {
            foreach (ICustomAttribute attribute in value.Attributes) {
                IMethodReference constructor = attribute.Constructor;
                ITypeReference attributeType = constructor.DeclaringType as ITypeReference;
                if (((attributeType != null) && (attributeType.Name == Resources2.StringTable.adu(0x55cb))) && (attribute.Arguments.Count == 1)) {
                    IExpression argument = attribute.Arguments[0];
                    if (argument is IFieldReferenceExpression) {
                        IFieldReferenceExpression fieldReference = argument as IFieldReferenceExpression;
                        if (fieldReference.Field.Name == Resources2.StringTable.adu(0x560d)) {
                            ITypeReference fieldType = fieldReference.Field.FieldType as ITypeReference;
                            if ((fieldType != null) && (fieldType.Name == Resources2.StringTable.adu(0x55f0))) {
                                foreach (ITypeDeclaration tagsType in value.NestedTypes) {
                                    if (tagsType.Name == Resources2.StringTable.adu(0x561a)) {
                                        // Header: keyword adu(0x5623), each generic parameter name
                                        // preceded by adu(0x562c) (skipped when the list is null
                                        // or empty), then adu(0xba), the type name and
                                        // adu(0x5631).
                                        this.formatter.WriteKeyword(Resources2.StringTable.adu(0x5623));
                                        if ((value.GenericArguments != null) && (value.GenericArguments.Count > 0)) {
                                            foreach (IGenericParameter genericParameter in value.GenericArguments) {
                                                this.formatter.Write(Resources2.StringTable.adu(0x562c));
                                                this.formatter.Write(genericParameter.Name);
                                            }
                                        }
                                        this.formatter.Write(Resources2.StringTable.adu(0xba));
                                        this.formatter.Write(value.Name);
                                        this.formatter.Write(Resources2.StringTable.adu(0x5631));
                                        this.formatter.WriteLine();
                                        this.formatter.WriteIndent();
                                        // Each field of the adu(0x561a) nested type names one
                                        // case. Its entries come from nested types named exactly
                                        // that name or adu(0x515d) plus that name, one entry per
                                        // method named adu(0x25e3). If both kinds of nested type
                                        // exist for a name, each adds its own entry.
                                        foreach (IFieldDeclaration tagField in tagsType.Fields) {
                                            string caseName = tagField.Name;
                                            foreach (ITypeDeclaration caseType in value.NestedTypes) {
                                                if ((caseType.Name == caseName) || (caseType.Name == (Resources2.StringTable.adu(0x515d) + caseName))) {
                                                    foreach (IMethodDeclaration caseMethod in caseType.Methods) {
                                                        if (caseMethod.Name == Resources2.StringTable.adu(0x25e3)) {
                                                            this.formatter.WriteKeyword(Resources2.StringTable.adu(0x1cfd));
                                                            this.formatter.Write(Resources2.StringTable.adu(0xba));
                                                            this.formatter.Write(caseName);
                                                            this.formatter.Write(Resources2.StringTable.adu(0xba));
                                                            // The first parameter is introduced by keyword
                                                            // adu(0x563b) and later ones by adu(0x5636), so a
                                                            // method without parameters writes only the keyword
                                                            // and the case name.
                                                            bool firstParameter = true;
                                                            foreach (IParameterDeclaration parameter in caseMethod.Parameters) {
                                                                if (!firstParameter) {
                                                                    this.formatter.Write(Resources2.StringTable.adu(0x5636));
                                                                }
                                                                else {
                                                                    this.formatter.WriteKeyword(Resources2.StringTable.adu(0x563b));
                                                                    this.formatter.Write(Resources2.StringTable.adu(0xba));
                                                                }
                                                                // A type reference is written as namespace,
                                                                // adu(0x5640) and name. A generic argument is
                                                                // written as adu(0x5645) plus the name of the
                                                                // owner's generic parameter at the argument's
                                                                // position. A parameter type that is neither writes
                                                                // nothing.
                                                                ITypeReference parameterType = parameter.ParameterType as ITypeReference;
                                                                IGenericArgument genericArgument = parameter.ParameterType as IGenericArgument;
                                                                if (parameterType != null) {
                                                                    this.formatter.Write(parameterType.Namespace);
                                                                    this.formatter.Write(Resources2.StringTable.adu(0x5640));
                                                                    this.formatter.Write(parameterType.Name);
                                                                }
                                                                if (genericArgument != null) {
                                                                    IGenericParameter ownerParameter = genericArgument.Owner.GenericArguments[genericArgument.Position] as IGenericParameter;
                                                                    this.formatter.Write(Resources2.StringTable.adu(0x5645));
                                                                    this.formatter.Write(ownerParameter.Name);
                                                                }
                                                                firstParameter = false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // This closes the indent opened after the header, and the
                                        // return means this type's methods and nested types are
                                        // not written.
                                        this.formatter.WriteLine();
                                        this.formatter.WriteOutdent();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Nested types are written with includeNestedTypes false, so only one level of nesting
            // is expanded, although each nested type still gets the attribute check.
            if (includeNestedTypes) {
                foreach (ITypeDeclaration nestedType in value.NestedTypes) {
                    this.formatter.WriteLine();
                    this.WriteTypeDeclaration(nestedType, false);
                }
            }
            foreach (IMethodDeclaration method in value.Methods) {
                // Methods named adu(0x25e3) or adu(0x5405) are skipped; the adu(0x25e3) name is
                // the one the case listing reads its parameters from. Each remaining method starts
                // on a new line.
                if ((method.Name != Resources2.StringTable.adu(0x25e3)) && (method.Name != Resources2.StringTable.adu(0x5405))) {
                    this.formatter.WriteLine();
                    this.WriteMethodDeclaration(method);
                }
            }
        }

        public void SetTranslator(ITranslator translator)
        {
            this.translator = translator;
        }
    }
}
