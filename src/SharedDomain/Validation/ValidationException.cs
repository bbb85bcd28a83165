/*
 * Exception that carries a list of validation errors; the constructor seeds the list with exactly
 * one error built from its optional arguments.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Core.SharedDomain.Validation
{
    public class ValidationException : Exception
    {
        public IList<ValidationError> ValidationErrors { get; set; }

        /// <summary>
        /// With no arguments the list still holds one error whose fields are all null; none of
        /// these values is passed to the base exception message.
        /// </summary>
        public ValidationException(string propertyName = null, string messageKey = null, string displayMessage = null)
        {
            ValidationErrors = new List<ValidationError>()
            {
                new ValidationError()
                {
                    MessageKey = messageKey,
                    PropertyName = propertyName,
                    DisplayMessage = displayMessage
                }
            };
        }
    }

    public class ValidationError
    {
        public string PropertyName { get; set; }
        public string MessageKey { get; set; }
        public string DisplayMessage { get; set; }
    }
}
