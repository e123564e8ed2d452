/*
 * Exception type that passes a message, and optionally an inner exception, straight to the base
 * Exception.
 */
using System;

namespace CyroNor.Social
{
	public class SocNetException : Exception
	{
		public SocNetException(string message) : base(message)
		{			
		}

		public SocNetException(string message, Exception inner_exception) : base(message, inner_exception)
		{			
		}
	}
}
