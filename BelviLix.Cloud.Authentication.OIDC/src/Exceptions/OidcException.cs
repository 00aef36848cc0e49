/*
 * Raised for failed token requests and failed discovery requests, carrying the server's response
 * body.
 */
using System;

namespace BelviLix.Cloud.Authentication.OIDC.Exceptions
{
    public class OidcException : Exception
    {
        public OidcException(string message) : base(message)
        {
        }
    }
}
