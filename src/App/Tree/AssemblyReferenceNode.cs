/*
 * Shows one assembly reference as a tree node and, when the node loads, adds a child of the same
 * kind for every reference of every module of the assembly that reference resolves to, so the tree
 * follows dependencies one level at a time. Setting AssemblyReference relabels the node and clears
 * its children, and OnChildrenCleared puts one empty ServiceTreeNode under it. Activate passes the
 * reference to the IAssemblyBrowser service.
 */
using System;

using Reflector;
using Reflector.CodeModel;

namespace App.Tree
{
	internal sealed class AssemblyReferenceNode : ServiceTreeNode
	{
		/// <summary>
		/// Copied unchanged from a node to each of its children in OnLoading, not taken from the
		/// module a child's reference was read from.
		/// </summary>
		private IModule module;

		#region Module

		public IModule Module
		{
			get
			{
				return this.module;
			}

			set
			{
				this.module = value;
			}
		}

		#endregion

		public IAssemblyReference AssemblyReference
		{
			get
			{
				return (IAssemblyReference)base.Value;
			}
			set
			{
				base.Value = value;
				base.Text = value.Name;
				base.SelectedImageIndex = base.ImageIndex = 153;
				this.ClearChildren();
			}
		}

		/// <summary>
		/// Selects the referenced assembly in the tree.
		/// </summary>
		public void SelectInBrowser()
		{
			IAssemblyBrowser assemblyBrowser = (IAssemblyBrowser)this.GetService(typeof(IAssemblyBrowser));
			assemblyBrowser.ActiveItem = this.AssemblyReference;
		}

		#region GetLabel()

		public override string GetLabel()
		{
			return Resources2.StringTable.adu(19326);
		}

		#endregion

		#region Activate()

		public override void Activate()
		{
			this.SelectInBrowser();
		}

		#endregion

		#region Write(IFormatter, ILanguage, ILanguageWriterConfiguration)

		public override void Write(IFormatter iFormatter, ILanguage iLanguage, ILanguageWriterConfiguration iLanguageWriterConfiguration)
		{
			ILanguageWriter iLanguageWriter = iLanguage.GetWriter(iFormatter, iLanguageWriterConfiguration);
			iLanguageWriter.WriteAssemblyReference(this.AssemblyReference);
		}

		#endregion

		#region OnLoading(EventArgs)

		protected override void OnLoading(EventArgs e)
		{
			AssemblyReferenceNode parentNode = base.Parent as AssemblyReferenceNode;

			// Climbs the ancestors only while they are AssemblyReferenceNodes; a match means this
			// reference is already open higher up, so the method returns without children and
			// without base.OnLoading, which stops a cycle such as A, B, A at the second A.
			for (; parentNode != null; parentNode = parentNode.Parent as AssemblyReferenceNode)
			{
				if (this.AssemblyReference.Equals(parentNode.AssemblyReference))
				{
					return;
				}
			}

			try
			{
				IAssembly iAssembly = this.AssemblyReference.Resolve();

				if (iAssembly != null)
				{
					foreach (IModule module in iAssembly.Modules)
					{
						foreach (IAssemblyReference iAssemblyReference in module.AssemblyReferences)
						{
							AssemblyReferenceNode childNode = new AssemblyReferenceNode();
							base.Nodes.Add(childNode);
							childNode.AssemblyReference = iAssemblyReference;
							childNode.Module = this.Module;
						}
					}
				}
				else
				{
					// Resolve returned null, so a single message node takes the place of the
					// children.
					MessageNode messageNode = new MessageNode();
					messageNode.SetMessage(Resources2.StringTable.adu(20847));
					base.Nodes.Add(messageNode);
				}
			}
			catch (NullReferenceException ex)
			{
				// Only a NullReferenceException is caught, and its message becomes the one child;
				// any other exception leaves this method.
				MessageNode errorNode = new MessageNode();
				errorNode.SetMessage(ex.Message);
				base.Nodes.Add(errorNode);
			}

			base.OnLoading(e);
		}

		#endregion

		#region OnChildrenCleared(EventArgs)

		protected override void OnChildrenCleared(EventArgs e)
		{
			base.Nodes.Add(new ServiceTreeNode());
			base.OnChildrenCleared(e);
		}

		#endregion

		#region AssemblyReferenceNode()

		public AssemblyReferenceNode()
		{
		}

		#endregion
	}
}
