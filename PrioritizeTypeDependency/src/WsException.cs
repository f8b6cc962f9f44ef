/*
 * Exception type adding nothing beyond the message passed to Exception.
 */
using System;

namespace PrioritizeTypeDependency
{
    public class WsException : Exception
    {
        public WsException(string message) : base(message)
        {
        }
    }
}
