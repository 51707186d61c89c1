using System;
using System.Collections.Generic;
using System.IO;
using BWICCompliance.Core.Model.Rules;
using BWICCompliance.Core.Ports.Platform;
using BWICCompliance.Core.Ports.Rules;

namespace BWICCompliance.Rules.Serialisation
{
    /// <summary>
    /// Loads every <c>.json</c> file in a folder as a ruleset and hands the model the
    /// one it asks for. A ruleset file is a small document and a defective one is a common
    /// situation, so it has to fail with a reason rather than take the others down with it.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>A bad file beside a good one is a per-file failure.</b> The constructor walks the
    /// folder, reads each file on its own and keeps the rulesets that were well formed.
    /// Every file's outcome — loaded, refused, or not read at all — is kept as a
    /// <see cref="RulesetDescriptor"/> so the screen can say what was wrong with it and where
    /// that file was, instead of the project simply having no rulesets. A folder where every
    /// file is defective yields a provider with none, which is the correct state and is not
    /// an exception: it is a project waiting to have a ruleset added.
    /// </para>
    /// <para>
    /// <b>What is refused.</b> A file the reader cannot parse, a derived ruleset whose parent
    /// is not loaded, and a derived ruleset that <i>loosens</i> its parent.
    /// </para>
    /// <para>
    /// <b>The version, and which one wins.</b> <see cref="Get"/> with a version names one
    /// exactly; without one it gets the highest version loaded for that id. Ordering is a
    /// dotted-number comparison rather than a string one, because <c>1.10.0</c> sorting below
    /// <c>1.9.0</c> would pick the older ruleset.
    /// </para>
    /// <para>
    /// <b>No logging without a logger.</b> The constructor requires a logger before it will
    /// run, and every malformed file and every derived ruleset refused for loosening is
    /// reported through <see cref="IAppLogger"/>.
    /// </para>
    /// </remarks>
    public sealed class JsonRulesetProvider : IRulesetProvider
    {
        private readonly IAppLogger _logger;
        private readonly Dictionary<string, Loaded> _rulesets = new Dictionary<string, Loaded>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// One entry per file the constructor looked at.
        /// A file that refused to load is here too — with what was wrong with it — because
        /// "where did my ruleset go" is a question this screen has to be able to answer, and
        /// an answer that only exists as counts is not one.
        /// </summary>
        private readonly List<RulesetDescriptor> _descriptors = new List<RulesetDescriptor>();

        public JsonRulesetProvider(string directory, IAppLogger logger)
        {
            // A logger whose ForScope returns null is refused the same way as a null logger, so
            // _logger is never null past this point.
            var scoped = logger != null ? logger.ForScope(nameof(JsonRulesetProvider)) : null;
            if (scoped == null) { throw new ArgumentNullException(nameof(logger)); }
            _logger = scoped;

            // A missing or blank folder leaves both the rulesets and the descriptors empty. Only
            // the warning records it, and Get will then throw for every id.
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                _logger.Warn("No ruleset folder at '" + directory + "'. Compliance checking cannot run until at least one ruleset is available.");
                return;
            }

            var loaded = new List<(string File, Ruleset Ruleset)>();
            // The search pattern is not recursive, so rulesets in subfolders are never loaded.
            var files = new List<string>(Directory.GetFiles(directory, "*.json"));
            // Order also decides duplicates. Two files with the same id@version (case-insensitive)
            // both load, and the later one in ordinal order replaces the earlier in _rulesets.
            files.Sort(StringComparer.Ordinal);     // deterministic, so two starts find the same file

            foreach (var file in files)
            {
                Ruleset ruleset;
                try
                {
                    // Only format and I/O failures are turned into per-file problems. Any other
                    // exception escapes and the whole constructor fails.
                    ruleset = RulesetReader.Read(File.ReadAllText(file), Path.GetFileName(file));
                }
                catch (RulesetFormatException malformed)
                {
                    // A null ruleset makes Record fall back to the file name for the identity.
                    Record(file, null, malformed.Problem);
                    _logger.Error(malformed.Message);
                    continue;
                }
                catch (Exception read) when (read is IOException || read is UnauthorizedAccessException)
                {
                    Record(file, null, read.Message);
                    _logger.Error("'" + file + "' could not be read.", read);
                    continue;
                }

                loaded.Add((file, ruleset));
            }

