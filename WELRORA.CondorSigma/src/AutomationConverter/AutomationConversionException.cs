using System;
using System.Collections.Generic;

namespace AutomationConverter
{
    /// <summary>
    /// Thrown when an automation stored as database entries could not be converted without errors;
    /// errors lists them, one text per problem.
    /// </summary>
    public class AutomationConversionException : Exception
    {
        public List<string> errors { get; private set; }

        public AutomationConversionException(string message, List<string> errors)
            : base(message)
        {
            this.errors = errors;
        }
    }
}
