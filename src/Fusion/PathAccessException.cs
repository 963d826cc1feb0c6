using System;
using System.IO;
using System.Runtime.Serialization;

namespace Fusion
{
	/// <summary>
	/// A file or folder of the storage folders that could not be deleted; the message names it.
	/// </summary>
	[Serializable]
	internal sealed class PathAccessException : IOException
	{
		internal PathAccessException(string path) : base(string.Format("Can't delete {0}.", path))
		{
		}

		private PathAccessException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
