/*
 * Keeps the library database's schema at the version this build expects, and gives the rest of the
 * code one session type for running SQL against it. Apply makes sure the SchemaVersion table
 * exists and reads the recorded version. When that version is below CurrentVersion, it runs every
 * later migration batch and then writes a fresh version row, all inside one transaction.
 * LibraryState reads and writes keyed facts in the LibraryState table, which migration 6 creates,
 * so Apply must have reached version 6 before it is used. Both static classes do all their work
 * through LibraryStore, which builds each command, binds parameters through a callback, and owns
 * and finally disposes the connection.
 */
using System;
using System.Data.Common;
using System.Globalization;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Database.Persistence
{
  /// <summary>
  /// Versioned migrations for the library database.
  /// </summary>
  /// <remarks>
  /// <para>
  /// WHY A VERSIONED LADDER RATHER THAN "CREATE IF NOT EXISTS" EVERY TIME: a database made today must still open in ten
  /// years. Migrations are append-only and each runs exactly once, in order; <c>SchemaVersion</c> records which have been
  /// applied and when, by whom.
  /// </para>
  /// </remarks>
  internal static class LibrarySchema
  {
    /// <summary>The schema version this build writes and reads.</summary>
    public const int CurrentVersion = 6;

    /// <summary>Applies every migration above the recorded version. Returns the version found before migrating.</summary>
    public static int Apply(LibraryStore store, string appliedBy, IAppLogger logger)
    {
      if (store == null) throw new ArgumentNullException(nameof(store));
      // appliedBy is not checked here; RecordVersion stores a null as an empty string.
      if (logger == null) throw new ArgumentNullException(nameof(logger));

      // This runs outside the migration transaction and uses IF NOT EXISTS, so ReadVersion can
      // query it on any database, including a brand-new file, and later opens leave it untouched.
      store.Execute(VersionTableSql);
      var existing = ReadVersion(store);
      if (existing > CurrentVersion)
      {
        // Do not quietly open a library newer than this build; an unknown constraint could be ignored.
        throw new InvalidOperationException(
          "This library was written by a newer version of BWIC Compliance " +
          "(schema " + existing + "; this build understands " + CurrentVersion + "). Opening it " +
          "anyway could silently ignore a constraint that changes a compliance result. Update the add-in.");
      }

      // Nothing is written in this case, so AppliedUtc and AppliedBy keep the time and user of the
      // last real migration.
      if (existing == CurrentVersion) return existing;

      // The batches and the version row commit together. If any statement throws, Commit is never
      // reached and disposing the transaction discards the partial work. The recorded version then
      // stays at the old number, and the next Apply retries the same batches.
      using (var transaction = store.Begin())
      {
        // StatementsFrom is lazy, so each statement runs as it is yielded. Passing the transaction
        // enlists every command in it.
        foreach (var sql in StatementsFrom(existing)) store.Execute(transaction, sql);
        RecordVersion(store, transaction, appliedBy);
        transaction.Commit();
      }

      logger.Info("Library schema moved from version " + existing + " to " + CurrentVersion + ".");
      // Returns the version found, not the new one. For example, a library at version 4 gets
      // batches 5 and 6, the log reads "from version 4 to 6", and 4 is returned; a fresh file
      // returns 0.
      return existing;
    }

    /// <summary>Reads the recorded version. A database with no version row is treated as version 0 (fresh).</summary>
    public static int ReadVersion(LibraryStore store)
    {
      if (store == null) throw new ArgumentNullException(nameof(store));

      var value = store.ReadScalar("SELECT Version FROM SchemaVersion LIMIT 1;");
      // ReadScalar turns both "no rows" and SQL NULL into null, so a SchemaVersion table that was
      // just created and is still empty reads as 0. Convert with the invariant culture accepts the
      // stored integer whether the provider returns it as a long or as text.
      return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The table has no key, so it holds a single row only because RecordVersion deletes before it
    /// inserts.
    /// </summary>
    private const string VersionTableSql = @"CREATE TABLE IF NOT EXISTS SchemaVersion (
                  Version    INTEGER NOT NULL,
                  AppliedUtc TEXT    NOT NULL,
                  AppliedBy  TEXT    NOT NULL
              );";

    /// <summary>
    /// Replaces the row rather than appending one, so only the latest migration's version, time and
    /// user are kept. It runs on the caller's transaction, so the delete and the insert commit or
    /// roll back with the migration statements.
    /// </summary>
    private static void RecordVersion(LibraryStore store, DbTransaction transaction, string appliedBy)
    {
      store.Execute(transaction, "DELETE FROM SchemaVersion;");
      store.Execute(
        transaction,
        "INSERT INTO SchemaVersion (Version, AppliedUtc, AppliedBy) VALUES (@version, @appliedUtc, @appliedBy);",
        command =>
        {
          SqlValues.Bind(command, "@version", (long)CurrentVersion);
          // The time is taken at the moment of recording, in UTC; its text form is decided by
          // SqlValues.BindTime.
          SqlValues.BindTime(command, "@appliedUtc", DateTimeOffset.UtcNow);
          SqlValues.Bind(command, "@appliedBy", appliedBy ?? string.Empty);
        });
    }

    /// <summary>
    /// ALTER TABLE ADD COLUMN has no IF NOT EXISTS guard, so running this batch on a table that
    /// already has the columns fails. That is why StatementsFrom picks batches strictly by the
    /// recorded version. Because the columns are added as nullable, existing rows read as
    /// "constraint does not apply" after an upgrade.
    /// </summary>
    private static readonly string[] Version2 =
    {
      // Version 2: minimum clearance constraints on openings. NULL means the constraint does not apply.
      "ALTER TABLE OpeningSpec ADD COLUMN MinMinimumClearanceMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MaxMinimumClearanceMm REAL NULL;"
    };

    /// <summary>
    /// Like Version2, this batch can run only once per database, because the ALTER statements fail
    /// if the columns already exist.
    /// </summary>
    private static readonly string[] Version3 =
    {
      // Version 3: separation between services. NULL means the constraint does not apply.
      "ALTER TABLE ServiceSpec ADD COLUMN MinServiceSeparationMm REAL NULL;",
      "ALTER TABLE ServiceSpec ADD COLUMN MaxServiceSeparationMm REAL NULL;"
    };

    /// <summary>
    /// The eight columns come in Min/Max pairs. Existing opening rows get NULL in all of them, so
    /// no new limit applies to them until someone edits them.
    /// </summary>
    private static readonly string[] Version4 =
    {
      // Version 4: separation and distance constraints on openings. NULL means the constraint does not apply.
      "ALTER TABLE OpeningSpec ADD COLUMN MinOpeningSeparationMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MaxOpeningSeparationMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MinDistanceToWallEdgeMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MaxDistanceToWallEdgeMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MinDistanceToOpeningsMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MaxDistanceToOpeningsMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MinDistanceToSlabMm REAL NULL;",
      "ALTER TABLE OpeningSpec ADD COLUMN MaxDistanceToSlabMm REAL NULL;"
    };

    /// <summary>
    /// These add free text next to MaterialFamily and InsulationKind from Version1; existing rows
    /// read NULL.
    /// </summary>
    private static readonly string[] Version5 =
    {
      // Version 5: free-text detail for the host material family and the insulation kind.
      "ALTER TABLE HostSpec ADD COLUMN MaterialFamilyDetail TEXT NULL;",
      "ALTER TABLE InsulationSpecRule ADD COLUMN KindDetail TEXT NULL;"
    };

    /// <summary>
    /// Unlike the ALTER batches, this uses IF NOT EXISTS, so it tolerates a table that is already
    /// there. Key is the primary key, which is what lets LibraryState.Set replace rows by key.
    /// </summary>
    private static readonly string[] Version6 =
    {
      // One key/value store for library-wide facts. First use: whether the starter demonstration systems have ever been
      // put in.
      @"CREATE TABLE IF NOT EXISTS LibraryState (
                  Key        TEXT NOT NULL PRIMARY KEY,
                  Value      TEXT NOT NULL,
                  RecordedUtc TEXT NOT NULL
              );"
    };

    /// <summary>
    /// Each step yields its batch only when the recorded version is below that step, in ascending
    /// order. So existing 3 yields Version4, Version5 and then Version6, and existing 0 yields all
    /// six. Adding a migration takes a new array, a new line here, and a matching rise in
    /// CurrentVersion, because Apply records CurrentVersion as the version reached.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<string> StatementsFrom(int existingVersion)
    {
      // Version1 is declared further down, but as a static readonly field it is initialized with
      // the other fields before any static method of the class runs.
      if (existingVersion < 1) foreach (var s in Version1) yield return s;
      if (existingVersion < 2) foreach (var s in Version2) yield return s;
      if (existingVersion < 3) foreach (var s in Version3) yield return s;
      if (existingVersion < 4) foreach (var s in Version4) yield return s;
      if (existingVersion < 5) foreach (var s in Version5) yield return s;
      if (existingVersion < 6) foreach (var s in Version6) yield return s;
    }

    /// <summary>
    /// Base schema, with every statement guarded by IF NOT EXISTS. TestedSystem limits lifecycle,
    /// evidence basis, provenance and scope to fixed text lists, requires Revision of at least 1,
    /// and rejects any demo row marked Verified. OpeningSpec is keyed on TestedSystemId, so a
    /// system has at most one opening spec. MaxPercentageFill is a fraction in (0, 1]: 0.4 is
    /// accepted, while 40 or 0 is rejected. Where Min/Max thickness and diameter pairs are both
    /// present, Min may not exceed Max.
    /// </summary>
    private static readonly string[] Version1 =
    {
      @"CREATE TABLE IF NOT EXISTS Manufacturer (
                  Id          TEXT NOT NULL PRIMARY KEY,
                  Name        TEXT NOT NULL,
                  CountryCode TEXT NULL,
                  Website     TEXT NULL,
                  IsDemoData  INTEGER NOT NULL DEFAULT 0
              );",

      @"CREATE TABLE IF NOT EXISTS Product (
                  Id               TEXT NOT NULL PRIMARY KEY,
                  ManufacturerId   TEXT NOT NULL,
                  Name             TEXT NOT NULL,
                  ProductCode      TEXT NULL,
                  ProductForm      TEXT NULL,
                  TechnicalDataUrl TEXT NULL,
                  IsDemoData       INTEGER NOT NULL DEFAULT 0,
                  FOREIGN KEY (ManufacturerId) REFERENCES Manufacturer (Id)
              );",

      @"CREATE TABLE IF NOT EXISTS EvidenceDocument (
                  Id                TEXT NOT NULL PRIMARY KEY,
                  DocumentName      TEXT NOT NULL,
                  DocumentType      TEXT NOT NULL,
                  DocumentReference TEXT NULL,
                  Revision          TEXT NULL,
                  IssueDate         TEXT NULL,
                  IssuingBody       TEXT NULL,
                  SourceUrl         TEXT NULL,
                  LocalFilePath     TEXT NULL,
                  PageNumber        INTEGER NULL,
                  DrawingReference  TEXT NULL,
                  DocumentHash      TEXT NULL,
                  Notes             TEXT NULL,
                  IsDemoData        INTEGER NOT NULL DEFAULT 0
              );",

      @"CREATE TABLE IF NOT EXISTS TestedSystem (
                  Id               TEXT NOT NULL PRIMARY KEY,
                  ManufacturerId   TEXT NOT NULL,
                  Title            TEXT NOT NULL,
                  SystemReference  TEXT NULL,
                  EvidenceBasis    TEXT NOT NULL,
                  Classification   TEXT NULL,
                  DataProvenance   TEXT NOT NULL,
                  LifecycleState   TEXT NOT NULL,
                  Revision         INTEGER NOT NULL,
                  SupersedesId     TEXT NULL,
                  Scope            TEXT NOT NULL,
                  ValidFrom        TEXT NULL,
                  ValidTo          TEXT NULL,
                  IsDemoData       INTEGER NOT NULL DEFAULT 0,
                  Notes            TEXT NULL,
                  ContentHash      TEXT NOT NULL,
                  CreatedUtc       TEXT NOT NULL,
                  CreatedBy        TEXT NOT NULL,
                  LastModifiedUtc  TEXT NOT NULL,
                  FOREIGN KEY (ManufacturerId) REFERENCES Manufacturer (Id),
                  CHECK (Revision >= 1),
                  CHECK (LifecycleState IN
                      ('Draft','PendingReview','Verified','Rejected','Archived')),
                  CHECK (EvidenceBasis IN
                      ('Tested','Classified','Certified','Assessed',
                       'TechnicalEvaluation','EngineeringJudgement')),
                  CHECK (DataProvenance IN ('Manual','Imported','AiExtractedUnverified')),
                  CHECK (Scope IN ('Global','Company','Project')),
                  CHECK (NOT (IsDemoData = 1 AND LifecycleState = 'Verified'))
              );",

      @"CREATE TABLE IF NOT EXISTS HostSpec (
                  Id                 TEXT NOT NULL PRIMARY KEY,
                  TestedSystemId     TEXT NOT NULL,
                  HostKind           TEXT NOT NULL,
                  MaterialFamily     TEXT NOT NULL,
                  Rigidity           TEXT NOT NULL,
                  MinThicknessMm     REAL NULL,
                  MaxThicknessMm     REAL NULL,
                  RequiredFireRating TEXT NULL,
                  Notes              TEXT NULL,
                  FOREIGN KEY (TestedSystemId) REFERENCES TestedSystem (Id) ON DELETE CASCADE,
                  CHECK (MinThicknessMm IS NULL OR MaxThicknessMm IS NULL
                         OR MinThicknessMm <= MaxThicknessMm)
              );",

      @"CREATE TABLE IF NOT EXISTS ServiceSpec (
                  Id                    TEXT NOT NULL PRIMARY KEY,
                  TestedSystemId        TEXT NOT NULL,
                  ServiceType           TEXT NOT NULL,
                  ServiceMaterial       TEXT NOT NULL,
                  MaterialDetail        TEXT NULL,
                  FormFactor            TEXT NOT NULL,
                  MinOuterDiameterMm    REAL NULL,
                  MaxOuterDiameterMm    REAL NULL,
                  MinWidthMm            REAL NULL,
                  MaxWidthMm            REAL NULL,
                  MinHeightMm           REAL NULL,
                  MaxHeightMm           REAL NULL,
                  MinWallThicknessMm    REAL NULL,
                  MaxWallThicknessMm    REAL NULL,
                  MaxServicesPerOpening INTEGER NULL,
                  Notes                 TEXT NULL,
                  FOREIGN KEY (TestedSystemId) REFERENCES TestedSystem (Id) ON DELETE CASCADE,
                  CHECK (MaxServicesPerOpening IS NULL OR MaxServicesPerOpening >= 1),
                  CHECK (MinOuterDiameterMm IS NULL OR MaxOuterDiameterMm IS NULL
                         OR MinOuterDiameterMm <= MaxOuterDiameterMm)
              );",

      @"CREATE TABLE IF NOT EXISTS InsulationSpecRule (
                  Id             TEXT NOT NULL PRIMARY KEY,
                  ServiceSpecId  TEXT NOT NULL,
                  Requirement    TEXT NOT NULL,
                  InsulationKind TEXT NULL,
                  MinThicknessMm REAL NULL,
                  MaxThicknessMm REAL NULL,
                  Continuity     TEXT NOT NULL,
                  Notes          TEXT NULL,
                  FOREIGN KEY (ServiceSpecId) REFERENCES ServiceSpec (Id) ON DELETE CASCADE,
                  CHECK (Requirement IN ('Unstated','Required','Permitted','NotPermitted'))
              );",

      @"CREATE TABLE IF NOT EXISTS OpeningSpec (
                  TestedSystemId    TEXT NOT NULL PRIMARY KEY,
                  Shape             TEXT NOT NULL,
                  MinWidthMm        REAL NULL,
                  MaxWidthMm        REAL NULL,
                  MinHeightMm       REAL NULL,
                  MaxHeightMm       REAL NULL,
                  MinDiameterMm     REAL NULL,
                  MaxDiameterMm     REAL NULL,
                  MinAnnularGapMm   REAL NULL,
                  MaxAnnularGapMm   REAL NULL,
                  MaxPercentageFill REAL NULL,
                  Notes             TEXT NULL,
                  FOREIGN KEY (TestedSystemId) REFERENCES TestedSystem (Id) ON DELETE CASCADE,
                  CHECK (MaxPercentageFill IS NULL
                         OR (MaxPercentageFill > 0 AND MaxPercentageFill <= 1))
              );",

      @"CREATE TABLE IF NOT EXISTS InstallationRequirement (
                  Id             TEXT NOT NULL PRIMARY KEY,
                  TestedSystemId TEXT NOT NULL,
                  Category       TEXT NOT NULL,
                  Requirement    TEXT NOT NULL,
                  IsMandatory    INTEGER NOT NULL DEFAULT 1,
                  Notes          TEXT NULL,
                  FOREIGN KEY (TestedSystemId) REFERENCES TestedSystem (Id) ON DELETE CASCADE
              );",

      @"CREATE TABLE IF NOT EXISTS TestedSystemEvidence (
                  TestedSystemId     TEXT NOT NULL,
                  EvidenceDocumentId TEXT NOT NULL,
                  PRIMARY KEY (TestedSystemId, EvidenceDocumentId),
                  FOREIGN KEY (TestedSystemId) REFERENCES TestedSystem (Id) ON DELETE CASCADE,
                  FOREIGN KEY (EvidenceDocumentId) REFERENCES EvidenceDocument (Id)
              );",

      @"CREATE TABLE IF NOT EXISTS TestedSystemProduct (
                  TestedSystemId TEXT NOT NULL,
                  ProductId      TEXT NOT NULL,
                  PRIMARY KEY (TestedSystemId, ProductId),
                  FOREIGN KEY (TestedSystemId) REFERENCES TestedSystem (Id) ON DELETE CASCADE,
                  FOREIGN KEY (ProductId) REFERENCES Product (Id)
              );",

      @"CREATE TABLE IF NOT EXISTS VerificationRecord (
                  Id             TEXT NOT NULL PRIMARY KEY,
                  TestedSystemId TEXT NOT NULL,
                  ReviewerUserId TEXT NOT NULL,
                  Decision       TEXT NOT NULL,
                  DecidedUtc     TEXT NOT NULL,
                  SnapshotHash   TEXT NOT NULL,
                  Comments       TEXT NULL,
                  FOREIGN KEY (TestedSystemId) REFERENCES TestedSystem (Id) ON DELETE CASCADE,
                  CHECK (Decision IN ('Approved','Rejected','ChangesRequested'))
              );",

      @"CREATE INDEX IF NOT EXISTS IX_TestedSystem_Lifecycle_Scope
                  ON TestedSystem (LifecycleState, Scope);",

      @"CREATE INDEX IF NOT EXISTS IX_TestedSystem_Manufacturer
                  ON TestedSystem (ManufacturerId);",

      @"CREATE INDEX IF NOT EXISTS IX_TestedSystem_Reference
                  ON TestedSystem (SystemReference, Revision);",

      @"CREATE INDEX IF NOT EXISTS IX_HostSpec_System
                  ON HostSpec (TestedSystemId, HostKind);",

      @"CREATE INDEX IF NOT EXISTS IX_ServiceSpec_System
                  ON ServiceSpec (TestedSystemId, ServiceType, ServiceMaterial);"
    };
  }

  /// <summary>
  /// One key/value store for library-wide facts that are not themselves records a user reviews.
  /// </summary>
  /// <remarks>
  /// First use: whether the demonstration systems have ever been put in.
  /// </remarks>
  internal static class LibraryState
  {
    /// <summary>Set once the demonstration systems have been put in. Its presence is the answer.</summary>
    public const string DemoSeeded = "demo.seeded";

    /// <summary>
    /// Tests only whether a row exists; the stored Value is never read, so any value, even an empty
    /// one, counts as set. It needs the LibraryState table from Version6.
    /// </summary>
    public static bool IsSet(LibraryStore store, string key)
    {
      if (store == null) throw new ArgumentNullException(nameof(store));
      return store.ReadScalar("SELECT 1 FROM LibraryState WHERE Key = @key LIMIT 1;",
        command => SqlValues.Bind(command, "@key", key)) != null;
    }

    /// <summary>
    /// INSERT OR REPLACE matches on the Key primary key, so setting an existing key overwrites its
    /// value and time, leaving one row per key. The caller supplies both the time and the
    /// transaction, so this write commits or rolls back with the caller's other writes.
    /// </summary>
    public static void Set(LibraryStore store, DbTransaction transaction, string key, string value, DateTimeOffset now)
    {
      if (store == null) throw new ArgumentNullException(nameof(store));
      store.Execute(transaction,
        "INSERT OR REPLACE INTO LibraryState (Key, Value, RecordedUtc) VALUES (@key, @value, @recordedUtc);",
        command =>
        {
          SqlValues.Bind(command, "@key", key);
          SqlValues.Bind(command, "@value", value);
          SqlValues.BindTime(command, "@recordedUtc", now);
        });
    }

    /// <summary>
    /// Wraps the write in its own transaction and commits it at once.
    /// </summary>
    public static void Set(LibraryStore store, string key, string value, DateTimeOffset now)
    {
      if (store == null) throw new ArgumentNullException(nameof(store));
      using (var transaction = store.Begin())
      {
        Set(store, transaction, key, value, now);
        transaction.Commit();
      }
    }

    /// <summary>True once at least one system is present.</summary>
    public static bool HasSystems(LibraryStore store)
    {
      if (store == null) throw new ArgumentNullException(nameof(store));
      // Any row counts, whatever its lifecycle state, scope or demo flag.
      return store.ReadScalar("SELECT 1 FROM TestedSystem LIMIT 1;") != null;
    }
  }

  /// <summary>
  /// A library-database session. Not thread-safe.
  /// </summary>
  internal sealed class LibraryStore : IDisposable
  {
    /// <summary>
    /// The store takes ownership of the connection, and Dispose disposes it. No member here opens
    /// the connection, so it must already be open before any Execute or Read.
    /// </summary>
    public LibraryStore(DbConnection connection, string path)
    {
      Connection = connection ?? throw new ArgumentNullException(nameof(connection));
      Path = path ?? throw new ArgumentNullException(nameof(path));
    }

    public DbConnection Connection { get; }
    public string Path { get; }

    /// <summary>
    /// The command's Transaction is left unset; the return value is the affected-row count from
    /// ExecuteNonQuery.
    /// </summary>
    public int Execute(string sql, Action<DbCommand> bind = null)
    {
      using (var command = Command(sql, bind))
      {
        return command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// The command is enlisted in the given transaction. Apply and LibraryState.Set use this
    /// overload for writes that must commit together.
    /// </summary>
    public int Execute(DbTransaction transaction, string sql, Action<DbCommand> bind = null)
    {
      using (var command = Command(sql, bind, transaction))
      {
        return command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// map runs once per row while the reader is open. The rows are gathered into a list before the
    /// reader and command are disposed, so map must copy values out rather than keep the reader.
    /// </summary>
    public System.Collections.Generic.List<T> Read<T>(string sql, Func<DbDataReader, T> map, Action<DbCommand> bind = null)
    {
      if (map == null) throw new ArgumentNullException(nameof(map));
      var rows = new System.Collections.Generic.List<T>();
      using (var command = Command(sql, bind))
      using (var reader = command.ExecuteReader())
      {
        while (reader.Read()) rows.Add(map(reader));
      }

      return rows;
    }

    public object ReadScalar(string sql, Action<DbCommand> bind = null)
    {
      using (var command = Command(sql, bind))
      {
        var value = command.ExecuteScalar();
        // A null result means either no row or a NULL first column. IsSet, HasSystems and
        // ReadVersion rely on this to treat "no row" as absent.
        return value is DBNull ? null : value;
      }
    }

    public DbTransaction Begin()
    {
      // The caller owns the returned transaction and must Commit it. Read and ReadScalar take no
      // transaction parameter.
      return Connection.BeginTransaction();
    }

    public void Dispose()
    {
      // The flag makes a second Dispose call do nothing instead of disposing the connection again.
      if (_disposed) return;
      _disposed = true;
      Connection.Dispose();
    }

    /// <summary>
    /// Every command passes through here. If setting the text or running the bind callback throws,
    /// the command is disposed before the exception is rethrown. On success, ownership passes to
    /// the caller's using block.
    /// </summary>
    private DbCommand Command(string sql, Action<DbCommand> bind, DbTransaction transaction = null)
    {
      var command = Connection.CreateCommand();
      try
      {
        command.CommandText = sql;
        command.CommandType = System.Data.CommandType.Text;
        if (transaction != null) command.Transaction = transaction;
        if (bind != null) bind(command);
        return command;
      }
      catch
      {
        command.Dispose();
        throw;
      }
    }

    private bool _disposed;
  }
}
