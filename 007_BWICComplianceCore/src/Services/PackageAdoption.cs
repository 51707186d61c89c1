using System;
using System.Collections.Generic;
using BWICCompliance.Core.Configuration;
using BWICCompliance.Core.Ports.Revit;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Folds the packages the model already carries into the project's mappings before the mapping
    /// window opens, so a package already on an opening is not offered to be written again.
    /// </summary>
    /// <remarks>
    /// The project's own mapping always wins: only an opening the project has not mapped takes the
    /// package the model gives it. One mapped differently is counted, not changed.
    /// </remarks>
    public static class PackageAdoption
    {
        /// <summary>
        /// Maps each unmapped opening in <paramref name="instances"/> whose package parameter holds a
        /// usable name to that package, in the spelling the project already uses for it.
        /// </summary>
        /// <param name="settings">The project's mappings; changed in place.</param>
        /// <param name="instances">The openings as the model holds them now.</param>
        public static PackageAdoptionResult Adopt(PackageMappingSettings settings, IReadOnlyList<PackageInstance> instances)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (instances == null || instances.Count == 0)
            {
                return PackageAdoptionResult.Nothing;
            }

            int adopted = 0;
            int disagreed = 0;
            foreach (PackageInstance instance in instances)
            {
                if (instance == null || string.IsNullOrWhiteSpace(instance.Ref.UniqueId))
                {
                    continue;
                }

                // An empty parameter, or a value no package could be called, says nothing to adopt.
                string held = (instance.Current ?? string.Empty).Trim();
                if (!PackageNames.IsUsable(held, out _))
                {
                    continue;
                }

                string mapped = settings.PackageFor(instance.Ref.UniqueId);
                if (mapped.Length == 0)
                {
                    settings.Assign(
                        instance.Ref.UniqueId,
                        PackageNames.Existing(held, settings.KnownPackages()),
                        instance.FamilyName,
                        instance.TypeName);
                    adopted++;
                }
                else if (!PackageNames.Comparer.Equals(mapped, held))
                {
                    disagreed++;
                }
            }

            return adopted == 0 && disagreed == 0
                ? PackageAdoptionResult.Nothing
                : new PackageAdoptionResult(adopted, disagreed);
        }
    }
}
