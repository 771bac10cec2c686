/*
 * Builds one in-memory steel catalogue from JSON text: the embedded resource goes in first, then
 * the per-account file, and for a document its stored profile records, each through the same Add
 * pass that checks rows and indexes them. Rejected rows are written to Problems instead of
 * throwing, so a bad user row never stops the catalogue from loading. A process-wide active
 * catalogue is cached under a lock and rebuilt when the account file's write time changes.
 * Catalogues extended with a document's records are cached by their generated JSON and dropped
 * whenever the active one is rebuilt. Lookups use case-insensitive family keys and names compacted
 * through SteelNotation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EldaDor
{
    /// <summary>
    /// The steel catalogue: materials, grades, profile families, profiles and fasteners read from
    /// the embedded steel-catalog.json, with the per-account steel-profiles.json
    /// (%APPDATA%\ProjectEstimator) added on top.
    ///
    /// Each profile keeps its designation, area A [cm²], mass G [kg/m], surface AL [m²/m] and its
    /// dimensions; a missing mass is derived from the plate thickness or from the area.
    /// </summary>
    public sealed class SteelCatalog
    {
        /// <summary>
        /// Steel density in kg/m³, used wherever a mass is derived: with A in cm², A × ρ / 10000
        /// gives kg/m, and with t in mm, t × ρ / 1000 gives kg/m².
        /// </summary>
        public const double ReferenceDensity = 7850;
        public const string SchemaName = "pe-steel-catalog";
        public const string ResourceName = "EldaDor.Steel.steel-catalog.json";
        public const string UserFileName = "steel-profiles.json";

        /// <summary>
        /// Guards _default, _userFileTime and _withRecords, which every user of the catalogue in
        /// the process shares.
        /// </summary>
        private static readonly object _lock = new object();
        private static SteelCatalog _default;
        /// <summary>
        /// Write time of the account file when _default was built; DateTime.MinValue stands for a
        /// missing file, so creating or deleting the file also triggers a rebuild.
        /// </summary>
        private static DateTime _userFileTime = DateTime.MinValue;
        // Catalogues extended with a document's own profile records, keyed by the records' JSON.
        private static readonly Dictionary<string, SteelCatalog> _withRecords =
            new Dictionary<string, SteelCatalog>(StringComparer.Ordinal);

        /// <summary>
        /// Family ids are matched case-insensitively, so 'hea' and 'HEA' are one family and the
        /// second one met is rejected as a duplicate.
        /// </summary>
        private readonly Dictionary<string, SteelFamily> _families =
            new Dictionary<string, SteelFamily>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by Key(family, name) for the name and for every alias, so several keys can point
        /// at one profile.
        /// </summary>
        private readonly Dictionary<string, SteelProfile> _profilesByKey =
            new Dictionary<string, SteelProfile>(StringComparer.Ordinal);
        /// <summary>
        /// One list per registered family, created when the family is added so AddProfile can
        /// append without checking.
        /// </summary>
        private readonly Dictionary<string, List<SteelProfile>> _profilesByFamily =
            new Dictionary<string, List<SteelProfile>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by Key(family, name); only the first fastener with a given key is kept.
        /// </summary>
        private readonly Dictionary<string, SteelFastener> _fastenersByKey =
            new Dictionary<string, SteelFastener>(StringComparer.Ordinal);

        public SteelCatalog()
        {
            Materials = new List<SteelMaterial>();
            Grades = new List<SteelGrade>();
            Families = new List<SteelFamily>();
            Profiles = new List<SteelProfile>();
            Fasteners = new List<SteelFastener>();
            Problems = new List<string>();
        }

        public int SchemaVersion { get; private set; }
        public string Version { get; private set; }
        public List<SteelMaterial> Materials { get; private set; }
        public List<SteelGrade> Grades { get; private set; }
        public List<SteelFamily> Families { get; private set; }
        public List<SteelProfile> Profiles { get; private set; }
        public List<SteelFastener> Fasteners { get; private set; }
        /// <summary>
        /// Messages for rows that were skipped; loading carries on past them.
        /// </summary>
        public List<string> Problems { get; private set; }

        /// <summary>
        /// The per-account steel file in %APPDATA%\ProjectEstimator; its rows are added on top of
        /// the embedded catalogue.
        /// </summary>
        public static string UserFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ProjectEstimator", UserFileName);

        /// <summary>
        /// The active catalogue: embedded + the account file. The file is RE-READ when its
        /// timestamp changes, so newly added profiles are available without a restart.
        /// </summary>
        public static SteelCatalog Default
        {
            get
            {
                lock (_lock)
                {
                    string path = UserFilePath;
                    // Compared with the write time stored at the last build; any difference, older
                    // or newer, forces a rebuild.
                    DateTime time = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                    if (_default == null || time != _userFileTime)
                    {
                        _default = LoadDefault(path);
                        _userFileTime = time;
                        // The extended catalogues were built on the old rows, so they are
                        // discarded together with them.
                        _withRecords.Clear();
                    }
                    return _default;
                }
            }
        }

        /// <summary>Drops the active catalogue so it is rebuilt on the next access.</summary>
        public static void Reload()
        {
            lock (_lock)
            {
                _default = null;
                _withRecords.Clear();
            }
        }

        /// <summary>
        /// The catalogue with ONE document's stored profiles on top of the active one. A record
        /// is taken only where it has a name and a mass and no profile of that family and name
        /// exists.
        /// </summary>
        public static SteelCatalog ForDocument(QuantitiesDocumentModel document)
        {
            SteelCatalog current = Default;
            if (document == null || document.SteelProfiles.Count == 0) return current;
            // A record is kept only with a name, a positive mass G and no matching profile already
            // present; a record whose family is null finds no profile and is kept.
            var wanted = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(document.SteelProfiles,
                x => !string.IsNullOrWhiteSpace(x.Name) && x.G > 0 && current.FindProfile(x.Family, x.Name) == null));
            if (wanted.Count == 0) return current;
            // The generated JSON doubles as the cache key, so two documents with identical records
            // share one catalogue instance.
            string key = BuildRecordsJson(current, wanted);
            lock (_lock)
            {
                SteelCatalog cached;
                if (_withRecords.TryGetValue(key, out cached)) return cached;
                // Extending a fresh load leaves the shared active catalogue untouched; adding to
                // current would change it for every caller.
                cached = LoadDefault(UserFilePath);
                // The records go in as user rows, so one that clashes with an existing name or
                // alias lands in Problems instead of throwing.
                cached.Add(key, true);
                _withRecords[key] = cached;
                return cached;
            }
        }

        /// <summary>
        /// Writes the records as a catalogue JSON object: each family unknown to the catalogue gets
        /// a family entry whose id, name and title are that id, with group 'user' and the shape of
        /// the first record with exactly that family id. Families are deduplicated
        /// case-insensitively, and Add reads families before profiles, so the records can refer to
        /// them.
        /// </summary>
        private static string BuildRecordsJson(SteelCatalog catalog,
            System.Collections.Generic.IList<SteelProfileRecord> records)
        {
            var families = System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(records,
                    x => catalog.FindFamily(x.Family) == null), x => x.Family), StringComparer.OrdinalIgnoreCase),
                id => string.Format(CultureInfo.InvariantCulture,
                    "{{\"id\":{0},\"name\":{0},\"title\":{0},\"group\":\"user\",\"shape\":{1}}}",
                    SteelProfileRecord.Quote(id),
                    SteelProfileRecord.Quote(System.Linq.Enumerable.First(records, r => r.Family == id).Shape)));
            return "{\"families\":[" + string.Join(",", families) + "],"
                 + "\"profiles\":[" + string.Join(",",
                    System.Linq.Enumerable.Select(records, x => x.ToJson())) + "]}";
        }

        /// <summary>A profile as the pickers keep it in the add-in document.</summary>
        public static SteelProfileRecord ToRecord(SteelProfile profile)
        {
            // A NaN surface (no AL in the source) is stored as 0, and T takes the profile's 't'
            // dimension as Dimension reports it.
            return new SteelProfileRecord
            {
                Family = profile.FamilyId,
                Name = profile.Name,
                Shape = profile.Family == null ? string.Empty : profile.Family.Shape,
                A = profile.Area,
                G = profile.Mass,
                AL = double.IsNaN(profile.Surface) ? 0 : profile.Surface,
                T = profile.Dimension("t"),
            };
        }

        /// <summary>
        /// Errors in the embedded rows propagate; the account file is added on top as user rows,
        /// and any exception from reading or parsing it becomes a Problems entry. A user row
        /// repeating an embedded family, profile name, alias or fastener is rejected, so the
        /// account file only adds and never overrides.
        /// </summary>
        public static SteelCatalog LoadDefault(string userFile)
        {
            var catalog = new SteelCatalog();
            catalog.Add(ReadEmbeddedText(), false);
            if (!string.IsNullOrEmpty(userFile) && File.Exists(userFile))
            {
                try { catalog.Add(File.ReadAllText(userFile, Encoding.UTF8), true); }
                catch (Exception exception) { catalog.Problems.Add("steel-profiles.json: " + exception.Message); }
            }
            return catalog;
        }

        public static SteelCatalog LoadEmbedded()
        {
            var catalog = new SteelCatalog();
            catalog.Add(ReadEmbeddedText(), false);
            return catalog;
        }

        /// <summary>
        /// The text is read as non-user text, so a 'schema' other than SchemaName throws and the
        /// version fields are set.
        /// </summary>
        public static SteelCatalog Parse(string json)
        {
            var catalog = new SteelCatalog();
            catalog.Add(json, false);
            return catalog;
        }

        /// <summary>
        /// Reads the resource as UTF-8; a missing resource throws InvalidOperationException rather
        /// than yielding an empty catalogue.
        /// </summary>
        public static string ReadEmbeddedText()
        {
            Assembly assembly = typeof(SteelCatalog).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(ResourceName))
            {
                if (stream == null) throw new InvalidOperationException(
                    "Липсва вграденият каталог " + ResourceName);
                using (var reader = new StreamReader(stream, Encoding.UTF8)) return reader.ReadToEnd();
            }
        }

        public SteelFamily FindFamily(string id)
        {
            SteelFamily family;
            return id != null && _families.TryGetValue(id, out family) ? family : null;
        }

        /// <summary>
        /// Returns the catalogue's own list for a known family, otherwise an empty array; profiles
        /// are in the order they were added.
        /// </summary>
        public IList<SteelProfile> ProfilesOf(string familyId)
        {
            List<SteelProfile> list;
            return familyId != null && _profilesByFamily.TryGetValue(familyId, out list)
                ? (IList<SteelProfile>)list : new SteelProfile[0];
        }

        /// <summary>
        /// AddProfile indexed both the name and each alias, so an alias finds the same profile; the
        /// family side ignores case.
        /// </summary>
        public SteelProfile FindProfile(string familyId, string name)
        {
            SteelProfile profile;
            return familyId != null && name != null
                && _profilesByKey.TryGetValue(Key(familyId, name), out profile) ? profile : null;
        }

        /// <summary>
        /// Family-less lookup by name or alias, compared without spaces; the first profile in
        /// catalogue order wins.
        /// </summary>
        public SteelProfile FindProfile(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            string key = Compact(name);
            // Linear scan over Profiles, so embedded rows win over user rows and document records
            // with the same compacted name in another family.
            return Profiles.FirstOrDefault(x => Compact(x.Name) == key || x.Aliases.Any(a => Compact(a) == key));
        }

        public SteelFastener FindFastener(string familyId, string name)
        {
            SteelFastener fastener;
            return familyId != null && name != null
                && _fastenersByKey.TryGetValue(Key(familyId, name), out fastener) ? fastener : null;
        }

        public IEnumerable<SteelFastener> FastenersOf(string familyId)
        {
            // Linear scan with a case-insensitive family match, keeping catalogue order.
            return Fasteners.Where(x => string.Equals(x.FamilyId, familyId, StringComparison.OrdinalIgnoreCase));
        }

        public SteelMaterial FindMaterial(string id)
        {
            return Materials.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Spaces are removed after SteelNotation.Normalize, so two names that differ only in
        /// spacing once normalised compare equal.
        /// </summary>
        public static string Compact(string text)
        {
            return SteelNotation.Normalize(text).Replace(" ", string.Empty);
        }

        private static string Key(string familyId, string name)
        {
            // Family id upper-cased with the invariant culture, a '|' separator, then the
            // compacted name, so neither family case nor spacing in the name tells two keys apart.
            return familyId.ToUpperInvariant() + "|" + Compact(name);
        }

        /// <summary>
        /// Merges one catalogue JSON object into this instance. It can be called repeatedly, and
        /// later calls only add rows, since duplicates of existing families, profiles and fasteners
        /// are rejected. Sections are read families first, then profiles, then fasteners, whatever
        /// their order in the text.
        /// </summary>
        public void Add(string json, bool isUser)
        {
            var root = SteelJson.Parse(json) as Dictionary<string, object>;
            if (root == null) throw new FormatException("Каталогът трябва да е JSON обект.");

            // Only non-user text is checked for its schema and sets the version fields; an absent
            // schema is accepted, and user or document text never overwrites the embedded version.
            if (!isUser)
            {
                string schema = SteelJson.GetString(root, "schema");
                if (schema.Length > 0 && schema != SchemaName)
                    throw new FormatException("Непозната схема: " + schema);
                // The number is truncated to int; a missing value gives 0.
                SchemaVersion = (int)SteelJson.GetNumber(root, "schemaVersion");
                Version = SteelJson.GetString(root, "version");
            }

            // Materials and grades are appended with no duplicate check, so FindMaterial returns
            // the first match.
            foreach (var item in SteelJson.GetArray(root, "materials").OfType<Dictionary<string, object>>())
                Materials.Add(new SteelMaterial
                {
                    Id = SteelJson.GetString(item, "id"),
                    Name = SteelJson.GetString(item, "name"),
                    Density = SteelJson.GetNumber(item, "density"),
                });

            foreach (var item in SteelJson.GetArray(root, "grades").OfType<Dictionary<string, object>>())
                Grades.Add(new SteelGrade
                {
                    Name = SteelJson.GetString(item, "name"),
                    Material = SteelJson.GetString(item, "material"),
                    Standard = SteelJson.GetString(item, "standard"),
                    Use = SteelJson.GetString(item, "use"),
                });

            foreach (var item in SteelJson.GetArray(root, "families").OfType<Dictionary<string, object>>())
            {
                string id = SteelJson.GetString(item, "id");
                // An empty id, or one already registered in any casing, is skipped; the first
                // definition stays.
                if (id.Length == 0 || _families.ContainsKey(id))
                {
                    Problems.Add("Семейство без име или повторено: " + id);
                    continue;
                }
                // Shape is upper-cased so AddProfile's 'PLATE' test ignores the case used in the
                // file; Order is the family's position across all Add calls, counting from 0.
                var family = new SteelFamily
                {
                    Id = id,
                    Name = SteelJson.GetString(item, "name"),
                    Title = SteelJson.GetString(item, "title"),
                    Group = SteelJson.GetString(item, "group"),
                    Shape = SteelJson.GetString(item, "shape").ToUpperInvariant(),
                    Standard = SteelJson.GetString(item, "standard"),
                    Notes = SteelJson.GetString(item, "notes"),
                    Order = Families.Count,
                    IsUser = isUser,
                };
                family.Prefixes.AddRange(SteelJson.GetStrings(item, "prefixes"));
                Families.Add(family);
                _families[id] = family;
                _profilesByFamily[id] = new List<SteelProfile>();
            }

            // Each profile row is checked and indexed by AddProfile; failures only add to
            // Problems.
            foreach (var item in SteelJson.GetArray(root, "profiles").OfType<Dictionary<string, object>>())
                AddProfile(item, isUser);

            foreach (var item in SteelJson.GetArray(root, "fasteners").OfType<Dictionary<string, object>>())
            {
                var fastener = new SteelFastener
                {
                    FamilyId = SteelJson.GetString(item, "family"),
                    Name = SteelJson.GetString(item, "name"),
                    Diameter = SteelJson.GetNumber(item, "d"),
                    Length = SteelJson.GetNumber(item, "l"),
                    Mass = SteelJson.GetNumber(item, "mass"),
                };
                // GetString never returns null, so the key can be built even when family or name
                // is missing.
                string key = Key(fastener.FamilyId, fastener.Name);
                // A fastener needs a positive mass and a key not seen before; the first row with a
                // key wins.
                if (fastener.Mass > 0 && !_fastenersByKey.ContainsKey(key))
                {
                    Fasteners.Add(fastener);
                    _fastenersByKey[key] = fastener;
                }
                else Problems.Add("Крепеж без маса или повторен: " + fastener.FamilyId + " " + fastener.Name);
            }
        }

        /// <summary>
        /// Turns one profile row into a SteelProfile and fills in a missing mass. It registers the
        /// profile under its name and aliases only if none of those keys is taken; otherwise it
        /// records the reason in Problems and adds nothing.
        /// </summary>
        private void AddProfile(Dictionary<string, object> item, bool isUser)
        {
            string familyId = SteelJson.GetString(item, "family");
            // The family must already be registered, by this Add call or an earlier one; the
            // lookup ignores case, and the profile takes the family's own id spelling.
            SteelFamily family = FindFamily(familyId);
            string name = SteelJson.GetString(item, "name");
            if (family == null || name.Length == 0)
            {
                Problems.Add("Профил без семейство или име: " + familyId + " " + name);
                return;
            }

            // A missing AL is held as NaN, not 0, which keeps an absent surface apart from a
            // stated zero.
            var profile = new SteelProfile
            {
                Family = family,
                FamilyId = family.Id,
                Name = name,
                Area = SteelJson.GetNumber(item, "A"),
                Mass = SteelJson.GetNumber(item, "G"),
                Surface = SteelJson.HasNumber(item, "AL") ? SteelJson.GetNumber(item, "AL") : double.NaN,
                IsUser = isUser,
            };
            profile.Aliases.AddRange(SteelJson.GetStrings(item, "aliases"));

            // every other numeric key is kept as a dimension of the profile
            foreach (var pair in item)
                if (pair.Value is double && Array.IndexOf(ReservedKeys, pair.Key) < 0)
                    profile.Dimensions[pair.Key] = (double)pair.Value;

            // Plates come first: t in mm × 7850 / 1000 gives kg/m², so t = 10 gives 78.5, and a
            // plate with both t and A takes its mass from t.
            if (profile.Mass <= 0 && family.Shape == "PLATE" && profile.Dimension("t") > 0)
                profile.Mass = profile.Dimension("t") * ReferenceDensity / 1000;
            // Otherwise mass follows from area, rounded to 4 decimals: A = 53.8 cm² gives 53.8 ×
            // 7850 / 10000 = 42.233 kg/m.
            if (profile.Mass <= 0 && profile.Area > 0)
                profile.Mass = Math.Round(profile.Area * ReferenceDensity / 10000, 4);
            // Rows with no G, no usable plate t and no A are dropped, so every indexed profile has
            // a positive mass.
            if (profile.Mass <= 0)
            {
                Problems.Add("Профил без маса: " + name);
                return;
            }

            List<string> keys = new[] { name }.Concat(profile.Aliases).Select(x => Key(family.Id, x)).ToList();
            // All or nothing: if any key is already taken, the whole profile is rejected and none
            // of its keys is registered. Keys are tested only against earlier profiles, so an
            // alias equal to the profile's own name is harmless.
            if (keys.Any(_profilesByKey.ContainsKey))
            {
                Problems.Add("Повторен профил: " + family.Id + " " + name);
                return;
            }
            foreach (string key in keys) _profilesByKey[key] = profile;
            Profiles.Add(profile);
            _profilesByFamily[family.Id].Add(profile);
        }

        /// <summary>
        /// Keys never copied into Dimensions; the match is case-sensitive, so a lower-case 'a' or
        /// 'g' would be kept as a dimension.
        /// </summary>
        private static readonly string[] ReservedKeys = new[]
        {
            "family", "name", "aliases", "A", "G", "AL", "source", "page", "notes",
        };
    }
}
