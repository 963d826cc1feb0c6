/*
 * Reads the raw bytes of a module resource, whether it is embedded in the module or stored in a
 * file next to it. It returns null when the resource is neither kind or when its file does not
 * exist.
 */
using System;
using System.IO;
using Reflector.CodeModel;

namespace Configuration2
{
	internal sealed class ResourceData
	{
		private IResource resource;

		public ResourceData(IResource resource)
		{
			this.resource = resource;
		}

		public byte[] Value
		{
			get
			{
				byte[] data = null;

				IEmbeddedResource embeddedResource = resource as IEmbeddedResource;
				if (embeddedResource != null)
				{
					data = embeddedResource.Value;
				}

				// If the resource is both kinds, the file data replaces the embedded value.
				IFileResource fileResource = resource as IFileResource;
				if (fileResource != null)
				{
					// The file location is taken relative to the directory of the module's own
					// file, and environment variables are expanded after the paths are combined.
					string path = Path.Combine(Path.GetDirectoryName(((IResource)fileResource).Module.Location), fileResource.Location);
					path = Environment.ExpandEnvironmentVariables(path);
					if (File.Exists(path))
					{
						using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
						{
							// Offset zero means the whole file is the resource. Otherwise the data
							// at the offset begins with a 4-byte little-endian length, followed by
							// that many bytes. For example, offset 100 with length 16 reads bytes
							// 104 to 119.
							if (fileResource.Offset == 0)
							{
								data = new byte[checked((uint)stream.Length)];
								stream.Read(data, 0, data.Length);
							}
							else
							{
								stream.Position = fileResource.Offset;
								BinaryReader reader = new BinaryReader(stream);
								int length = reader.ReadInt32();
								// The checked cast to uint throws OverflowException when the
								// stored length is negative.
								data = new byte[checked((uint)length)];
								stream.Read(data, 0, length);
							}
						}
					}
				}

				return data;
			}
		}
	}
}
