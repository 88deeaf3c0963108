/*
 * Exception type that only passes its message and inner exception to the base Exception
 * constructors.
 */
using System;
using System.Security.Permissions;

namespace vbAccelerator.Components.Win32
{
	public class IconExException : Exception
	{
		public IconExException() { }
		public IconExException(string message) : base(message) { }
		public IconExException(string message, Exception innerException) : base(message, innerException) { }
	}
}
