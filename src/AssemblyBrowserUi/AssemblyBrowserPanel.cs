/*
 * Shows assemblies, namespaces, types and members as a tree of nodes inside a panel that fills its
 * parent. Each item added becomes a root node: NodeFactory picks a ValueNode subclass by the
 * item's reference kind, and the current assembly resolver is wrapped in a caching resolver while
 * that node is built. LoadingNode subclasses start with one placeholder child. Expanding one runs
 * its LoadChildren on a background thread, which reports progress to a status-bar progress bar and
 * posts the sorted child nodes back to the tree's UI thread. Removing the panel from its parent
 * cancels loading, and cancelling waits for the worker to finish before the node is reset.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Reflector;
using Reflector.CodeModel;
using Configuration2;
namespace AssemblyBrowserUi
{
	internal sealed partial class AssemblyBrowserPanel : Control
	{
		/// <summary>
		/// The panel only hosts the tree: it is not a tab stop, fills its parent, and passes every
		/// service it receives to the one tree view it creates and owns.
		/// </summary>
		public AssemblyBrowserPanel(IAssemblyBrowser assemblyBrowser, IAssemblyManager assemblyManager, ICommandBarManager commandBarManager, IWindowManager windowManager)
		{
			base.TabStop = false;
			base.Dock = DockStyle.Fill;
			this.treeView = new AssemblyTreeView(assemblyBrowser, assemblyManager, commandBarManager, windowManager);
			base.Controls.Add(this.treeView);
		}

		public void Add(object value)
		{
			this.treeView.Add(value);
		}

		/// <summary>
		/// Activation runs only while the panel has a parent. Activate then does nothing unless the
		/// tree is visible; if it is, it focuses the tree and selects its first root.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (base.Parent != null)
			{
				this.treeView.Activate();
			}
		}

		/// <summary>
		/// Losing the parent is the point at which the tree stops any background load, through
		/// CancelLoading.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (base.Parent == null)
			{
				this.treeView.CancelLoading();
			}
		}

		private AssemblyTreeView treeView;

		private sealed partial class AssemblyTreeView : TreeView
		{
			/// <summary>
			/// Builds the tree's context menu: copy (Ctrl+C), remove (Delete), a separator, then
			/// clear. Only the remove button is kept in a field, because its Enabled state changes
			/// with the selection.
			/// </summary>
			public AssemblyTreeView(IAssemblyBrowser assemblyBrowser, IAssemblyManager assemblyManager, ICommandBarManager commandBarManager, IWindowManager windowManager)
			{
				this.assemblyBrowser = assemblyBrowser;
				this.assemblyManager = assemblyManager;
				this.windowManager = windowManager;
				this.Dock = DockStyle.Fill;
				base.HotTracking = true;
				base.HideSelection = false;
				base.ShowLines = false;
				base.ImageList = StaticHelper.GetImageList();
				ICommandBar commandBar = commandBarManager.CommandBars.AddContextMenu(Resources2.StringTable.GetString(9437));
				commandBar.Items.AddButton(Resources2.StringTable.GetString(9458), ImageStrip.GetIcon4(), new EventHandler(this.CopyClick), Keys.Control | Keys.C);
				this.removeButton = commandBar.Items.AddButton(Resources2.StringTable.GetString(9138), ImageStrip.GetIcon6(), new EventHandler(this.RemoveClick), Keys.Delete);
				commandBar.Items.AddSeparator();
				commandBar.Items.AddButton(Resources2.StringTable.GetString(9467), new EventHandler(this.ClearClick));
				this.ContextMenu = (ContextMenu)commandBar;
			}

			/// <summary>
			/// A null value is ignored. A value already shown as a root, by Equals on its Value, is
			/// only selected, so the same item never gets two roots; only top-level nodes are
			/// compared, not their children.
			/// </summary>
			public void Add(object value)
			{
				if (value != null)
				{
					for (int num = 0; num < base.Nodes.Count; num++)
					{
						ValueNode node = base.Nodes[num] as ValueNode;
						if (node != null && node.Value.Equals(value))
						{
							base.SelectedNode = node;
							return;
						}
					}
					IAssemblyResolver resolver = this.assemblyManager.Resolver;
					try
					{
						base.BeginUpdate();
						// The manager's resolver is swapped for a caching wrapper around it while
						// the node is built. The finally block puts the original back and ends the
						// update even if building throws, for example the NotSupportedException
						// that CreateNode raises for an unknown value kind.
						this.assemblyManager.Resolver = new CachingAssemblyResolver(resolver);
						try
						{
							ValueNode node2 = NodeFactory.CreateNode(value);
							node2.Initialize(null);
							base.Nodes.Add(node2);
						}
						catch (NullReferenceException ex)
						{
							// Only a NullReferenceException is turned into a visible ErrorNode
							// root; any other exception leaves Add after the resolver is restored.
							base.Nodes.Add(new ErrorNode(ex));
						}
					}
					finally
					{
						this.assemblyManager.Resolver = resolver;
						base.EndUpdate();
					}
				}
			}

			public void Activate()
			{
				if (base.Visible)
				{
					base.Focus();
					if (base.Nodes.Count > 0)
					{
						base.SelectedNode = base.Nodes[0];
					}
				}
			}

			/// <summary>
			/// Window message number 20 is swallowed here: it never reaches the base TreeView
			/// handling. All other messages pass through.
			/// </summary>
			protected override void WndProc(ref Message m)
			{
				if (m.Msg != 20)
				{
					base.WndProc(ref m);
				}
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				// Ctrl+Alt+G toggles the connecting lines, which the constructor turns off, and
				// marks the key handled before the base handler runs.
				if (e.KeyData == (Keys.Control | Keys.Alt | Keys.G))
				{
					base.ShowLines = !base.ShowLines;
					e.Handled = true;
				}
				base.OnKeyDown(e);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown(e);
				// Both left and right clicks select the node under the pointer, so the context
				// menu acts on the clicked node rather than the previous selection. Clicks on
				// empty space leave the selection unchanged.
				if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
				{
					TreeNode node = base.GetNodeAt(e.X, e.Y);
					if (node != null)
					{
						base.SelectedNode = node;
					}
				}
			}

			protected override void OnAfterSelect(TreeViewEventArgs e)
			{
				// Remove is enabled only when the selected node is a root: IndexOf searches the
				// top-level collection alone and returns -1 for nested nodes.
				this.removeButton.Enabled = (base.Nodes.IndexOf(e.Node) != -1);
				base.OnAfterSelect(e);
			}

			protected override bool ProcessDialogKey(Keys keyData)
			{
				// Enter toggles the selected node open or closed, whether it is a ValueNode or a
				// LoadingNode; returning true stops further handling of the key.
				if (keyData == Keys.Enter)
				{
					ValueNode node = base.SelectedNode as ValueNode;
					if (node != null)
					{
						node.Toggle();
						return true;
					}
					LoadingNode loadingNode = base.SelectedNode as LoadingNode;
					if (loadingNode != null)
					{
						loadingNode.Toggle();
						return true;
					}
				}
				// Space makes the selected node's value the browser's active item. It only applies
				// to ValueNodes, because LoadingNodes carry no value.
				if (keyData == Keys.Space)
				{
					ValueNode valueNode = base.SelectedNode as ValueNode;
					if (valueNode != null)
					{
						this.assemblyBrowser.ActiveItem = valueNode.Value;
						return true;
					}
				}
				return base.ProcessDialogKey(keyData);
			}

			protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
			{
				base.OnBeforeExpand(e);
				// Expanding a LoadingNode is what starts its background load; other nodes expand
				// with the children they already have.
				LoadingNode node = e.Node as LoadingNode;
				if (node != null)
				{
					this.BeginLoading(node);
				}
			}

			internal IAssemblyManager AssemblyManager
			{
				get
				{
					return this.assemblyManager;
				}
			}

			/// <summary>
			/// Writes one line per node, the indent followed by its text. It recurses with the
			/// indent extended by one string-table unit, but only into expanded nodes, so collapsed
			/// subtrees are left out of the text.
			/// </summary>
			private void Write(StringWriter writer, string indent, TreeNodeCollection nodes)
			{
				foreach (TreeNode treeNode in nodes)
				{
					writer.Write(indent);
					writer.Write(treeNode.Text);
					writer.WriteLine();
					if (treeNode.IsExpanded)
					{
						this.Write(writer, indent + Resources2.StringTable.GetString(9488), treeNode.Nodes);
					}
				}
			}

			private IAssemblyBrowser assemblyBrowser;

			private IAssemblyManager assemblyManager;

			private IWindowManager windowManager;

			private ICommandBarButton removeButton;

			private LoadingNode loadingNode;
		}

		private partial class ValueNode : TreeNode, IComparable
		{
			public ValueNode()
			{
			}

			public object Value
			{
				get
				{
					return this.nodeValue;
				}
				set
				{
					this.nodeValue = value;
				}
			}

			/// <summary>
			/// PostChildren sorts lists with this comparison, which uses the string comparison of
			/// the node texts. Any object that is not a ValueNode, including null, is ranked after
			/// this node (-1).
			/// </summary>
			public int CompareTo(object obj)
			{
				ValueNode other = obj as ValueNode;
				if (other != null)
				{
					return base.Text.CompareTo(other.Text);
				}
				return -1;
			}

			private object nodeValue;
		}

		private sealed class NodeFactory
		{
			private NodeFactory()
			{
			}

			/// <summary>
			/// The checks run in a fixed order and the first interface that matches wins. A value
			/// matching none of them, null included, ends at the NotSupportedException below.
			/// </summary>
			public static ValueNode CreateNode(object value)
			{
				ITypeReference typeReference = value as ITypeReference;
				if (typeReference != null)
				{
					return new TypeReferenceNode(typeReference);
				}
				IMethodReference methodReference = value as IMethodReference;
				if (methodReference != null)
				{
					return new MethodNode(methodReference);
				}
				IFieldReference fieldReference = value as IFieldReference;
				if (fieldReference != null)
				{
					return new FieldNode(fieldReference);
				}
				IPropertyReference propertyReference = value as IPropertyReference;
				if (propertyReference != null)
				{
					return new PropertyNode(propertyReference);
				}
				IEventReference eventReference = value as IEventReference;
				if (eventReference != null)
				{
					return new EventNode(eventReference);
				}
				IAssemblyReference assemblyReference = value as IAssemblyReference;
				if (assemblyReference != null)
				{
					return new AssemblyReferenceNode(assemblyReference);
				}
				IModuleReference moduleReference = value as IModuleReference;
				if (moduleReference != null)
				{
					return new ModuleReferenceNode(moduleReference);
				}
				INamespace @namespace = value as INamespace;
				if (@namespace != null)
				{
					return new NamespaceNode(@namespace);
				}
				throw new NotSupportedException();
			}

			/// <summary>
			/// Answers whether a type is namespace.name. Required and optional modifiers are
			/// unwrapped recursively down to the type reference they carry. For example, a required
			/// modifier around Ns.Name gives true for ("Ns", "Name"). Any other kind of type, such
			/// as an array, gives false.
			/// </summary>
			public static bool IsTypeNamed(IType type, string typeNamespace, string typeName)
			{
				ITypeReference typeReference = type as ITypeReference;
				if (typeReference != null)
				{
					if (typeReference.Name == typeName)
					{
						return typeReference.Namespace == typeNamespace;
					}
					return false;
				}
				IRequiredModifier requiredModifier = type as IRequiredModifier;
				if (requiredModifier != null)
				{
					return NodeFactory.IsTypeNamed(requiredModifier.ElementType, typeNamespace, typeName);
				}
				IOptionalModifier optionalModifier = type as IOptionalModifier;
				if (optionalModifier != null)
				{
					return NodeFactory.IsTypeNamed(optionalModifier.ElementType, typeNamespace, typeName);
				}
				return false;
			}
		}

		private sealed class ErrorNode : ValueNode
		{
			/// <summary>
			/// The node's value is the exception itself and its text is the exception's message.
			/// Image 166 is the same one other nodes fall back to when a reference cannot be
			/// resolved.
			/// </summary>
			public ErrorNode(Exception exception)
			{
				int selectedImageIndex;
				base.Value = exception;
				base.SelectedImageIndex = (selectedImageIndex = 166);
				base.ImageIndex = selectedImageIndex;
				base.Text = exception.Message;
			}
		}

		private sealed class AssemblyReferenceNode : ValueNode
		{
			/// <summary>
			/// A null reference yields a node with no text or image. A reference that is also a
			/// loaded IAssembly with a non-empty Status string gets image 166 in place of 151.
			/// </summary>
			public AssemblyReferenceNode(IAssemblyReference assemblyReference)
			{
				int selectedImageIndex;
				base.Value = assemblyReference;
				if (assemblyReference != null)
				{
					base.Text = assemblyReference.Name;
					base.SelectedImageIndex = (selectedImageIndex = 151);
					base.ImageIndex = selectedImageIndex;
					IAssembly assembly = assemblyReference as IAssembly;
					if (assembly != null && assembly.Status != null && assembly.Status.Length > 0)
					{
						base.SelectedImageIndex = (selectedImageIndex = 166);
						base.ImageIndex = selectedImageIndex;
					}
				}
			}
		}

		private sealed partial class ContentsNode : LoadingNode
		{
			private object target;

			/// <summary>
			/// The empty child is a placeholder that makes the tree draw an expand glyph before
			/// anything has been loaded.
			/// </summary>
			public ContentsNode(object target)
			{
				this.target = target;
				base.Text = Resources2.StringTable.GetString(9567);
				base.Nodes.Add(new ValueNode());
			}

			/// <summary>
			/// Picks how dependencies are enumerated from the target's kind, with modules checked
			/// before assemblies. Method and type references are used only if they resolve to
			/// declarations. An unresolved one falls through to the later checks, and a target
			/// matching nothing gives null.
			/// </summary>
			private DependencyEnumerator GetEnumerator()
			{
				IModule module = this.target as IModule;
				if (module != null)
				{
					return new DependencyEnumerator(module);
				}
				IAssembly assembly = this.target as IAssembly;
				if (assembly != null)
				{
					return new DependencyEnumerator(assembly);
				}
				IMethodReference methodReference = this.target as IMethodReference;
				if (methodReference != null)
				{
					IMethodDeclaration methodDeclaration = methodReference.Resolve();
					if (methodDeclaration != null)
					{
						return new DependencyEnumerator(methodDeclaration);
					}
				}
				ITypeReference typeReference = this.target as ITypeReference;
				if (typeReference != null)
				{
					ITypeDeclaration typeDeclaration = typeReference.Resolve();
					if (typeDeclaration != null)
					{
						return new DependencyEnumerator(typeDeclaration);
					}
				}
				INamespace @namespace = this.target as INamespace;
				if (@namespace != null)
				{
					return new DependencyEnumerator(@namespace);
				}
				return null;
			}
		}

		private sealed partial class AttributesNode : LoadingNode
		{
			private object target;

			public AttributesNode(object target)
			{
				this.target = target;
				base.Text = Resources2.StringTable.GetString(9746);
				base.Nodes.Add(new ValueNode());
			}

			/// <summary>
			/// Finds the first attribute whose type matches the namespace and name read from the
			/// string table, and returns its first argument as a string. The cast throws
			/// InvalidCastException if that argument is not a literal expression holding a string.
			/// No match, or no arguments, gives null.
			/// </summary>
			private string GetAttributeArgument(ICustomAttributeProvider provider)
			{
				ICustomAttribute attribute = this.FindAttribute(provider, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(9812));
				if (attribute != null && attribute.Arguments.Count > 0)
				{
					ILiteralExpression literalExpression = (ILiteralExpression)attribute.Arguments[0];
					return (string)literalExpression.Value;
				}
				return null;
			}

			/// <summary>
			/// Returns the first attribute, in the provider's own order, whose constructor's
			/// declaring type matches; IsTypeNamed lets modifier-wrapped types match too.
			/// </summary>
			private ICustomAttribute FindAttribute(ICustomAttributeProvider provider, string typeNamespace, string typeName)
			{
				foreach (ICustomAttribute customAttribute in provider.Attributes)
				{
					IType type = customAttribute.Constructor.DeclaringType;
					if (NodeFactory.IsTypeNamed(type, typeNamespace, typeName))
					{
						return customAttribute;
					}
				}
				return null;
			}
		}

		private sealed class ModuleReferenceNode : ValueNode
		{
			public ModuleReferenceNode(IModuleReference moduleReference)
			{
				int selectedImageIndex;
				base.Value = moduleReference;
				base.Text = moduleReference.Name;
				base.SelectedImageIndex = (selectedImageIndex = 153);
				base.ImageIndex = selectedImageIndex;
			}

			/// <summary>
			/// Builds a node from a bare name, with no reference behind it, so its Value is null.
			/// </summary>
			public ModuleReferenceNode(string name)
			{
				int selectedImageIndex;
				base.Value = null;
				base.Text = name;
				base.SelectedImageIndex = (selectedImageIndex = 153);
				base.ImageIndex = selectedImageIndex;
			}
		}

		private sealed class NamespaceNode : ValueNode
		{
			public NamespaceNode(INamespace @namespace)
			{
				int selectedImageIndex;
				base.Value = @namespace;
				base.Text = @namespace.Name;
				base.SelectedImageIndex = (selectedImageIndex = 1);
				base.ImageIndex = selectedImageIndex;
			}
		}

		private sealed class TypeReferenceNode : ValueNode
		{
			/// <summary>
			/// Only references that resolve get a visibility-based image and color; unresolved ones
			/// keep the default color and use image 166.
			/// </summary>
			public TypeReferenceNode(ITypeReference typeReference)
			{
				int selectedImageIndex;
				base.Value = typeReference;
				base.Text = MemberNameFormatter.GetTypeName(typeReference);
				if (typeReference.Resolve() != null)
				{
					base.SelectedImageIndex = (selectedImageIndex = VisibilityColorizer.GetImageIndex(typeReference));
					base.ImageIndex = selectedImageIndex;
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetTypeVisibilityColor(typeReference));
					return;
				}
				base.SelectedImageIndex = (selectedImageIndex = 166);
				base.ImageIndex = selectedImageIndex;
			}
		}

		private sealed partial class TypesInAssemblyNode : LoadingNode
		{
			private object target;

			private IAssembly assembly;

			/// <summary>
			/// The cast throws InvalidCastException for a non-null argument that is not an
			/// IAssembly. A null assembly selects the general label; otherwise the label is the
			/// prefix string, the assembly name, then the suffix string.
			/// </summary>
			public TypesInAssemblyNode(object target, object assembly)
			{
				this.target = target;
				this.assembly = (IAssembly)assembly;
				base.Text = ((this.assembly == null) ? Resources2.StringTable.GetString(9606) : (Resources2.StringTable.GetString(9584) + this.assembly.Name + Resources2.StringTable.GetString(9597)));
				base.Nodes.Add(new ValueNode());
			}

			/// <summary>
			/// True only when the type is a type reference, the member is a member reference, and
			/// the type equals the member's declaring type; any other combination gives false.
			/// </summary>
			private bool IsMemberOfType(object type, object member)
			{
				ITypeReference typeReference = type as ITypeReference;
				IMemberReference memberReference = member as IMemberReference;
				if (typeReference != null && memberReference != null && typeReference.Equals(memberReference.DeclaringType))
				{
					return true;
				}
				return false;
			}
		}

		private sealed partial class TypeMembersNode : LoadingNode
		{
			private ITypeReference typeReference;

			private IAssembly assembly;

			public TypeMembersNode(ITypeReference typeReference, object assembly)
			{
				this.typeReference = typeReference;
				this.assembly = (IAssembly)assembly;
				base.Text = ((this.assembly == null) ? Resources2.StringTable.GetString(9636) : (Resources2.StringTable.GetString(9619) + this.assembly.Name + Resources2.StringTable.GetString(9597)));
				base.Nodes.Add(new ValueNode());
			}

			/// <summary>
			/// A reference that has a GenericType is replaced by it; all other types, null
			/// included, are returned unchanged.
			/// </summary>
			private IType GetGenericType(IType type)
			{
				ITypeReference reference = type as ITypeReference;
				if (reference != null && reference.GenericType != null)
				{
					type = reference.GenericType;
				}
				return type;
			}

			/// <summary>
			/// Removes the method's resolved declaration from the list. A null reference, an
			/// unresolvable one, or a declaration not in the list leaves the list unchanged, since
			/// ArrayList.Remove ignores missing items.
			/// </summary>
			private void RemoveMethod(ArrayList list, IMethodReference methodReference)
			{
				if (methodReference != null)
				{
					IMethodDeclaration methodDeclaration = methodReference.Resolve();
					if (methodDeclaration != null)
					{
						list.Remove(methodDeclaration);
					}
				}
			}

			/// <summary>
			/// A NullReferenceException while building one member's node becomes an ErrorNode in
			/// that member's place, so the rest of the list is still built. Other exceptions from
			/// CreateNode are not caught here.
			/// </summary>
			private ICollection CreateNodes(IEnumerable members)
			{
				ArrayList arrayList = new ArrayList();
				foreach (IMemberDeclaration memberDeclaration in members)
				{
					try
					{
						arrayList.Add(NodeFactory.CreateNode(memberDeclaration));
					}
					catch (NullReferenceException ex)
					{
						arrayList.Add(new ErrorNode(ex));
					}
				}
				return arrayList;
			}
		}

		private sealed partial class TypeHeaderNode : LoadingNode
		{
			private ITypeReference typeReference;

			private IAssembly assembly;

			public TypeHeaderNode(ITypeReference typeReference, object assembly)
			{
				this.typeReference = typeReference;
				this.assembly = (IAssembly)assembly;
				base.Text = ((this.assembly == null) ? Resources2.StringTable.GetString(9678) : (Resources2.StringTable.GetString(9653) + this.assembly.Name + Resources2.StringTable.GetString(9597)));
				base.Nodes.Add(new ValueNode());
			}
		}

		private class DeclarationNode : ValueNode
		{
			public DeclarationNode()
			{
			}
		}

		private sealed class MethodNode : DeclarationNode
		{
			/// <summary>
			/// An unresolved method keeps the default color, uses image 166 and gets a single
			/// ErrorNode child whose message comes from the string table, so expanding it shows why
			/// it has no details.
			/// </summary>
			public MethodNode(IMethodReference methodReference)
			{
				int selectedImageIndex;
				base.Value = methodReference;
				base.Text = MemberNameFormatter.GetMemberName(methodReference);
				IMethodDeclaration methodDeclaration = methodReference.Resolve();
				if (methodDeclaration != null)
				{
					base.SelectedImageIndex = (selectedImageIndex = VisibilityColorizer.GetImageIndex(methodReference));
					base.ImageIndex = selectedImageIndex;
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(methodReference));
				}
				else
				{
					base.SelectedImageIndex = (selectedImageIndex = 166);
					base.ImageIndex = selectedImageIndex;
					InvalidOperationException value = new InvalidOperationException(Resources2.StringTable.GetString(9493));
					base.Nodes.Add(new ErrorNode(value));
				}
			}
		}

		private sealed class FieldNode : DeclarationNode
		{
			public FieldNode(IFieldReference fieldReference)
			{
				int selectedImageIndex;
				base.Value = fieldReference;
				base.Text = MemberNameFormatter.GetMemberName(fieldReference);
				if (fieldReference.Resolve() != null)
				{
					base.SelectedImageIndex = (selectedImageIndex = VisibilityColorizer.GetImageIndex(fieldReference));
					base.ImageIndex = selectedImageIndex;
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(fieldReference));
				}
				else
				{
					base.SelectedImageIndex = (selectedImageIndex = 166);
					base.ImageIndex = selectedImageIndex;
					InvalidOperationException value = new InvalidOperationException(Resources2.StringTable.GetString(9530));
					base.Nodes.Add(new ErrorNode(value));
				}
			}
		}

		private sealed partial class FieldsInAssemblyNode : LoadingNode
		{
			private IFieldReference fieldReference;

			private IAssembly assembly;

			public FieldsInAssemblyNode(IFieldReference fieldReference, object assembly)
			{
				this.fieldReference = fieldReference;
				this.assembly = (IAssembly)assembly;
				base.Text = ((this.assembly == null) ? Resources2.StringTable.GetString(9729) : (Resources2.StringTable.GetString(9708) + this.assembly.Name + Resources2.StringTable.GetString(9597)));
				base.Nodes.Add(new ValueNode());
			}

			/// <summary>
			/// A field with a GenericField is replaced by it; a value that is not an
			/// IFieldReference gives null.
			/// </summary>
			private static IFieldReference GetGenericField(object value)
			{
				IFieldReference fieldReference = value as IFieldReference;
				if (fieldReference != null && fieldReference.GenericField != null)
				{
					fieldReference = fieldReference.GenericField;
				}
				return fieldReference;
			}
		}

		private sealed class PropertyNode : DeclarationNode
		{
			/// <summary>
			/// Image and color are set before resolving. Each accessor that exists is resolved and
			/// added as an initialized MethodNode child, getter first, then setter.
			/// </summary>
			public PropertyNode(IPropertyReference propertyReference)
			{
				int selectedImageIndex;
				base.Value = propertyReference;
				base.Text = MemberNameFormatter.GetMemberName(propertyReference);
				base.SelectedImageIndex = (selectedImageIndex = VisibilityColorizer.GetImageIndex(propertyReference));
				base.ImageIndex = selectedImageIndex;
				base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(propertyReference));
				IPropertyDeclaration propertyDeclaration = propertyReference.Resolve();
				if (propertyDeclaration.GetMethod != null)
				{
					MethodNode getNode = new MethodNode(propertyDeclaration.GetMethod.Resolve());
					getNode.Initialize(null);
					base.Nodes.Add(getNode);
				}
				if (propertyDeclaration.SetMethod != null)
				{
					MethodNode setNode = new MethodNode(propertyDeclaration.SetMethod.Resolve());
					setNode.Initialize(null);
					base.Nodes.Add(setNode);
				}
			}
		}

		private sealed class EventNode : DeclarationNode
		{
			/// <summary>
			/// The add, remove and invoke methods that exist are added in that order as initialized
			/// MethodNode children. An event that does not resolve gets no children.
			/// </summary>
			public EventNode(IEventReference eventReference)
			{
				int selectedImageIndex;
				base.Value = eventReference;
				base.Text = MemberNameFormatter.GetMemberName(eventReference);
				base.SelectedImageIndex = (selectedImageIndex = VisibilityColorizer.GetImageIndex(eventReference));
				base.ImageIndex = selectedImageIndex;
				base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(eventReference));
				IEventDeclaration eventDeclaration = eventReference.Resolve();
				if (eventDeclaration != null)
				{
					if (eventDeclaration.AddMethod != null)
					{
						MethodNode addNode = new MethodNode(eventDeclaration.AddMethod.Resolve());
						addNode.Initialize(null);
						base.Nodes.Add(addNode);
					}
					if (eventDeclaration.RemoveMethod != null)
					{
						MethodNode removeNode = new MethodNode(eventDeclaration.RemoveMethod.Resolve());
						removeNode.Initialize(null);
						base.Nodes.Add(removeNode);
					}
					if (eventDeclaration.InvokeMethod != null)
					{
						MethodNode invokeNode = new MethodNode(eventDeclaration.InvokeMethod.Resolve());
						invokeNode.Initialize(null);
						base.Nodes.Add(invokeNode);
					}
				}
			}
		}

		/// <summary>
		/// Base for nodes whose children are computed on a background thread. Image 164 marks the
		/// idle state and 165 a load in progress. Subclasses implement LoadChildren, check
		/// IsCancelRequested while working, and finish by calling PostChildren.
		/// </summary>
		private abstract class LoadingNode : TreeNode
		{
			private ProgressBar progressBar;

			private int progress;

			private IAsyncResult asyncResult;

			private IWindowManager windowManager;

			private IAssemblyManager assemblyManager;

			/// <summary>
			/// Read by IsCancelRequested on the worker thread and changed only through Interlocked;
			/// Cancel raises it to 1 for the whole time it waits.
			/// </summary>
			private int cancelCount;

			protected abstract void LoadChildren();

			public LoadingNode()
			{
				this.progressBar = null;
				this.progress = 0;
				this.asyncResult = null;
				this.windowManager = null;
				this.assemblyManager = null;
				this.cancelCount = 0;
				int selectedImageIndex;
				base.SelectedImageIndex = (selectedImageIndex = 164);
				base.ImageIndex = selectedImageIndex;
			}

			/// <summary>
			/// Does nothing unless a load has started and not finished. Otherwise it raises the
			/// cancel count, waits for the worker to end, then collapses the node and resets it to
			/// a single placeholder child with the idle image.
			/// </summary>
			public void Cancel()
			{
				int selectedImageIndex;
				if (this.asyncResult != null && !this.asyncResult.IsCompleted)
				{
					Interlocked.Increment(ref this.cancelCount);
					while (this.asyncResult != null && !this.asyncResult.IsCompleted)
					{
						// Pumping messages while waiting lets the progress updates the worker has
						// posted through BeginInvoke run on this UI thread.
						Application.DoEvents();
					}
					base.Collapse();
					base.Nodes.Clear();
					base.Nodes.Add(new TreeNode());
					// Reporting 100 makes UpdateProgressBar take the progress bar out of the
					// status bar.
					this.SetProgress(100);
					base.SelectedImageIndex = (selectedImageIndex = 164);
					base.ImageIndex = selectedImageIndex;
					Interlocked.Decrement(ref this.cancelCount);
				}
			}

			/// <summary>
			/// Only a changed value is stored and posted, so calling SetProgress(40) twice posts
			/// one update. The progress bar is changed on the tree's UI thread through BeginInvoke;
			/// while the node is not in a tree, the value is stored but nothing is posted.
			/// </summary>
			protected void SetProgress(int value)
			{
				if (value != this.progress)
				{
					this.progress = value;
					TreeView treeView = base.TreeView;
					if (treeView != null)
					{
						SetProgressDelegate method = new SetProgressDelegate(this.UpdateProgressBar);
						object[] array = new object[1];
						array[0] = value;
						treeView.BeginInvoke(method, array);
					}
				}
			}

			/// <summary>
			/// Only an exact count of 1 counts as a cancel request, which is the value Cancel sets
			/// while it waits.
			/// </summary>
			protected bool IsCancelRequested()
			{
				return this.cancelCount == 1;
			}

			protected IAssemblyManager AssemblyManager
			{
				get
				{
					return this.assemblyManager;
				}
			}

			/// <summary>
			/// Starts LoadChildren on a background thread.
			/// </summary>
			public void Load(IWindowManager windowManager, IAssemblyManager assemblyManager)
			{
				int selectedImageIndex;
				this.windowManager = windowManager;
				this.assemblyManager = assemblyManager;
				// The in-progress image is set before the worker starts. The async result is kept
				// so Cancel can tell whether the load is still running.
				base.SelectedImageIndex = (selectedImageIndex = 165);
				base.ImageIndex = selectedImageIndex;
				this.asyncResult = new MethodInvoker(this.LoadChildren).BeginInvoke(null, null);
			}

			/// <summary>
			/// Called by LoadChildren when it is done: the nodes, sorted, replace the placeholder
			/// on the tree's UI thread. A cancelled load posts nothing.
			/// </summary>
			protected void PostChildren(ArrayList nodes)
			{
				if (!this.IsCancelRequested())
				{
					// Sorting uses ValueNode.CompareTo, so a list like "b", "a" is posted as "a",
					// "b".
					nodes.Sort();
					this.SetProgress(100);
					TreeView treeView = base.TreeView;
					if (treeView != null)
					{
						treeView.BeginInvoke(new SetChildrenDelegate(this.SetChildren), new object[] { nodes.ToArray(typeof(TreeNode)) });
					}
				}
			}

			/// <summary>
			/// The assemblies a search covers: the given one, or else every loaded assembly.
			/// </summary>
			protected IAssembly[] GetAssemblies(IAssembly assembly)
			{
				if (assembly != null)
				{
					return new IAssembly[] { assembly };
				}
				// A non-null assembly limits the search to itself. Otherwise the loaded assemblies
				// are copied into a new array, so a search walks a fixed list even if the
				// collection changes later.
				IAssembly[] assemblies = new IAssembly[this.assemblyManager.Assemblies.Count];
				this.assemblyManager.Assemblies.CopyTo(assemblies, 0);
				return assemblies;
			}

			/// <summary>
			/// Runs on the UI thread. The status-bar progress bar is created on the first update,
			/// then given the value. Once the stored progress reaches 100 it is removed from the
			/// status bar and disposed, so the next load creates a new one.
			/// </summary>
			private void UpdateProgressBar(int value)
			{
				if (this.progress >= 0 && this.progressBar == null)
				{
					this.progressBar = new ProgressBar();
					this.windowManager.StatusBar.Controls.Add(this.progressBar);
				}
				this.progressBar.Value = value;
				if (this.progress >= 100 && this.progressBar != null)
				{
					this.windowManager.StatusBar.Controls.Remove(this.progressBar);
					this.progressBar.Dispose();
					this.progressBar = null;
				}
			}

			/// <summary>
			/// Runs on the UI thread and replaces the placeholder with the loaded nodes in one
			/// batched update. The node expands only if there is at least one child. The idle image
			/// is restored even when the node is no longer in a tree.
			/// </summary>
			private void SetChildren(TreeNode[] nodes)
			{
				int selectedImageIndex;
				TreeView treeView = base.TreeView;
				if (treeView != null)
				{
					try
					{
						treeView.BeginUpdate();
						base.Nodes.Clear();
						base.Nodes.AddRange(nodes);
					}
					finally
					{
						treeView.EndUpdate();
					}
					if (nodes.Length > 0)
					{
						base.Expand();
					}
				}
				base.SelectedImageIndex = (selectedImageIndex = 164);
				base.ImageIndex = selectedImageIndex;
			}

			/// <summary>
			/// These delegate types give the BeginInvoke calls their argument signatures: a node
			/// array for SetChildren and an int for UpdateProgressBar.
			/// </summary>
			internal delegate void SetChildrenDelegate(TreeNode[] value);

			internal delegate void SetProgressDelegate(int value);
		}
	}
}
