using System;
using System.Collections.Generic;
using BWICCompliance.Core.Model.Values;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The Revit categories the clash scan enumerates and what each one is — the single source for the
    /// checklist's coverage statement (REQ-152) and for classifying a clashing element without asking
    /// it.
    /// </summary>
    /// <remarks>
    /// The categories that are not scanned are listed beside the scanned ones, so the coverage statement
    /// is the complement of the scan.
    /// </remarks>
    public static class CategoryCatalogue
    {
        /// <summary>
        /// Every category the clash scan enumerates, in the labels Revit gives them.
        /// </summary>
        private static readonly string[] Searched =
        {
            "OST_PipeCurves", "OST_FlexPipeCurves", "OST_DuctCurves", "OST_FlexDuctCurves",
            "OST_CableTray", "OST_Conduit",
            "OST_PipeFitting", "OST_DuctFitting", "OST_PipeAccessory", "OST_DuctAccessory",
            "OST_CableTrayFitting", "OST_ConduitFitting", "OST_DuctTerminal",
            "OST_FabricationPipework", "OST_FabricationDuctwork", "OST_FabricationContainment",
            "OST_PipeInsulations", "OST_DuctInsulations",
            "OST_ElectricalCircuit", "OST_Wire"
        };

        /// <summary>
        /// Revit categories that can hold a service passing through a wall or floor but that the clash scan
        /// does <b>not</b> enumerate. There is deliberately no reading for any of them.
        /// </summary>
        private static readonly string[] AlsoPossible =
        {
            "OST_MechanicalEquipment", "OST_MechanicalControlDevices", "OST_SpecialityEquipment",
            "OST_ElectricalEquipment", "OST_ElectricalFixtures", "OST_LightingDevices",
            "OST_DataDevices", "OST_CommunicationDevices", "OST_FireAlarmDevices", "OST_SecurityDevices",
            "OST_NurseCallDevices", "OST_TelephoneDevices",
            "OST_PlumbingFixtures", "OST_Sprinklers", "OST_GenericModel"
        };

        /// <summary>
        /// Words for the categories a document uses and for the categories that can hold a service but
        /// are not scanned. A category with no words renders as its label.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "OST_PipeCurves", "Pipes" }, { "OST_FlexPipeCurves", "Flex Pipes" },
            { "OST_DuctCurves", "Ducts" }, { "OST_FlexDuctCurves", "Flex Ducts" },
            { "OST_CableTray", "Cable Trays" }, { "OST_Conduit", "Conduits" },
            { "OST_PipeFitting", "Pipe Fittings" }, { "OST_DuctFitting", "Duct Fittings" },
            { "OST_PipeAccessory", "Pipe Accessories" }, { "OST_DuctAccessory", "Duct Accessories" },
            { "OST_CableTrayFitting", "Cable Tray Fittings" }, { "OST_ConduitFitting", "Conduit Fittings" },
            { "OST_DuctTerminal", "Air Terminals" },
            { "OST_FabricationPipework", "Fabrication Pipework" },
            { "OST_FabricationDuctwork", "Fabrication Ductwork" },
            { "OST_FabricationContainment", "Fabrication Containment" },
            { "OST_PipeInsulations", "Pipe Insulations" }, { "OST_DuctInsulations", "Duct Insulations" },
            { "OST_ElectricalCircuit", "Electrical Circuits" }, { "OST_Wire", "Wires" },
            { "OST_MechanicalEquipment", "Mechanical Equipment" },
            { "OST_MechanicalControlDevices", "Mechanical Control Devices" },
            { "OST_SpecialityEquipment", "Specialty Equipment" },
            { "OST_ElectricalEquipment", "Electrical Equipment" },
            { "OST_ElectricalFixtures", "Electrical Fixtures" },
            { "OST_LightingDevices", "Lighting Devices" },
            { "OST_DataDevices", "Data Devices" },
            { "OST_CommunicationDevices", "Communication Devices" },
            { "OST_FireAlarmDevices", "Fire Alarm Devices" },
            { "OST_SecurityDevices", "Security Devices" },
            { "OST_NurseCallDevices", "Nurse Call Devices" },
            { "OST_TelephoneDevices", "Telephone Devices" },
            { "OST_PlumbingFixtures", "Plumbing Fixtures" },
            { "OST_Sprinklers", "Sprinklers" },
            { "OST_GenericModel", "Generic Models" }
        };

        /// <summary>The categories a clash scan enumerates, as labels Revit accepts.</summary>
        public static IReadOnlyList<string> SearchedByDefault
        {
            // The backing array itself is returned; a caller that casts it back to string[] could
            // change what the scan enumerates.
            get { return Searched; }
        }

        /// <summary>
        /// Every category a service can really ride in: the searched set followed by the ones that can
        /// hold a service but are not scanned.
        /// </summary>
        public static IReadOnlyList<string> CouldHoldAService
        {
            // A new list is built on every read, so a caller may modify the result without
            // touching the catalogue.
            get
            {
                var both = new List<string>(Searched.Length + AlsoPossible.Length);
                // Searched categories come first, so a coverage list keeps the scan's own order
                // before the unscanned ones.
                both.AddRange(Searched);
                both.AddRange(AlsoPossible);
                return both;
            }
        }

        /// <summary>
        /// The categories in <see cref="CouldHoldAService"/> that <paramref name="searched"/> does not
        /// cover — the sentence's complement, computed from the same lists the scan enumerates from so
        /// that enumerating a category and saying it was not cannot both be authored.
        /// </summary>
        public static IReadOnlyList<string> NotSearchedAmong(IEnumerable<string> searched)
        {
            // Case-insensitive and trimmed, matching Names, so " ost_conduit " still counts as
            // covered.
            var covered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (searched != null)
            {
                foreach (var name in searched)
                {
                    // Blank names are ignored, so a null or empty input leaves every category
                    // reported as not searched.
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        covered.Add(name.Trim());
                    }
                }
            }

            var notCovered = new List<string>();
            // Only catalogue categories can appear in the result. A searched name outside both
            // lists is silently absent from it.
            foreach (var name in CouldHoldAService)
            {
                // Categories the caller searched beyond the defaults drop out of the complement
                // too, because the covered set is built from the argument, not from Searched.
                if (!covered.Contains(name))
                {
                    notCovered.Add(name);
                }
            }
            return notCovered;
        }

        /// <summary>
        /// What a category is taken as; an unrecognised one reads as nothing with no confidence.
        /// Insulation reads as <see cref="ServiceType.GenericMep"/> at low confidence because it is
        /// only wrapped around a service; fabrication parts and air terminals read at medium
        /// confidence (REQ-252).
        /// </summary>
        public static CategoryReading Read(string builtInCategory)
        {
            // This match is exact and case-sensitive after trimming, unlike Words and
            // NotSearchedAmong, so "ost_pipecurves" reads as Nothing.
            switch (Trimmed(builtInCategory))
            {
                case "OST_PipeCurves":
                case "OST_FlexPipeCurves":
                case "OST_PipeFitting":
                case "OST_PipeAccessory":
                    return new CategoryReading(ServiceType.Pipe, ParseConfidence.High);
                // The three fabrication categories read one step below their hand-modelled
                // counterparts.
                case "OST_FabricationPipework":
                    return new CategoryReading(ServiceType.Pipe, ParseConfidence.Medium);

                case "OST_DuctCurves":
                case "OST_FlexDuctCurves":
                case "OST_DuctFitting":
                case "OST_DuctAccessory":
                    return new CategoryReading(ServiceType.Duct, ParseConfidence.High);
                case "OST_FabricationDuctwork":
                    return new CategoryReading(ServiceType.Duct, ParseConfidence.Medium);
                // An air terminal is read as a duct only at medium confidence.
                case "OST_DuctTerminal":
                    return new CategoryReading(ServiceType.Duct, ParseConfidence.Medium);

                case "OST_CableTray":
                case "OST_CableTrayFitting":
                    return new CategoryReading(ServiceType.CableTray, ParseConfidence.High);
                case "OST_FabricationContainment":
                    return new CategoryReading(ServiceType.CableTray, ParseConfidence.Medium);

                case "OST_ConduitFitting":
                case "OST_Conduit":
                    return new CategoryReading(ServiceType.Conduit, ParseConfidence.High);

                // Wires and circuits are both read as cable.
                case "OST_Wire":
                case "OST_ElectricalCircuit":
                    return new CategoryReading(ServiceType.Cable, ParseConfidence.High);

                // Insulation maps to GenericMep, not to Pipe or Duct, even though the category
                // name says which.
                case "OST_PipeInsulations":
                case "OST_DuctInsulations":
                    return new CategoryReading(ServiceType.GenericMep, ParseConfidence.Low);

                // Any category not listed here, including every one in AlsoPossible, reads as
                // Unknown with Failed confidence.
                default:
                    return CategoryReading.Nothing;
            }
        }

        /// <summary>
        /// The words for a built-in category name (REQ-144). A category with no words here is rendered as
        /// its label rather than refused: Revit owns the set, and a newer one would otherwise lose its
        /// entry until this table caught up.
        /// </summary>
        public static string Words(string builtInCategory)
        {
            var key = Trimmed(builtInCategory);
            // Null, empty and whitespace input all return an empty string rather than a label.
            if (key.Length == 0)
            {
                return string.Empty;
            }

            string words;
            // An unknown category comes back trimmed but otherwise as given, including its case.
            return Names.TryGetValue(key, out words) ? words : key;
        }

        private static string Trimmed(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? string.Empty : text.Trim();
        }
    }

    /// <summary>A category's reading: what it reports, and how legibly (REQ-252).</summary>
    public readonly struct CategoryReading
    {
        public CategoryReading(ServiceType type, ParseConfidence confidence)
        {
            Type = type;
            Confidence = confidence;
        }

        /// <summary>
        /// A new value is built on each read; it is the one reading IsEstablished reports as false.
        /// </summary>
        public static CategoryReading Nothing
        {
            get { return new CategoryReading(ServiceType.Unknown, ParseConfidence.Failed); }
        }

        public ServiceType Type { get; }

        public ParseConfidence Confidence { get; }

        /// <summary>Whether the category says anything at all.</summary>
        public bool IsEstablished
        {
            // Only the type decides, so a known type at Failed confidence would still count as
            // established.
            get { return Type != ServiceType.Unknown; }
        }
    }
}
