using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Reflector.CodeModel;
using Configuration2;

namespace AssemblyBrowserUi
{
	internal sealed partial class AssemblyBrowserPanel
	{
		private sealed partial class AssemblyTreeView
		{
			/// <summary>
			/// A node loads once, while it holds its placeholder child. One node loads at a time,
			/// so a load that runs elsewhere is cancelled first.
			/// </summary>
			private void BeginLoading(LoadingNode node)
			{
				if (node != this.loadingNode && node.Nodes.Count == 1 && node.Nodes[0].Text.Length == 0)
				{
					this.CancelLoading();
					this.loadingNode = node;
					node.Load(this.windowManager, this.assemblyManager);
				}
			}

			public void CancelLoading()
			{
				if (this.loadingNode != null)
				{
					this.loadingNode.Cancel();
					this.loadingNode = null;
				}
			}

			/// <summary>
			/// Copies the whole tree as indented text, down through the expanded nodes.
			/// </summary>
			private void CopyClick(object sender, EventArgs e)
			{
				using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
				{
					this.Write(writer, string.Empty, base.Nodes);
					Clipboard.SetDataObject(writer.ToString(), true);
				}
			}

			private void RemoveClick(object sender, EventArgs e)
			{
				if (base.SelectedNode != null)
				{
					this.CancelLoading();
					base.SelectedNode.Remove();
				}
			}

			private void ClearClick(object sender, EventArgs e)
			{
				this.CancelLoading();
				base.Nodes.Clear();
			}
		}

		private partial class ValueNode
		{
			/// <summary>
			/// Adds the nodes that load what the value depends on and what uses it. A given
			/// assembly limits the searches to that assembly; null searches every loaded one.
			/// </summary>
			public void Initialize(object assembly)
			{
				object value = this.Value;
				if (value is ITypeReference)
				{
					base.Nodes.Add(new ContentsNode(value));
					base.Nodes.Add(new TypesInAssemblyNode(value, assembly));
					base.Nodes.Add(new TypeMembersNode((ITypeReference)value, assembly));
					base.Nodes.Add(new TypeHeaderNode((ITypeReference)value, assembly));
				}
				else if (value is IMethodReference)
				{
					base.Nodes.Add(new ContentsNode(value));
					base.Nodes.Add(new TypesInAssemblyNode(value, assembly));
				}
				else if (value is IFieldReference)
				{
					base.Nodes.Add(new TypesInAssemblyNode(value, assembly));
					base.Nodes.Add(new FieldsInAssemblyNode((IFieldReference)value, assembly));
				}
				else if (value is IAssembly)
				{
					base.Nodes.Add(new ContentsNode(value));
					base.Nodes.Add(new AttributesNode(value));
				}
				else if (value is IModule || value is INamespace)
				{
					base.Nodes.Add(new ContentsNode(value));
				}
			}
		}

		private sealed partial class ContentsNode
		{
			/// <summary>
			/// Each reference outside the target, once.
			/// </summary>
			protected override void LoadChildren()
			{
				ArrayList nodes = new ArrayList();
				DependencyEnumerator enumerator = this.GetEnumerator();
				while (enumerator != null && !base.IsCancelRequested() && enumerator.MoveNext())
				{
					if (enumerator.IsForeign())
					{
						nodes.Add(NodeFactory.CreateNode(enumerator.Current));
					}
					base.SetProgress(enumerator.GetCount());
				}
				base.PostChildren(nodes);
			}
		}

		private sealed partial class AttributesNode
		{
			/// <summary>
			/// The name that the target's attribute gives, if it has the attribute.
			/// </summary>
			protected override void LoadChildren()
			{
				ArrayList nodes = new ArrayList();
				string name = this.GetAttributeArgument((ICustomAttributeProvider)this.target);
				if (name != null)
				{
					nodes.Add(new ModuleReferenceNode(name));
				}
				base.PostChildren(nodes);
			}
		}

		private sealed partial class TypesInAssemblyNode
		{
			/// <summary>
			/// The assemblies, modules, types and members that reference the target; a type's own
			/// members are left out.
			/// </summary>
			protected override void LoadChildren()
			{
				ArrayList nodes = new ArrayList();
				UsageFinder finder = new UsageFinder(this.target, base.GetAssemblies(this.assembly));
				while (!base.IsCancelRequested() && finder.MoveNext())
				{
					if (finder.HasReference() && !this.IsMemberOfType(this.target, finder.Current))
					{
						nodes.Add(NodeFactory.CreateNode(finder.Current));
					}
				}
				base.PostChildren(nodes);
			}
		}

