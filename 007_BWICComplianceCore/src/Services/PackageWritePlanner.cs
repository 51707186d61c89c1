using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Works out what writing the mapped packages would change, from what the model holds now and
    /// before anything is written, so the confirmation can say it.
    /// </summary>
    public static class PackageWritePlanner
    {
        /// <summary>
        /// The plan for <paramref name="instances"/>: a write for each mapped opening whose package
        /// parameter holds something else, and a count of those already right and those unmapped.
        /// </summary>
        /// <param name="instances">The openings as the model holds them now.</param>
        /// <param name="settings">The project's mappings, and the parameter they are written into.</param>
        public static PackageWritePlan Plan(IReadOnlyList<PackageInstance> instances, PackageMappingSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (string.IsNullOrWhiteSpace(settings.ParameterName))
            {
                throw new ArgumentException("The package mappings name no parameter to write the packages into.", nameof(settings));
            }

            string parameter = settings.ParameterName.Trim();
            var writes = new List<PackageWrite>();
            int alreadyCurrent = 0;
            int unmapped = 0;

            if (instances != null)
            {
                // An opening read twice is planned once; unique ids are exact.
                var seen = new HashSet<string>(StringComparer.Ordinal);
                foreach (PackageInstance instance in instances)
                {
                    if (instance == null || string.IsNullOrWhiteSpace(instance.Ref.UniqueId) || !seen.Add(instance.Ref.UniqueId))
                    {
                        continue;
                    }

                    string package = settings.PackageFor(instance.Ref.UniqueId);
                    if (package.Length == 0)
                    {
                        unmapped++;
                        continue;
                    }

                    // Compared exactly, as the writer compares before it sets, so a change of case
                    // alone is still written and never counted as already right.
                    if (string.Equals(instance.Current ?? string.Empty, package, StringComparison.Ordinal))
                    {
                        alreadyCurrent++;
                        continue;
                    }

                    writes.Add(new PackageWrite(instance.Ref, instance.FamilyName, parameter, package));
                }
            }

            return new PackageWritePlan(parameter, writes, alreadyCurrent, unmapped);
        }
    }
}
