using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Services
{
    // What "Copy element IDs" puts on the clipboard, and what the sentence under the button says.
    public sealed class ElementIdCopy
    {
        private ElementIdCopy(string text, int copied, int inLinks, int beyondTheCap, IReadOnlyList<string> linkNames)
        {
            Text = text;
            Copied = copied;
            InLinks = inLinks;
            BeyondTheCap = beyondTheCap;
            LinkNames = linkNames;
        }

        /// <summary>
        /// Linked-model references are counted and their model names gathered, never copied,
        /// because their ids cannot be selected in the open model. Null references are dropped
        /// without being counted.
        /// </summary>
        public static ElementIdCopy Of(MaterialFinding finding)
        {
            if (finding == null || finding.ElementRefs.Count == 0)
            {
                return Nothing;
            }

            // Nine characters per reference is only a starting capacity for a typical id and its
            // comma; the builder grows past it.
            StringBuilder builder = new StringBuilder(finding.ElementRefs.Count * 9);
            List<string> names = new List<string>();
            // Link names are de-duplicated ignoring case, and the first spelling seen is the one
            // that is kept and listed.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int copied = 0;
            int inLinks = 0;

            foreach (MaterialElementRef reference in finding.ElementRefs)
            {
                if (reference == null)
                {
                    continue;
                }

                if (reference.IsLink)
                {
                    inLinks++;
                    if (reference.Model.Length > 0 && seen.Add(reference.Model))
                    {
                        names.Add(reference.Model);
                    }
                    continue;
                }

                // A comma goes before every id except the first copied one, so the text never
                // starts or ends with a separator even when links sit in between.
                if (copied > 0)
                {
                    builder.Append(',');
                }

                builder.Append(reference.Id.ToString(CultureInfo.InvariantCulture));
                copied++;
            }

            // BeyondTheCap comes from the finding as it stands and is not checked against the refs
            // here.
            return new ElementIdCopy(builder.ToString(), copied, inLinks, finding.ElementsBeyondTheCap, names);
        }

        public static ElementIdCopy Nothing { get; } = new ElementIdCopy(string.Empty, 0, 0, 0, Array.Empty<string>());

        // The ids that made it onto the clipboard, comma separated, ready to paste into the Revit
        // Select by ID box.
        public string Text { get; }

        // Ids copied, for the button's label.
        public int Copied { get; }

        // Elements the row names that are in a linked model. There is no id a document can copy
        // them by, so they are counted here rather than silently skipped.
        public int InLinks { get; }

        // Elements the register counted beyond those it records an id for.
        public int BeyondTheCap { get; }

        /// <summary>
        /// Distinct linked-model names in the order they were first seen. This list is empty when
        /// the links carry no model name.
        /// </summary>
        public IReadOnlyList<string> LinkNames { get; }

        /// <summary>
        /// Only copied ids count; a row that is entirely in links has nothing to paste.
        /// </summary>
        public bool HasAnything
        {
            get { return Copied > 0; }
        }

        // The sentence under the button. An honest one when nothing came out at all, and never one
        // that implies a complete selection when part of the answer is in a linked model.
        public string Message
        {
            get
            {
                if (Copied == 0 && InLinks == 0)
                {
                    return "This row carries no element id. Scan again to record which elements each material name is on.";
                }

                StringBuilder builder = new StringBuilder(220);

                // Every element is in a link: the message says why the clipboard is empty instead
                // of reporting "0 element ids copied".
                if (Copied == 0)
                {
                    builder.Append("Nothing was copied: ")
                        .Append(Counted(InLinks, "element is", "elements are"))
                        .Append(" in ").Append(Where()).Append(", and Select by ID only finds elements in the model you have open.");
                    return builder.ToString();
                }

                builder.Append(Counted(Copied, "element id", "element ids"))
                    .Append(" copied. Paste into Revit: Manage → Inquiry → Select by ID.");

                if (InLinks > 0)
                {
                    builder.Append(' ').Append(Counted(InLinks, "more is", "more are"))
                        .Append(" in ").Append(Where()).Append(" and cannot be selected from here.");
                }

                if (BeyondTheCap > 0)
                {
                    // The cap in this sentence is the register's own limit, MaterialFinding.ElementCap.
                    builder.Append(' ').Append(BeyondTheCap.ToString(CultureInfo.InvariantCulture))
                        .Append(" further element(s) carry this name and were not recorded: the list stops at ")
                        .Append(MaterialFinding.ElementCap.ToString(CultureInfo.InvariantCulture)).Append('.');
                }

                return builder.ToString();
            }
        }

        private string Where()
        {
            if (LinkNames.Count == 0)
            {
                return "a linked model";
            }

            return LinkNames.Count == 1
                ? "the link '" + LinkNames[0] + "'"
                : "linked models (" + string.Join(", ", LinkNames) + ")";
        }

        private static string Counted(int howMany, string one, string many)
        {
            return howMany.ToString(CultureInfo.InvariantCulture) + " " + (howMany == 1 ? one : many);
        }
    }
}