		private sealed partial class TypeMembersNode
		{
			/// <summary>
			/// The fields, methods, properties and events whose signature shows the type. A
			/// property or event found stands for its accessors.
			/// </summary>
			protected override void LoadChildren()
			{
				ArrayList list = new ArrayList();
				TypeMemberEnumerator enumerator = new TypeMemberEnumerator(base.GetAssemblies(this.assembly), false, true);
				while (!base.IsCancelRequested() && enumerator.MoveNext())
				{
					IMethodDeclaration method = enumerator.Current as IMethodDeclaration;
					if (method != null)
					{
						bool found = this.IsType(method.ReturnType.Type);
						foreach (IParameterDeclaration parameter in method.Parameters)
						{
							found |= this.IsType(parameter.ParameterType);
						}
						if (found)
						{
							list.Add(method);
						}
					}
					IFieldDeclaration field = enumerator.Current as IFieldDeclaration;
					if (field != null && this.IsType(field.FieldType))
					{
						list.Add(field);
					}
					IPropertyDeclaration property = enumerator.Current as IPropertyDeclaration;
					if (property != null && this.IsType(property.PropertyType))
					{
						list.Add(property);
						this.RemoveMethod(list, property.GetMethod);
						this.RemoveMethod(list, property.SetMethod);
					}
					IEventDeclaration eventDeclaration = enumerator.Current as IEventDeclaration;
					if (eventDeclaration != null && this.IsType(eventDeclaration.EventType))
					{
						list.Add(eventDeclaration);
						this.RemoveMethod(list, eventDeclaration.AddMethod);
						this.RemoveMethod(list, eventDeclaration.RemoveMethod);
						this.RemoveMethod(list, eventDeclaration.InvokeMethod);
					}
					base.SetProgress(enumerator.GetCount());
				}
				base.PostChildren(new ArrayList(this.CreateNodes(list)));
			}

			private bool IsType(IType type)
			{
				return this.typeReference.Equals(this.GetGenericType(type));
			}
		}

		private sealed partial class TypeHeaderNode
		{
			/// <summary>
			/// The types that name the type as their base type or as one of their interfaces.
			/// </summary>
			protected override void LoadChildren()
			{
				ArrayList nodes = new ArrayList();
				TypeEnumerator enumerator = new TypeEnumerator(base.GetAssemblies(this.assembly));
				while (!base.IsCancelRequested() && enumerator.MoveNext())
				{
					ITypeDeclaration type = (ITypeDeclaration)enumerator.Current;
					bool found = this.IsType(type.BaseType);
					foreach (ITypeReference item in type.Interfaces)
					{
						found |= this.IsType(item);
					}
					if (found)
					{
						nodes.Add(NodeFactory.CreateNode(type));
					}
				}
				base.PostChildren(nodes);
			}

			/// <summary>
			/// A generic instance names the generic type it was made from.
			/// </summary>
			private bool IsType(ITypeReference type)
			{
				return type != null && this.typeReference.Equals((type.GenericType != null) ? type.GenericType : type);
			}
		}

		private sealed partial class FieldsInAssemblyNode
		{
			/// <summary>
			/// The methods that store into the field (stfld, stsfld).
			/// </summary>
			protected override void LoadChildren()
			{
				ArrayList nodes = new ArrayList();
				TypeMemberEnumerator enumerator = new TypeMemberEnumerator(base.GetAssemblies(this.assembly), false, true);
				while (!base.IsCancelRequested() && enumerator.MoveNext())
				{
					IMethodDeclaration method = enumerator.Current as IMethodDeclaration;
					IMethodBody body = (method != null) ? method.Body as IMethodBody : null;
					if (body != null)
					{
						foreach (IInstruction instruction in body.Instructions)
						{
							if ((instruction.Code == 0x7D || instruction.Code == 0x80) && this.fieldReference.Equals(GetGenericField(instruction.Value)))
							{
								nodes.Add(NodeFactory.CreateNode(method));
								break;
							}
						}
					}
					base.SetProgress(enumerator.GetCount());
				}
				base.PostChildren(nodes);
			}
		}
	}
}
