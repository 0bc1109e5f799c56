/*
 * Exception with a fixed message asking the user to wait before reconnecting.
 */
using System;

namespace Common.Exceptions
{
    public class RapidClicksNotAcceptableException : Exception
    {
        public RapidClicksNotAcceptableException() : base("Please wait a few seconds before connecting again.")
        {
        }
    }
}
