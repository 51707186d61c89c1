using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Model.Resolution {
    /// <summary>
    /// Which service categories can carry insulation as an element of its own, and which can carry
    /// none at all. Revit models insulation as a separate element only on pipes and ducts (and
    /// their fittings, accessories and flexible runs); cable carriers, conduits, wiring and air
    /// terminals cannot be insulated in the model, so the model states they are not. Every other
    /// category - a fabrication part, a family - is neither: what it says about insulation is read
    /// from the element itself.
    /// </summary>
    /// <remarks>Categories are built-in category names (OST_...), compared exactly after trimming.</remarks>
    public static class InsulationCapability {
        private static readonly HashSet<string> HeldAsASeparateElement = new HashSet<string>(StringComparer.Ordinal) {
            "OST_PipeCurves", "OST_FlexPipeCurves", "OST_PipeFitting", "OST_PipeAccessory",
            "OST_DuctCurves", "OST_FlexDuctCurves", "OST_DuctFitting", "OST_DuctAccessory",
        };

        private static readonly HashSet<string> Uninsulable = new HashSet<string>(StringComparer.Ordinal) {
            "OST_CableTray", "OST_CableTrayFitting", "OST_Conduit", "OST_ConduitFitting",
            "OST_Wire", "OST_ElectricalCircuit", "OST_DuctTerminal",
        };

        /// <summary>True when the model holds insulation on this category as an element of its own.</summary>
        public static bool IsHeldAsASeparateElement(string builtInCategory) {
            return HeldAsASeparateElement.Contains(Trimmed(builtInCategory));
        }

        /// <summary>True when the model cannot insulate this category at all, so it states none.</summary>
        public static bool CannotCarryAny(string builtInCategory) {
            return Uninsulable.Contains(Trimmed(builtInCategory));
        }

        private static string Trimmed(string text) {
            return string.IsNullOrWhiteSpace(text) ? string.Empty : text.Trim();
        }
    }
}
