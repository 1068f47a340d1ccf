/*
 * Exception for floating-license errors, carrying either a message alone or a message plus the
 * inner exception that caused it.
 */
namespace BriteVel.Common
{
    using System;


    public class LmFloatingException : ApplicationException
    {
   
        public LmFloatingException(string message) : base(message)
        {
        }

        public LmFloatingException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
