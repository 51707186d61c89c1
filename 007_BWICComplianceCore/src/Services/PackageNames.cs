using System;
using System.Collections.Generic;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// The rules a package name follows, stated once so the mapping window, its counts and the saved
    /// mappings agree on which names are the same package.
    /// </summary>
    public static class PackageNames
    {
        /// <summary>
        /// How package names compare: ignoring case, so "Mechanical" and "mechanical" are one package,
        /// the same way the saved mappings list them.
        /// </summary>
        public static StringComparer Comparer { get; } = StringComparer.OrdinalIgnoreCase;

        /// <summary>
        /// Whether <paramref name="name"/> can be assigned as a package. When it cannot,
        /// <paramref name="problem"/> says why; otherwise it is null.
        /// </summary>
        public static bool IsUsable(string name, out string problem)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                problem = "Type the name of the package, or pick one already used.";
                return false;
            }

            // The name is written into a text parameter and shown in one schedule cell, so a line
            // break or other control character would split it where nobody can see.
            foreach (char c in name)
            {
                if (char.IsControl(c))
                {
                    problem = "A package name has to fit on one line.";
                    return false;
                }
            }

            problem = null;
            return true;
        }

        /// <summary>
        /// The name to assign: the spelling already in use when <paramref name="name"/> matches a
        /// known package, so retyping one in another case does not start a second package;
        /// otherwise the name as typed, trimmed.
        /// </summary>
        public static string Existing(string name, IEnumerable<string> known)
        {
            string typed = (name ?? string.Empty).Trim();
            if (known == null)
            {
                return typed;
            }

            foreach (string package in known)
            {
                if (package != null && Comparer.Equals(package.Trim(), typed))
                {
                    return package.Trim();
                }
            }

            return typed;
        }
    }
}
