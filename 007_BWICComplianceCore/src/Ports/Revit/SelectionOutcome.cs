using System;

namespace BWICCompliance.Core.Ports.Revit
{
    /// <summary>
    /// How far showing an element in the model got: selected and in view, only in view, or not at all.
    /// </summary>
    public sealed class SelectionOutcome
    {
        private static readonly SelectionOutcome ShownOutcome = new SelectionOutcome(string.Empty);

        private SelectionOutcome(string message)
        {
            Message = message ?? string.Empty;
        }

        /// <summary>What to tell the person; empty when the element was simply shown.</summary>
        public string Message { get; }

        /// <summary>The element is selected and in view.</summary>
        public static SelectionOutcome Shown()
        {
            return ShownOutcome;
        }

        /// <summary>The view moved to the element, which could not be selected; <paramref name="message"/> says why.</summary>
        public static SelectionOutcome ZoomedOnly(string message)
        {
            return new SelectionOutcome(Required(message));
        }

        /// <summary>The element could not be shown; <paramref name="message"/> says why.</summary>
        public static SelectionOutcome Failed(string message)
        {
            return new SelectionOutcome(Required(message));
        }

        private static string Required(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentException("An outcome short of shown has to say why.", nameof(message));
            }

            return message;
        }
    }
}
