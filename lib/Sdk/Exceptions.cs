// The API exceptions the SDK throws for error answers of the Figurator REST API.
using System;

namespace Dpab.Figurator.Libs.Sdk.Features.Api.Exceptions
{
    /// <summary>The API refused the request's data (400, 409, 422); Message is the API's reason.</summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }

    /// <summary>The API has no such resource (404).</summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
