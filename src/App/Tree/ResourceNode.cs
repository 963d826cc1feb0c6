/*
 * Shows one resource of a module as a tree node and lets the user save its bytes to a file.
 * SetResource stores the resource and picks its text and icon, with a separate icon for an
 * embedded resource whose Value is null. IsPathRegistered reports the save command only when
 * CanSave allows it. RegisterPath runs SaveResource for that command before passing the path to
 * the base node.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Reflector;
using Reflector.CodeModel;

using Configuration2;
using Resources2;

namespace App.Tree
{
	internal sealed class ResourceNode : ServiceTreeNode
	{
		public IResource GetResource()
		{
			return (IResource) this.Value;
		}

		public void SetResource(IResource value)
		{
			this.Value = value;
			// A null resource is still stored, but the text and icon are left unchanged.
			if (this.Value != null)
			{
				this.Text = value.Name;
				this.SelectedImageIndex = this.ImageIndex = VisibilityColorizer.GetImageIndex(value);
				IEmbeddedResource embeddedResource = value as IEmbeddedResource;
				if ((embeddedResource != null) && (embeddedResource.Value == null))
				{
					this.SelectedImageIndex = this.ImageIndex = 166;
				}
			}
		}

		public override string GetLabel()
		{
			return StringTable.GetString(19471);
		}

		public override void Activate()
		{
			this.LoadContent();
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter writer = language.GetWriter(formatter, configuration);
			writer.WriteResource(this.GetResource());
		}

		/// <summary>
		/// Besides the commands of every node, a resource node saves its resource to a file.
		/// </summary>
		public override void RegisterPath(string path)
		{
			if (path == StringTable.GetString(12523))
			{
				this.SaveResource();
			}
			base.RegisterPath(path);
		}

		public override bool IsPathRegistered(string path)
		{
			return ((path == StringTable.GetString(12523)) && this.CanSave()) || base.IsPathRegistered(path);
		}

		public void LoadContent()
		{
			this.ShowContent();
		}

		public void SaveResource()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Title = StringTable.GetString(21040);
			string name = ResourceNode.GetExtension(this.GetResource().Name);
			// For a resource named Logo.png the extension is .png, and the filter becomes "Png
			// File (*.png)|*.png|All Files (*.*)|*.*". A name without a dot gives an empty
			// extension, which leaves only the All Files entry.
			string defaultExtension = (name == null) || (name.Length == 0) ? string.Empty : name.Substring(1, 1).ToUpper(System.Globalization.CultureInfo.InvariantCulture) + name.Substring(2).ToLower(System.Globalization.CultureInfo.InvariantCulture) + " File (*" + name + ")|*" + name + "|";
			dialog.Filter = defaultExtension + "All Files (*.*)|*.*";
			dialog.FileName = this.GetResource().Name;
			dialog.AddExtension = true;
			dialog.DefaultExt = name;
			// Because result starts as None, a dialog that threw is treated like a cancel and
			// nothing is written.
			DialogResult result = DialogResult.None;
			try
			{
				result = dialog.ShowDialog(this.GetService(typeof(IWindowManager)) as IWin32Window);
			}
			catch (ArgumentException exception)
			{
				MessageBox.Show(null, exception.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (InvalidOperationException exception)
			{
				MessageBox.Show(null, exception.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			if (result == DialogResult.OK)
			{
				byte[] data = new ResourceData(this.GetResource()).Value;
				// A resource whose data comes back null is not written, and no message is shown.
				if (data != null)
				{
					try
					{
						// The using block disposes the stream even when the write fails. Only
						// access and I/O errors become message boxes; any other exception
						// propagates.
						using (Stream stream = dialog.OpenFile())
						{
							stream.Write(data, 0, data.Length);
						}
					}
					catch (UnauthorizedAccessException exception)
					{
						MessageBox.Show(null, exception.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					catch (IOException exception)
					{
						MessageBox.Show(null, exception.Message, Localizer.Localize(StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		/// <summary>
		/// Returns the text from the last dot onward, dot included, or an empty string when the
		/// name has no dot.
		/// </summary>
		private static string GetExtension(string name)
		{
			string extension = string.Empty;
			int index = name.LastIndexOf('.');
			if (index != -1)
			{
				extension = name.Substring(index);
			}
			return extension;
		}

		/// <summary>
		/// An embedded resource always counts as savable. A file resource counts only when its file
		/// exists: its Location is taken relative to the directory of the module's file, and
		/// environment variables are expanded. So a module at bin/App.dll with Location data/x.bin
		/// checks bin/data/x.bin. Any other resource kind gives false.
		/// </summary>
		private bool CanSave()
		{
			IEmbeddedResource embeddedResource = this.GetResource() as IEmbeddedResource;
			if (embeddedResource != null)
			{
				return true;
			}

			IFileResource fileResource = this.GetResource() as IFileResource;
			if (fileResource != null)
			{
				string location = Path.Combine(Path.GetDirectoryName(fileResource.Module.Location), fileResource.Location);
				location = Environment.ExpandEnvironmentVariables(location);
				return File.Exists(location);
			}

			return false;
		}
	}
}