            // Register first, then police the inheritance — because inheritance can be forward.
            // A derived ruleset can sort ahead of its parent, so judging it as it arrives would
            // refuse it not because it loosens anything but because the ruleset it names has not
            // been seen yet, which is an artefact of folder ordering rather than a finding about
            // the ruleset. So: build the whole set, and only then check what the survivors
            // inherit from.
            foreach (var (file, ruleset) in loaded)
            {
                _rulesets[Key(ruleset.RulesetId, ruleset.Version)] = new Loaded(ruleset, file);
            }

            // Refusing one ruleset can leave another without its parent, so repeat until nothing changes.
            var refused = new Dictionary<string, string>(StringComparer.Ordinal);
            // This always ends. Each extra pass happens only because a file was newly refused, and
            // a refused file is skipped afterwards.
            for (var changed = true; changed;)
            {
                changed = false;
                foreach (var (file, ruleset) in loaded)
                {
                    if (refused.ContainsKey(file))
                    {
                        continue;
                    }

                    // A ruleset that passed an earlier pass is checked again, because its parent
                    // may since have been removed.
                    var refusal = CheckInheritance(ruleset);
                    if (refusal != null)
                    {
                        // The removal takes effect at once, so a child later in this same pass
                        // already sees its parent as missing.
                        _rulesets.Remove(Key(ruleset.RulesetId, ruleset.Version));
                        refused[file] = refusal;
                        changed = true;
                        _logger.Error("'" + Path.GetFileName(file) + "' was refused: " + refusal);
                    }
                }
            }

            // Descriptors for unreadable files were added in the first loop, so they come before
            // every parsed file, loaded or refused.
            foreach (var (file, ruleset) in loaded)
            {
                Record(file, ruleset, refused.TryGetValue(file, out var problem) ? problem : null);
            }

            // This counts distinct id@version entries, which can be fewer than the files that
            // parsed.
            _logger.Info($"{_rulesets.Count} ruleset(s) loaded from '{directory}'.");
        }

