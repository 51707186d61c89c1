using System;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One thing wrong with a library record: an error stops it being approved or stored, a warning
    /// travels with it for a reviewer to weigh.
    /// </summary>
    public sealed class ValidationProblem
    {
        private ValidationProblem(bool isError, string? field, string message)
        {
            IsError = isError;
            Field = field ?? string.Empty;
            Message = message ?? throw new ArgumentNullException(nameof(message));
        }

        /// <summary>True for a problem that refuses the record; false for a warning.</summary>
        public bool IsError { get; }

        /// <summary>The part of the record the problem is about, such as "evidence". Empty when it is about the whole record.</summary>
        public string Field { get; }

        /// <summary>What is wrong, stated for the person who has to fix it.</summary>
        public string Message { get; }

        /// <summary>A problem that refuses the record.</summary>
        public static ValidationProblem Error(string? field, string message)
        {
            return new ValidationProblem(true, field, message);
        }

        /// <summary>A problem the record is kept with.</summary>
        public static ValidationProblem Warning(string? field, string message)
        {
            return new ValidationProblem(false, field, message);
        }

        public override string ToString()
        {
            // The field leads when there is one, so a list of problems reads by where they are.
            string kind = IsError ? "Error" : "Warning";
            return Field.Length == 0
                ? kind + ": " + Message
                : kind + " (" + Field + "): " + Message;
        }
    }
}
