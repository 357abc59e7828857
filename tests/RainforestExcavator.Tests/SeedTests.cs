/*
 * Covers the data-seed path. CSV attachments on TFS cases are compiled into one instructions file
 * and one upload CSV per case, then uploaded as tabular generators, and PurgeLocalFileRepo clears
 * the program's output. The constructor creates the upload folder, purges earlier output, and
 * gives case 100 a seed padded with empty columns, a blank line and a comma-only line. seededRows
 * keeps only the rows of suite 11 that carry a seed, and GetAggregateState reports whether the
 * last step left things Ready, Incomplete or back at Start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RainforestExcavator.Core;
using RainforestExcavator.Core.Data;
using RainforestExcavator.Services.Rainforest;
using RainforestExcavator.Services.TFS;
using TeamFoundationStandIn;
using Xunit;

namespace RainforestExcavator.Tests
{
    [Collection("StandIns")]
    public class SeedTests : IClassFixture<StandIns>
    {
        private readonly StandIns standIns;
        private readonly Operations operations = new Operator().Operations;
        private readonly List<TestCaseTableData> seededRows;

        /// <summary>
        /// As the program does at start and the runs page before compiling: the output folders
        /// exist and are emptied, the project is chosen, and case 100 gets a seed beside 102's.
        /// </summary>
        public SeedTests(StandIns standIns)
        {
            this.standIns = standIns;
            Directory.CreateDirectory(Filepaths.UploadDir);
            operations.PurgeLocalFileRepo();
            operations.GetTestPlans(operations.GetProjects().Result.First()).Wait();
            // The header "name,role" has trailing empty columns, the data row is "ann,admin", and
            // then a blank line and a comma-only line come before the two instruction lines.
            // ${Name} resolves through the lower-cased lookup.
            SeedOf100("name,role,,\nann,admin\n\n,,\nCreate user WITH name AS ${Name}\nSet role WITH role AS ${role}\n");
            seededRows = operations.GenerateGridData(11, 4).Result.Where(row => row.HasDataSeed).ToList();
        }

        /// <summary>
        /// Replaces case 100's attachments in the collection with a single CSV; its upper-case .CSV
        /// extension is still read as a seed.
        /// </summary>
        private void SeedOf100(string content) => standIns.Tfs.Find(100).Attachments = new List<AttachmentData> { new AttachmentData { Name = "roles.CSV", Content = content } };

        [Fact]
        public async Task CompilingWritesTheInstructionsAndOneUploadFilePerTest()
        {
            // A compile with no failures returns an empty list.
            Assert.Empty(await operations.AggregateRfDataFiles("ClientMgmt", seededRows));

            // Each instruction line is the project's short name, the case id and the quoted step,
            // with variables filled from the first data row; case 102's seed comes from the sample
            // collection.
            Assert.Equal(new[]
            {
                "CM,100,\"Create user WITH name AS ann\"",
                "CM,100,\"Set role WITH role AS admin\"",
                "CM,102,\"Create user WITH name AS bob AND password AS secret1\"",
                "CM,102,\"Grant admin WITH name AS bob\""
            }, File.ReadAllLines(Filepaths.VerbOutFile));
            Assert.Equal(new[] { "name,role", "ann,admin" }, File.ReadAllLines($"{Filepaths.UploadDir}100.csv"));
            Assert.Equal(new[] { "user,password", "bob,secret1" }, File.ReadAllLines($"{Filepaths.UploadDir}102.csv"));
            // Only the instructions file sits directly in SaveDir; the per-case files go to
            // UploadDir.
            Assert.Equal(new[] { "dataseedInstructions.csv" }, Directory.GetFiles(Filepaths.SaveDir).Select(Path.GetFileName));
            Assert.Equal(StateEnum.Ready, operations.GetAggregateState());
            // An empty row list gets null back instead of a task, and nothing is compiled.
            Assert.Null(operations.AggregateRfDataFiles("ClientMgmt", new List<TestCaseTableData>()));
        }

        [Theory]
        [InlineData("ClientMgmt", "name,role\nann\nCreate user WITH name AS ${name}\n", Error.SeedValueCountMismatch)]
        [InlineData("ClientMgmt", "name\nann\nCreate user WITH name AS ${user}\n", Error.HeaderVarDoesNotExist)]
        [InlineData("ClientMgmt", "name\nann\nCreate user WITH name AS ${name\n", Error.InvalidTabVarFormatting)]
        [InlineData("Research", "name\nann\nCreate user WITH name AS ${name}\n", Error.UnhandledProjectName)]
        public async Task BrokenSeedIsAFailureAndTheOtherTestsCompile(string project, string seed, Error error)
        {
            SeedOf100(seed);
            var failures = await operations.AggregateRfDataFiles(project, seededRows);

            // The first failure names case 100. Under ClientMgmt, case 102 still gets its upload
            // file, while under Research the upload folder stays empty.
            Assert.Equal(("100", error), (failures[0].AffectedId, failures[0].Error));
            Assert.Equal(project == "ClientMgmt" ? new[] { "102.csv" } : new string[0], Directory.GetFiles(Filepaths.UploadDir).Select(Path.GetFileName));
            // Any failure leaves the aggregate state Incomplete.
            Assert.Equal(StateEnum.Incomplete, operations.GetAggregateState());
        }

        [Fact]
        public async Task UploadCreatesThenUpdatesOneTabularVariablePerTest()
        {
            await operations.AggregateRfDataFiles("ClientMgmt", seededRows);
            Assert.Empty(await operations.UploadTabVarSet());
            // With nothing compiled since the last upload, UploadTabVarSet returns null.
            Assert.Null(operations.UploadTabVarSet());

            // The new seed changes the role to reader. Uploading again updates the generator named
            // 100 instead of adding one, so only generators 100 and 102 are tabular.
            SeedOf100("name,role\nann,reader\nSet role WITH role AS ${role}\n");
            await operations.AggregateRfDataFiles("ClientMgmt", seededRows);
            Assert.Empty(await operations.UploadTabVarSet());

            var tabular = Generators.GetAll().Where(g => g.generator_type == "tabular").OrderBy(g => g.name).ToList();
            Assert.Equal(new[] { "100", "102" }, tabular.Select(g => g.name));
            Assert.Equal(new[] { "name=ann", "role=reader" }, tabular[0].data.Select(d => $"{d.name}={d.value}"));
            Assert.Equal(new[] { "user=bob", "password=secret1" }, tabular[1].data.Select(d => $"{d.name}={d.value}"));
            // A finished upload empties the upload folder and puts the state back to Start.
            Assert.Empty(Directory.GetFiles(Filepaths.UploadDir));
            Assert.Equal(StateEnum.Start, operations.GetAggregateState());
        }

        [Fact]
        public async Task PurgeEmptiesOnlyTheFilesTheProgramWrites()
        {
            await operations.AggregateRfDataFiles("ClientMgmt", seededRows);
            // A file the program did not write is placed in SaveDir and must survive the purge;
            // the finally removes it even if an assertion fails.
            var usersFile = Path.Combine(Filepaths.SaveDir, "mine.csv");
            File.WriteAllText(usersFile, "x");
            try
            {
                operations.PurgeLocalFileRepo();

                Assert.False(File.Exists(Filepaths.VerbOutFile));
                Assert.Empty(Directory.GetFiles(Filepaths.UploadDir));
                Assert.True(File.Exists(usersFile));
            }
            finally
            {
                File.Delete(usersFile);
            }
        }
    }
}