        public Ruleset Get(string rulesetId, string version = null)
        {
            if (string.IsNullOrWhiteSpace(rulesetId)) { throw new ArgumentException("A ruleset id is required.", nameof(rulesetId)); }

            if (!string.IsNullOrWhiteSpace(version))
            {
                // Ids and versions are matched without regard to case, as the dictionary key is.
                if (_rulesets.TryGetValue(Key(rulesetId, version), out var exact) && exact != null)
                {
                    return exact.Ruleset;
                }

                // An unknown version is an error rather than a null, and the message lists what is
                // loaded.
                throw new InvalidOperationException(
                    "Ruleset '" + rulesetId + "@" + version + "' is not available. " + Available());
            }

            // Entries sharing an id have keys that differ even ignoring case, so Compare never
            // returns zero between them. The winner therefore does not depend on dictionary order.
            Loaded chosen = null;
            foreach (var item in _rulesets)
            {
                if (!string.Equals(item.Value.Ruleset.RulesetId, rulesetId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (chosen == null || Compare(item.Value.Ruleset.Version, chosen.Ruleset.Version) > 0)
                {
                    chosen = item.Value;
                }
            }

            if (chosen == null)
            {
                throw new InvalidOperationException("No ruleset '" + rulesetId + "' is available. " + Available());
            }

            return chosen.Ruleset;
        }

        /// <summary>
        /// This includes refused and unreadable files, not only the ones Get can return.
        /// </summary>
        public IReadOnlyList<RulesetDescriptor> List() => _descriptors;

        /// <inheritdoc/>
        public string HashOf(Ruleset ruleset) => RulesetHasher.Compute(ruleset);

        /// <summary>
        /// Returns why the ruleset must be refused, or <c>null</c> when it may be loaded.
        /// A derived ruleset must extend a loaded parent and must not be looser than it.
        /// </summary>
        private string CheckInheritance(Ruleset ruleset)
        {
            if (ruleset.ExtendsId == null)
            {
                return null;
            }

            // A missing ExtendsVersion becomes the key "id@". That matches only a ruleset with an
            // empty version, never the highest one loaded.
            if (!_rulesets.TryGetValue(Key(ruleset.ExtendsId, ruleset.ExtendsVersion ?? string.Empty), out var parent) || parent == null)
            {
                return "It extends '" + ruleset.ExtendsId + "@" + ruleset.ExtendsVersion + "', which is not available. "
                     + "A derived ruleset cannot be evaluated without the one it derives from.";
            }

            // Only the direct parent is compared. A chain stays within its root because every link
            // is checked, and a refused link drops its children on the next pass.
            var loosenings = RulesetInheritance.FindLoosenings(parent.Ruleset, ruleset);
            if (loosenings.Count == 0)
            {
                return null;
            }

            // Each finding is a full sentence, so they are joined with a single space.
            return "It loosens the ruleset it extends. " + string.Join(" ", loosenings);
        }

        /// <summary>
        /// Keeps <paramref name="ruleset"/> alongside the file it came from. The identity is
        /// filled in from the file name when none could be read, so a file that failed to
        /// load still appears as itself rather than as a blank row.
        /// </summary>
        private void Record(string file, Ruleset ruleset, string problem)
            => _descriptors.Add(new RulesetDescriptor(
                ruleset?.RulesetId ?? Path.GetFileNameWithoutExtension(file),
                ruleset?.Version ?? "?",
                ruleset?.Title ?? "(did not load)",
                ruleset == null ? string.Empty : RulesetHasher.Compute(ruleset),
                Path.GetFileName(file),
                problem == null,
                problem));

        private string Available()
        {
            if (_rulesets.Count == 0)
            {
                // When every file failed, this sentence replaces an empty "Available:" list.
                return "No ruleset loaded successfully.";
            }

            var refs = new List<string>(_rulesets.Count);
            foreach (var item in _rulesets.Values)
            {
                refs.Add(item.Ruleset.Reference);
            }

            // Sorted so the same set of rulesets always produces the same message.
            refs.Sort(StringComparer.Ordinal);
            return "Available: " + string.Join(", ", refs) + ".";
        }

        private static string Key(string id, string version) => id + "@" + version;

        /// <summary>
        /// Compares two version strings part by part as numbers — <c>1.10.0 &gt; 1.9.0</c> —
        /// where a part that is not a number counts as zero, and falls back to ordinal
        /// comparison when every part is equal, so the order is always deterministic.
        /// </summary>
        private static int Compare(string left, string right)
        {
            // For example, "1.2-beta" splits into "1" and "2-beta". The second part does not
            // parse, so the version ranks as 1.0. A part too large for an int also counts as 0.
            var a = left.Split('.');
            var b = right.Split('.');

            for (int i = 0, n = Math.Max(a.Length, b.Length); i < n; i++)
            {
                var x = Part(a, i);
                var y = Part(b, i);
                if (x != y)
                {
                    return x.CompareTo(y);
                }
            }

            // For example, "1.2" and "1.2.0" tie on numbers; ordinally "1.2" is smaller, so 1.2.0
            // wins.
            return string.Compare(left, right, StringComparison.Ordinal);
        }

        private static int Part(string[] parts, int index)
            => index < parts.Length && int.TryParse(parts[index], out var value) ? value : 0;

        private sealed class Loaded
        {
            public Loaded(Ruleset ruleset, string file) { Ruleset = ruleset; File = file; }
            public Ruleset Ruleset { get; }
            public string File { get; }
        }
    }
}
