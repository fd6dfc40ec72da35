/*
 * Each test instance builds a fresh database. The constructor resolves the file path, runs CREATE
 * DATABASE on a connection that is never opened, and then runs the schema batch. Dispose deletes
 * that file and the .sqlite file the SQL Server test makes under App_Data. The tests then use
 * DbProvider's expression-based Insert, Select, Update and Delete on the two model classes. They
 * check identity values, case-insensitive matching, Int32 counts and foreign keys.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using GleamTech.Data;
using Xunit;

namespace Tests.Data
{
    /// <summary>
    /// GleamTech.Data against the VistaDB stand-in (registered in App.config), on a small schema made
    /// with the constructs of FileVista's setup scripts. The scripts themselves are run by the
    /// FileVista tests once FileVista is in the build.
    /// </summary>
    public class DbProviderTests : IDisposable
    {
        /// <summary>
        /// The unique index on Name is what makes "Alice" and "ALICE" collide once the database is
        /// created CASE SENSITIVE FALSE.
        /// </summary>
        private const string VistaDbSchema = @"
            CREATE TABLE [Member]
              (
                 [Id]        Int IDENTITY(1, 1) NOT NULL,
                 [Name]      NVarChar(50) NOT NULL,
                 [IsManager] Bit NOT NULL,
                 [Joined]    SmallDateTime NOT NULL,
                 [Quota]     Int NULL
              );

            CREATE TABLE [Badge]
              (
                 [MemberId] Int NOT NULL,
                 [Title]    NVarChar(50) NOT NULL
              );

            ALTER TABLE [Member] ADD CONSTRAINT [PK_Member] PRIMARY KEY ([Id]);

            ALTER TABLE [Badge]
              ADD CONSTRAINT [FK_Badge_Member] FOREIGN KEY ([MemberId]) REFERENCES [Member]([Id]);

            CREATE UNIQUE INDEX [IX_Member] ON [Member]([Name]);
        ";

        /// <summary>
        /// This form declares the key and the unique constraint inside CREATE TABLE. One ALTER
        /// TABLE then adds both a foreign key and a unique pair to Badge. The SQL Server test runs
        /// this form.
        /// </summary>
        private const string SqlServerSchema = @"
            CREATE TABLE [Member](
                [Id] [int] IDENTITY(1,1) NOT NULL,
                [Name] [nvarchar](50) NOT NULL,
                [IsManager] [bit] NOT NULL,
                [Joined] [smalldatetime] NOT NULL,
                [Quota] [int] NULL,
                CONSTRAINT [PK_Member] PRIMARY KEY ( [Id] ),
                CONSTRAINT [IX_Member] UNIQUE ( [Name] )
            );

            CREATE TABLE [Badge](
                [MemberId] [int] NOT NULL,
                [Title] [nvarchar](50) NOT NULL
            );

            ALTER TABLE [Badge] ADD
                CONSTRAINT [FK_Badge_Member] FOREIGN KEY([MemberId]) REFERENCES [Member] ([Id]),
                CONSTRAINT [IX_Badge] UNIQUE ([MemberId], [Title]);
        ";

        /// <summary>
        /// The GUID suffix makes both the .vdb6 file name and the App_Data .sqlite file name unique
        /// to each test instance.
        /// </summary>
        private readonly string name = "DbProviderTests-" + Guid.NewGuid().ToString("N");
        private readonly string dbFile;
        private readonly DbProvider provider;

        public DbProviderTests()
        {
            var connectionString = "Data Source=|DataDirectory|" + name + ".vdb6; Open Mode=SingleProcessReadWrite";
            // The path is resolved once, so CREATE DATABASE and Dispose work on the same file.
            dbFile = VistaDbHelper.GetDbFilePath(connectionString);
            provider = new DbProvider("System.Data.VistaDB", connectionString);

            // As the setup wizard does: CREATE DATABASE on an unopened connection, then the schema batch.
            using (var connection = provider.CreateConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = string.Format("CREATE DATABASE '{0}', PAGE SIZE 4, LCID 1033, CASE SENSITIVE FALSE;", dbFile.Replace("'", "''"));
                command.ExecuteNonQuery();
            }
            // Execute opens a new connection, which works only because CREATE DATABASE has made
            // the file. A VistaDB Data Source must already exist.
            Execute(provider, VistaDbSchema);
        }

        public void Dispose()
        {
            // File.Delete does nothing for a missing file, so tests that never made the .sqlite
            // file still dispose without error.
            File.Delete(dbFile);
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", name + ".sqlite"));
        }

        [Fact]
        public void Insert_ReturnsTheIdentityOfTheNewRow_NeverReusingOne()
        {
            using (var connection = provider.OpenConnection())
            {
                // IDENTITY(1, 1) starts at 1 and steps by 1, so the first two inserts return 1 and
                // 2.
                Assert.Equal(1, Insert(connection, "a"));
                Assert.Equal(2, Insert(connection, "b"));
                // After row 2 is deleted the next insert gets 3, not 2, so even the highest id
                // that was just freed is not reused.
                provider.Delete<MemberModel>(connection, w => w.Id == 2);
                Assert.Equal(3, Insert(connection, "c"));
            }
        }

        [Fact]
        public void Select_FindsANameCaseInsensitively_AndReadsTypedValues()
        {
            var joined = new DateTime(2024, 5, 6, 7, 8, 0);
            using (var connection = provider.OpenConnection())
            {
                // Quota is listed although it is unset, so its null is written as NULL and reads
                // back as null.
                provider.Insert(connection, new MemberModel { Name = "O'Brien", IsManager = true, Joined = joined },
                    i => i.Name, i => i.IsManager, i => i.Joined, i => i.Quota);

                // The reads take no ordinal, so their order must match the selected fields that
                // follow: Id, Name, IsManager, Joined, Quota.
                var member = provider.Select(connection, r => new MemberModel
                    {
                        Id = r.GetInt32(),
                        Name = r.GetString(),
                        IsManager = r.GetBoolean(),
                        Joined = r.GetDateTime(),
                        Quota = r.GetNullableInt32()
                    },
                    s => s.Id, s => s.Name, s => s.IsManager, s => s.Joined, s => s.Quota,
                    w => w.Name == "o'BRIEN").Single();

                Assert.Equal(1, member.Id);
                Assert.Equal("O'Brien", member.Name);
                Assert.True(member.IsManager);
                // Joined has zero seconds, so it survives SmallDateTime, which keeps only whole
                // minutes.
                Assert.Equal(joined, member.Joined);
                Assert.Null(member.Quota);
            }
        }

        [Fact]
        public void UniqueIndex_RefusesANameThatDiffersOnlyInCase()
        {
            using (var connection = provider.OpenConnection())
            {
                Insert(connection, "Alice");
                // ThrowsAny accepts any subclass of DbException.
                Assert.ThrowsAny<DbException>(() => Insert(connection, "ALICE"));
            }
        }

        [Fact]
        public void Count_ComesBackAsInt32()
        {
            using (var connection = provider.OpenConnection())
            {
                Insert(connection, "a");
                Insert(connection, "b");
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT([Name]) FROM [Member]";
                    Assert.Equal(2, (int)command.ExecuteScalar());
                }

                // "B" matches the stored "b" case-insensitively, so exactly one row is counted.
                Assert.Equal(1, provider.SelectCount<MemberModel>(connection, c => c.Id, w => w.Name == "B"));
            }
        }

        [Fact]
        public void UpdateAndDelete_MatchRowsByConditionsAndByKey()
        {
            var cutoff = new DateTime(2024, 1, 1);
            using (var connection = provider.OpenConnection())
            {
                // IsManager is listed but left at its default, false. Quota is not listed, so it
                // stays NULL.
                provider.InsertMultiple(connection, new[]
                {
                    new MemberModel { Name = "old", Joined = cutoff.AddDays(-1) },
                    new MemberModel { Name = "x", Joined = cutoff },
                    new MemberModel { Name = "y", Joined = cutoff }
                }, i => i.Name, i => i.IsManager, i => i.Joined);

                // Update sets Quota on the rows whose Name equals "X", which here is only "x".
                provider.Update(connection, new MemberModel { Quota = 5 }, u => u.Quota, w => w.Name == "X");
                // UpdateMultiple finds each object's row by the listed field Name and sets only
                // IsManager, so "y" becomes a manager.
                provider.UpdateMultiple(connection, new[] { new MemberModel { Name = "y", IsManager = true } },
                    u => u.IsManager, w => w.Name);
                // Only "old" joined before the cutoff. "x" and "y" joined exactly on the cutoff
                // and stay, because the comparison is strict.
                provider.Delete<MemberModel>(connection, w => w.Joined < cutoff);

                // Only Name, IsManager and Quota are selected, so the other properties keep their
                // defaults.
                var members = provider.Select<MemberModel>(connection, s => new { s.Name, s.IsManager, s.Quota }).ToList();
                Assert.Equal(new[] { "x", "y" }, members.Select(m => m.Name));
                Assert.Equal(new int?[] { 5, null }, members.Select(m => m.Quota));
                Assert.Equal(new[] { false, true }, members.Select(m => m.IsManager));
            }
        }

        [Fact]
        public void SqlServer_InitialCatalogOpensAFileInAppData_WhereItsSchemaFormWorks()
        {
            var sqlServer = new DbProvider("System.Data.SqlClient", "Data Source=(local); Initial Catalog=" + name + "; Integrated Security=SSPI;");
            Execute(sqlServer, SqlServerSchema);

            // Execute has already opened the connection once, and that first open created the
            // file.
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", name + ".sqlite")));
            using (var connection = sqlServer.OpenConnection())
            {
                Assert.Equal(1, Insert(connection, "a", sqlServer));
                Assert.Equal(2, Insert(connection, "b", sqlServer));
                // MemberId 9 matches no Member row, so the enforced foreign key rejects the
                // insert.
                Assert.ThrowsAny<DbException>(() =>
                    sqlServer.Insert(connection, new BadgeModel { MemberId = 9, Title = "t" }, i => i.MemberId, i => i.Title));
            }
        }

        [Fact]
        public void VistaDbHelper_ResolvesDataDirectory_AndPacksTheFile()
        {
            var expected = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "FileVista.vdb6");
            // GetDbFilePath returns back slashes, so the expected path's forward slashes are
            // changed before comparing.
            Assert.Equal(expected.Replace('/', '\\'),
                (string)VistaDbHelper.GetDbFilePath("Data Source=|DataDirectory|FileVista.vdb6; Open Mode=SingleProcessReadWrite"));

            using (var connection = provider.OpenConnection())
                Insert(connection, "a");
            // PackDatabase runs while no connection is open, and the count of 1 afterwards shows
            // the row survives packing.
            VistaDbHelper.PackDatabase(dbFile);
            using (var connection = provider.OpenConnection())
                Assert.Equal(1, provider.SelectCount<MemberModel>(connection, c => c.Id));
        }

        private int Insert(DbConnection connection, string memberName, DbProvider target = null)
        {
            // Quota is not listed, so it stays NULL. The target defaults to the VistaDB provider,
            // which lets the SQL Server test reuse this helper.
            return (target ?? provider).Insert(connection, new MemberModel { Name = memberName, Joined = DateTime.Now },
                i => i.Name, i => i.IsManager, i => i.Joined);
        }

        /// <summary>
        /// Each call opens its own connection and disposes it before returning.
        /// </summary>
        private static void Execute(DbProvider target, string sql)
        {
            using (var connection = target.OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        public class MemberModel
        {
            /// <summary>
            /// Id is the key and the identity. The insert helpers never list it, so the database
            /// assigns its value.
            /// </summary>
            [Field(PrimaryKey = true, Type = DbType.Int32)]
            public int Id { get; set; }

            [Field(Type = DbType.String, Size = 50)]
            public string Name { get; set; }

            [Field(Type = DbType.Boolean)]
            public bool IsManager { get; set; }

            [Field(Type = DbType.DateTime)]
            public DateTime Joined { get; set; }

            [Field(Type = DbType.Int32)]
            public int? Quota { get; set; }
        }

        /// <summary>
        /// Badge has no key; it serves only to test the foreign key to Member.
        /// </summary>
        public class BadgeModel
        {
            [Field(Type = DbType.Int32)]
            public int MemberId { get; set; }

            [Field(Type = DbType.String, Size = 50)]
            public string Title { get; set; }
        }
    }
}
