/*
 * Signals that a storage folder path could not be built. Because it is an IOException, ordinary
 * I/O handlers catch it, and it supports serialization.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace ZalriLio.Reflector.Addin.Application
{
	[Serializable]
	internal sealed class StorageFoldersException : IOException
	{
		internal StorageFoldersException()
		{
		}

		internal StorageFoldersException(string message, Exception innerException) : base(message, innerException)
		{
		}

		internal StorageFoldersException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
