/*
 * Exception for floating license failures, optionally wrapping the inner exception that caused it.
 */
using System;

namespace BriteVel.Common
{
	public class LmFloatingException : ApplicationException
	{
		public LmFloatingException(string message) : base(message)
		{
		}

		public LmFloatingException(string message, Exception ex) : base(message, ex)
		{
		}
	}
}
