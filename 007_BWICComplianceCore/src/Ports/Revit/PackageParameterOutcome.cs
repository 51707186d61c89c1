using System;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// What creating or extending the package parameter came to, in words for the person.
    /// </summary>
    public sealed class PackageParameterOutcome
    {
        private PackageParameterOutcome(bool succeeded, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("An outcome has to say what happened.", nameof(message));
            }

            Succeeded = succeeded;
            Message = message;
        }

        /// <summary>Whether the parameter now exists on the openings' categories.</summary>
        public bool Succeeded { get; }

        /// <summary>What was done, or why nothing was.</summary>
        public string Message { get; }

        /// <summary>The parameter was created.</summary>
        public static PackageParameterOutcome WasCreated(string message)
        {
            return new PackageParameterOutcome(true, message);
        }

        /// <summary>The parameter existed and now covers more categories.</summary>
        public static PackageParameterOutcome WasExtended(string message)
        {
            return new PackageParameterOutcome(true, message);
        }

        /// <summary>Nothing was changed; <paramref name="message"/> says why.</summary>
        public static PackageParameterOutcome Refused(string message)
        {
            return new PackageParameterOutcome(false, message);
        }
    }
}
