using System;
using System.Collections.Generic;
using System.Text;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// How a material name is read: which parameter values are names at all, and the form of a name
    /// that the classification rules are matched against.
    /// </summary>
    /// <remarks>
    /// A name as the model spells it is kept for display and for the exact matching a recorded
    /// mapping uses. The identified form only removes what the authoring tool adds to a name on its
    /// own, so "Cast_Iron (1)" is read the way "Cast Iron" is.
    /// </remarks>
    public static class MaterialNaming
    {
        /// <summary>
        /// The values of the parameters a project names as holding materials, in the order the
        /// parameters are listed, each once. Blank values, Revit's own placeholders such as
        /// "&lt;By Category&gt;", and bare numbers (an element id that named no material) are not names.
        /// </summary>
        /// <param name="parameterNames">The parameters to read, in order. Null reads nothing.</param>
        /// <param name="parameters">The element's parameter values by name. Null reads nothing.</param>
        public static IReadOnlyList<string> FromParameters(
            IReadOnlyList<string>? parameterNames,
            IReadOnlyDictionary<string, string>? parameters)
        {
            var names = new List<string>();
            if (parameterNames == null || parameters == null || parameters.Count == 0)
            {
                return names;
            }

            foreach (string parameterName in parameterNames)
            {
                if (string.IsNullOrWhiteSpace(parameterName))
                {
                    continue;
                }

                string? value = Lookup(parameters, parameterName.Trim());
                if (!IsName(value))
                {
                    continue;
                }

                string trimmed = value!.Trim();
                // Two parameters holding the same name give it once, in its first spelling.
                if (!names.Exists(n => string.Equals(n, trimmed, StringComparison.OrdinalIgnoreCase)))
                {
                    names.Add(trimmed);
                }
            }

            return names;
        }

        /// <summary>
        /// The name with what the authoring tool adds on its own taken away: underscores read as
        /// spaces, runs of spaces closed up, and a copy counter such as "(1)" or "(2)" at the end
        /// dropped. Null gives an empty string.
        /// </summary>
        public static string Identify(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            var builder = new StringBuilder(name.Length);
            bool space = false;
            foreach (char c in name.Trim())
            {
                bool separator = c == '_' || char.IsWhiteSpace(c);
                if (separator)
                {
                    space = builder.Length > 0;
                    continue;
                }

                if (space)
                {
                    builder.Append(' ');
                    space = false;
                }

                builder.Append(c);
            }

            string collapsed = builder.ToString();
            string stripped = WithoutCopyCounter(collapsed);
            // A name that is nothing but a counter keeps it, so it is never identified as nothing.
            return stripped.Length == 0 ? collapsed : stripped;
        }

        /// <summary>
        /// Whether a parameter value can be a material name at all.
        /// </summary>
        public static bool IsName(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            string trimmed = value.Trim();
            // "<By Category>", "<By Host>" and the like are what Revit shows where no material is set.
            if (trimmed.StartsWith("<", StringComparison.Ordinal) && trimmed.EndsWith(">", StringComparison.Ordinal))
            {
                return false;
            }

            // A bare number is an element id that resolved to no material, or no name at all.
            foreach (char c in trimmed)
            {
                if (!char.IsDigit(c) && c != '-')
                {
                    return true;
                }
            }

            return false;
        }

        private static string? Lookup(IReadOnlyDictionary<string, string> parameters, string name)
        {
            if (parameters.TryGetValue(name, out string value))
            {
                return value;
            }

            // The reader's dictionary ignores case already; one that does not is searched by hand.
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }

            return null;
        }

        private static string WithoutCopyCounter(string name)
        {
            // Only digits in brackets at the very end are a counter: "Pipe (PVC)" keeps its words.
            if (name.Length < 3 || name[name.Length - 1] != ')')
            {
                return name;
            }

            int open = name.LastIndexOf('(');
            if (open < 0 || open == name.Length - 2)
            {
                return name;
            }

            for (int i = open + 1; i < name.Length - 1; i++)
            {
                if (!char.IsDigit(name[i]))
                {
                    return name;
                }
            }

            return name.Substring(0, open).TrimEnd();
        }
    }
}
