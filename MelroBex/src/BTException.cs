/*
 * Exception that carries a numeric error code and a native backtrace string along with its
 * message.
 */
using System;

namespace MelroBex
{
    public class BTException : Exception
    {
        public readonly string nativeDump;

        public BTException(string message, int errorCode, string backtrace)
            : base(message)
        {
            ErrorCode = errorCode;
            nativeDump = backtrace;
        }

        public int ErrorCode { get; }
    }
}
