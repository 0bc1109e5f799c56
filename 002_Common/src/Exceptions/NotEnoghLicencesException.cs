/*
 * Exception with a fixed message that tells the user to contact their administrator.
 */
using System;

namespace Common.Exceptions
{
    public class NotEnoghLicencesException : Exception
    {
        public NotEnoghLicencesException() : base("There are not enough licences to start the session. Please contact your administrator.")
        {
        }
    }
}
