using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Revit.Application
{
    /// <summary>Loads this add-in's own assemblies from its folder, so a host's other copies never replace them.</summary>
    /// <remarks>
    /// <para>
    /// The application domain is shared by everything in the process, and Revit or another add-in that shares
    /// a dependency may load its own copy. Every request that can be satisfied from this add-in's folder is,
    /// and anything else is left for the runtime to report as it normally would.
    /// </para>
    /// <para>
    /// Every decision is logged through the application's logger; decisions made before the logger is linked
    /// are buffered and written once it is.
    /// </para>
    /// </remarks>
    internal static class AddinAssemblyResolver
    {
        /// <summary>Guards the folder, the lookup table and the logger hand-off.</summary>
        private static readonly object Gate = new object();

        /// <summary>Assemblies already loaded from the folder, keyed by short name so one load serves every request.</summary>
        private static readonly Dictionary<string, Assembly> Loaded =
            new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Native libraries already loaded from the folder, keyed by the name the imports give.</summary>
        private static readonly Dictionary<string, IntPtr> Natives = new Dictionary<string, IntPtr>(StringComparer.Ordinal);

        /// <summary>Decisions recorded before the logger is linked.</summary>
        private static readonly List<string> Pending = new List<string>();

        /// <summary>Short names already noted as left to the runtime, so each unsatisfiable request prints once.</summary>
        private static readonly HashSet<string> Noted =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The add-in folder, or <c>null</c> while nothing should be satisfied.</summary>
        private static string _folder;

        /// <summary>The application logger, once it exists.</summary>
        private static IAppLogger _logger;

        /// <summary>True once the handler is attached, so a second install attaches nothing.</summary>
        private static bool _installed;

        /// <summary>Attaches the handler and records which folder is trusted.</summary>
        /// <param name="folder">The add-in folder.</param>
        public static void Install(string folder)
        {
            // The folder and flag are set under the lock so two concurrent installs cannot both
            // attach the handler.
            lock (Gate)
            {
                if (_installed)
                {
                    return;
                }
                _folder = folder;
                _installed = true;
            }

            // The handler is attached outside the lock because attaching can raise resolution
            // events that would need the lock.
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
            // Never detached: a native library stays loaded for the process, and its imports can
            // still bind after shutdown (SQLite closes its pooled connections at process exit).
            AssemblyLoadContext.Default.ResolvingUnmanagedDll -= ResolveNative;
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += ResolveNative;
            // This line is buffered when no logger is linked yet and written later by ReportTo.
            Record("Assembly resolution for the add-in folder is in place: " + folder);
        }

        /// <summary>Links the application logger and writes every decision made before it existed.</summary>
        /// <param name="logger">The file logger, obtained from the container.</param>
        public static void ReportTo(IAppLogger logger)
        {
            List<string> earlier;
            lock (Gate)
            {
                _logger = logger;
                // The buffer is copied and cleared under the lock and written outside it, so
                // logging can itself trigger a resolve without deadlocking.
                earlier = new List<string>(Pending);
                Pending.Clear();
            }

            foreach (string line in earlier)
            {
                logger.Info(line);
            }
        }

        /// <summary>Detaches the handler and forgets what was loaded and noted.</summary>
        public static void Uninstall()
        {
            lock (Gate)
            {
                if (!_installed)
                {
                    return;
                }
                // The folder is left set, but with the handler detached, Resolve no longer runs to
                // use it.
                _installed = false;
                Loaded.Clear();
                Noted.Clear();
            }

            AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
        }

        /// <summary>Loads a native library that a package ships under the folder's runtimes/&lt;os&gt;-&lt;arch&gt;/native.</summary>
        /// <param name="requesting">The assembly whose import failed.</param>
        /// <param name="name">The library name as the import gives it.</param>
        /// <returns>The library's handle, or zero so the runtime reports the failure as it normally would.</returns>
        /// <remarks>The runtime looks there only for an application's own packages, never for an add-in's.</remarks>
        private static IntPtr ResolveNative(Assembly requesting, string name)
        {
            string folder;
            lock (Gate)
            {
                if (_folder == null)
                {
                    return IntPtr.Zero;
                }
                if (Natives.TryGetValue(name, out IntPtr loaded))
                {
                    return loaded;
                }
                folder = _folder;
            }

            string os = OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "osx" : "linux";
            string native = Path.Combine(folder, "runtimes",
                os + "-" + RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant(), "native");
            foreach (string file in new[] { name + ".dll", "lib" + name + ".so", "lib" + name + ".dylib" })
            {
                string path = Path.Combine(native, file);
                if (File.Exists(path) && NativeLibrary.TryLoad(path, out IntPtr handle))
                {
                    lock (Gate)
                    {
                        Natives[name] = handle;
                    }
                    Record("Native library loaded from the add-in folder: " + path + ".");
                    return handle;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>Satisfies a request from the add-in folder while leaving the rest of the process to its own copies.</summary>
        /// <param name="sender">The application domain.</param>
        /// <param name="args">The request.</param>
        /// <returns>The add-in's copy, or <c>null</c> so the runtime reports the failure as it normally would.</returns>
        /// <remarks>
        /// Fail-safe throughout: every path converts its own failure to <c>null</c>. Returning the already-loaded
        /// assembly lets one load serve every later request for the same name.
        /// </remarks>
        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string folder;
                lock (Gate)
                {
                    // A null folder means nothing has been installed, so every request is left to
                    // the runtime.
                    if (_folder == null)
                    {
                        return null;
                    }
                    folder = _folder;

                    string key = AssemblyResolution.SimpleName(args.Name);
                    // An empty simple name never matches the cache, so such a request always goes
                    // through Decide.
                    if (key.Length > 0 && Loaded.TryGetValue(key, out Assembly previouslyLoaded))
                    {
                        return previouslyLoaded;
                    }
                }

                // Decide runs outside the lock because checking files and walking the stack can
                // load assemblies and re-enter this handler.
                ResolutionDecision decision = AssemblyResolution.Decide(
                    folder,
                    LocationOf(args.RequestingAssembly),
                    args.Name,
                    CallerLocations,
                    File.Exists);

                // A refusal is recorded once per name: the same request recurs on every lookup thereafter.
                if (!decision.ShouldLoad)
                {
                    Note(AssemblyResolution.SimpleName(args.Name),
                        "Assembly NOT redirected: " + (args.Name ?? "an unnamed assembly") + " - " + decision.Reason + ".");
                    return null;
                }

                // LoadFrom runs outside the lock, and two threads may both load the same name; the
                // later one overwrites the cache entry.
                Assembly assembly = Assembly.LoadFrom(decision.Path);
                lock (Gate)
                {
                    Loaded[AssemblyResolution.SimpleName(args.Name)] = assembly;
                }

                Record("Assembly redirected: " + decision.Reason + " (" + (assembly.GetName().Version?.ToString() ?? "no version") + ").");
                return assembly;
            }
            catch (Exception ex)
            {
                Record(string.Format(CultureInfo.InvariantCulture,
                    "Assembly resolution for '{0}' failed and was left to the runtime: {1}",
                    args.Name ?? "an unnamed assembly", ex.Message));
                return null;
            }
        }

        /// <summary>The locations of the assemblies whose methods are on the resolving thread's stack, nearest first.</summary>
        private static IEnumerable<string> CallerLocations()
        {
            StackTrace trace;
            try
            {
                // The stack is captured without file information so that no symbol lookup is done
                // during resolution.
                trace = new StackTrace(false);
            }
            catch (Exception)
            {
                yield break;
            }

            for (int index = 0; index < trace.FrameCount; index++)
            {
                string location;
                try
                {
                    // Frames whose method or type cannot be read are skipped instead of ending the
                    // walk.
                    location = LocationOf(trace.GetFrame(index)?.GetMethod()?.DeclaringType?.Assembly);
                }
                catch (Exception)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(location))
                {
                    yield return location;
                }
            }
        }

        /// <summary>The path an assembly was loaded from, or <c>null</c> for a dynamic one.</summary>
        private static string LocationOf(Assembly assembly)
        {
            if (assembly == null)
            {
                return null;
            }

            try
            {
                // Dynamic assemblies have no file, and asking for their location can throw, so
                // both cases yield null.
                return assembly.IsDynamic ? null : assembly.Location;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>Records a refusal once per name.</summary>
        /// <param name="key">The simple name that was given up on.</param>
        /// <param name="line">The line that explains the outcome.</param>
        private static void Note(string key, string line)
        {
            lock (Gate)
            {
                // An empty key is always recorded, because it cannot be told apart from other
                // unnamed requests.
                if (key.Length > 0 && !Noted.Add(key))
                {
                    return;
                }
            }

            Record(line);
        }

        /// <summary>Records a decision, buffering it when the logger has not been linked yet.</summary>
        private static void Record(string line)
        {
            IAppLogger logger;
            lock (Gate)
            {
                logger = _logger;
                if (logger == null)
                {
                    // Lines written before ReportTo runs are kept in order and flushed once the
                    // logger is linked.
                    Pending.Add(line);
                    return;
                }
            }

            logger.Info(line);
        }
    }
}
