/*
 * Relative endpoint paths for the Rainforest API, grouped by resource into nested classes. Paths
 * containing # are single-record forms of the plain collection paths, such as 1/tests/#.json
 * beside 1/tests.json. Several fields hold the same string as another field.
 */
namespace RainforestExcavator.Core
{
    static class URIS
    {
        public class Rainforest
        {
            public class Tests
            {
                public static readonly string GetAllTests = "1/tests.json";
                public static readonly string TestTags = "1/tests/tags.json";
                public static readonly string TestsCopy = "1/tests/duplicate.json";
                public static readonly string GetSingleTest = "1/tests/#.json";
                public static readonly string DeleteSingleTest = "1/tests/#.json";
                public static readonly string TestHistory = "1/tests/#/history.json";
                public static readonly string TestLog = "1/tests/#/log.json";
                public static readonly string TestFile = "1/tests/#/file.json";
                /// <summary>
                /// CreateTest copies GetAllTests when the type initializes. Static initializers run
                /// in textual order, so moving this line above GetAllTests would leave it null.
                /// </summary>
                public static readonly string CreateTest = GetAllTests;
            }

            public class Runs
            {
                public static readonly string GetAllRuns = "1/runs.json";
                public static readonly string GetSingleRun = "1/runs/#.json";
                /// <summary>
                /// As with CreateTest, CreateRun and AbortRun must stay below the fields they copy,
                /// or they read null at initialization.
                /// </summary>
                public static readonly string CreateRun = GetAllRuns;
                public static readonly string AbortRun = GetSingleRun;
            }

            public class Folders
            {
                public static readonly string GetAllFolders = "1/folders.json";
                public static readonly string GetSingleFolder = "1/folders/#.json";
                /// <summary>
                /// Unlike the other folder paths, CreateFolder and UpdateFolder have no .json
                /// suffix.
                /// </summary>
                public static readonly string CreateFolder = "1/folders";
                public static readonly string UpdateFolder = "1/folders/#";
            }

            public class Environments
            {
                public static readonly string GetAllEnvironments = "1/environments.json";
                public static readonly string GetSingleEnvironment = "1/environments/#.json";
            }

            public class Usage
            {
                public static readonly string GetUsage = "1/usage.json";
            }

            public class Generators
            {
                public static readonly string AllGenerators = "1/generators.json";
                public static readonly string SingleGenerator = "1/generators/#.json";
            }
        }

        public class Tfs
        {
           
        }

    }
}
