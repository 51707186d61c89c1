using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BWICCompliance.Revit.Application
{
    /// <summary>
    /// What to do with one request the runtime could not satisfy.
    /// </summary>
    internal sealed class ResolutionDecision
    {
        private ResolutionDecision(string path, string reason)
        {
            Path = path;
            Reason = reason;
        }

        /// <summary>The assembly to load instead, or null to decline.</summary>
        public string Path { get; }

        /// <summary>Why this decision was reached; this is the log line, so write it for a person.</summary>
        public string Reason { get; }

        /// <summary>True if the runtime should be told which file to load.</summary>
        public bool ShouldLoad
        {
            // A Load decision always carries a path, so a non-null Path is the only test needed.
            get { return Path != null; }
        }

        public static ResolutionDecision Load(string path, string reason)
        {
            return new ResolutionDecision(path, reason);
        }

        public static ResolutionDecision Decline(string reason)
        {
            return new ResolutionDecision(null, reason);
        }
    }

    /// <summary>
    /// The decision behind <see cref="AddinAssemblyResolver"/>, with the Revit types pushed out.
    /// </summary>
    /// <remarks>
    /// Lives in its own class so it is testable without the Revit assemblies on the machine.
    /// </remarks>
    internal static class AssemblyResolution
    {
        /// <summary>
        /// Decides whether a request for an assembly that did not resolve may be redirected
        /// into this add-in's own folder.
        /// </summary>
        public static ResolutionDecision Decide(
            string folder,
            string requestingAssemblyLocation,
            string requestedFullName,
            Func<IEnumerable<string>> callers,
            Func<string, bool> fileExists)
        {
            // These two are called unconditionally, so null is rejected up front; the string
            // arguments may be null or blank and lead to a Decline instead.
            if (fileExists == null) throw new ArgumentNullException("fileExists");
            if (callers == null) throw new ArgumentNullException("callers");

            if (string.IsNullOrWhiteSpace(folder))
            {
                return ResolutionDecision.Decline("the add-in folder is not known");
            }

            var requestedName = SimpleName(requestedFullName);
            if (requestedName.Length == 0)
            {
                return ResolutionDecision.Decline("the requested name is unreadable");
            }

            // Satellite assemblies are never redirected.
            if (requestedName.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
            {
                return ResolutionDecision.Decline("resource assemblies are not redirected");
            }

            string basis;
            // A request is only redirected when it can be tied to this add-in, either by the
            // reported requester or by its code on the stack, so other add-ins' failed loads are
            // left alone.
            if (!string.IsNullOrWhiteSpace(requestingAssemblyLocation))
            {
                if (!IsInside(folder, requestingAssemblyLocation))
                {
                    return ResolutionDecision.Decline("the request came from outside the add-in folder");
                }
                basis = "requested by " + Path.GetFileName(requestingAssemblyLocation);
            }
            else
            {
                // No requesting assembly was reported: look for the add-in's own code on the
                // call stack instead.
                string owner = null;
                // The callers sequence is only enumerated when no requester was reported, and
                // scanning stops at the first match.
                foreach (var caller in callers())
                {
                    if (!string.IsNullOrWhiteSpace(caller) && IsInside(folder, caller))
                    {
                        owner = Path.GetFileName(caller);
                        break;
                    }
                }

                if (owner == null)
                {
                    return ResolutionDecision.Decline(
                        "the runtime named no requester and none of this add-in's code is on the call stack");
                }
                basis = "no requester named; " + owner + " is on the stack";
            }

            // The requested version is not compared: any file with the same simple name in the
            // folder is accepted, whatever version was asked for.
            var candidate = Path.Combine(folder, requestedName + ".dll");
            if (!fileExists(candidate))
            {
                return ResolutionDecision.Decline("no " + requestedName + ".dll sits beside the add-in");
            }

            return ResolutionDecision.Load(
                candidate,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} was requested as {1} ({2}); the copy in the add-in folder was used instead",
                    requestedName,
                    Version(requestedFullName) ?? "an unstated version",
                    basis));
        }

        /// <summary>The simple name of an assembly full name — everything before the first comma.</summary>
        public static string SimpleName(string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return string.Empty;
            }

            var comma = fullName.IndexOf(',');
            // A name with no comma is returned whole; surrounding spaces are trimmed either way.
            return (comma < 0 ? fullName : fullName.Substring(0, comma)).Trim();
        }

        /// <summary>The <c>Version</c> component of an assembly full name, or null.</summary>
        public static string Version(string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return null;
            }

            foreach (var part in fullName.Split(','))
            {
                var trimmed = part.Trim();
                if (trimmed.StartsWith("Version=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmed.Substring("Version=".Length);
                }
            }

            return null;
        }

        /// <summary>True if <paramref name="filePath"/> is a file directly in <paramref name="folder"/>.</summary>
        public static bool IsInside(string folder, string filePath)
        {
            string directory;
            try
            {
                // GetDirectoryName can throw on a path with invalid characters, which counts as
                // not inside.
                directory = Path.GetDirectoryName(filePath);
            }
            catch (ArgumentException)
            {
                return false;
            }

            if (string.IsNullOrEmpty(directory))
            {
                return false;
            }

            // Only the immediate directory is compared, so a file in a subfolder of the add-in
            // folder is not inside. The comparison ignores case and a trailing separator.
            return string.Equals(Normalise(directory), Normalise(folder), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalise(string path)
        {
            // Example: "C:/Addin/" and "C:\Addin" both normalise to "C:\Addin".
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
                       .TrimEnd(Path.DirectorySeparatorChar);
        }
    }
}
