using System;

namespace BWICCompliance.Core.Model.Library {
    /// <summary>
    /// How a shipped demo record is told apart from a real one: its name begins with the demo label.
    /// </summary>
    /// <remarks>
    /// The label is the one mark every demo manufacturer, product and system carries (see
    /// <c>DemoLibrary.DemoLabel</c>, whose text this repeats), so the flag follows the record through
    /// storage and export without a field of its own that a caller could forget to set.
    /// </remarks>
    internal static class DemoMark {
        /// <summary>The words a demo record's name starts with.</summary>
        internal const string Label = "DEMO DATA — NOT FOR CONSTRUCTION";

        /// <summary>True when <paramref name="name"/> starts with the demo label.</summary>
        internal static bool IsOn(string name) =>
            name != null && name.StartsWith(Label, StringComparison.Ordinal);
    }
}
