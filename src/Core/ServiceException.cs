/*
 * Gives a failure that the user is told about an Error code, an optional message and an optional
 * id of the item it concerns. Message is worked out on each read: the given message if there is
 * one, else the fixed text for the Error from a static table. The batch loops in Operations catch
 * these per item, set AffectedId to the failing TFS id and gather them into the list they return.
 */
using System;
using System.Collections.Generic;

namespace RainforestExcavator.Core
{
    /// <summary>
    /// A failure the user is told about. Message is the given message, else the text of the Error.
    /// </summary>
    public class ServiceException : Exception
    {
        /// <summary>
        /// The table holds a text for each Error member. A member added without a text here makes
        /// Message throw KeyNotFoundException whenever no message was given.
        /// </summary>
        private static readonly Dictionary<Error, string> Texts = new Dictionary<Error, string>
        {
            { Error.Undetermined, "Rainforest sent a response that could not be read." },
            { Error.InvalidTabVarFormatting, "A data seed line has a badly formed ${...} variable." },
            { Error.HeaderVarDoesNotExist, "A data seed line uses a variable that its header does not name." },
            { Error.UnhandledProjectName, "The project has no Rainforest short name." },
            { Error.CustomVariableNameDescBlank, "A custom variable needs a name and a description." },
            { Error.CustomVariableValueBlank, "Rainforest refused the variable: its name is taken already, or its name, description or a value is blank." },
            { Error.CustomVariableDoesNotExist, "The custom variable does not exist in Rainforest." },
            { Error.FailedRunStart, "Rainforest could not start the run." },
            { Error.EmptyExpectedResult, "A test step has no expected result." },
            { Error.SmartFolderTagBlank, "Every condition of a smart folder needs a tag." },
            { Error.FailedSmartFolderCreate, "Rainforest could not create the smart folder." },
            { Error.FailedSmartFolderDelete, "Rainforest could not delete the smart folder." },
            { Error.EnvironmentNotFound, "Rainforest has no environment named as the suite's env: tag." },
            { Error.EnvironmentAmbiguous, "Several Rainforest environments are named as the suite's env: tag." },
            { Error.SmartFolderTagMissing, "Error: No smart folder tag (SFID<folder id>) found." },
            { Error.SmartFolderTagRepeated, "Error: The suite has more than one smart folder tag." },
            { Error.SmartFolderNotFound, "Error: Rainforest has no smart folder with the suite's SFID." },
            { Error.FailedRunAbort, "Rainforest could not abort the run." },
            { Error.RunNotFinished, "The run has not finished yet; sync its results once it is complete." },
            { Error.RunAborted, "The run was aborted, so it has no results to sync." },
            { Error.NoRunResult, "The test has no run result on that browser yet." },
            { Error.NoDataSeed, "The test case has no .csv data seed attachment." },
            { Error.SeedValueCountMismatch, "The data seed's second line does not hold one value for each name of its first line." }
        };

        /// <summary>
        /// Null means Message falls back to the table text.
        /// </summary>
        private readonly string message;

        public Error Error { get; }
        /// <summary>
        /// This can be set after construction so a caller can stamp the id on an exception thrown
        /// deeper down. For example, CopyTestToRainforest sets it to the test case's TFS id.
        /// </summary>
        public string AffectedId { get; set; }
        /// <summary>
        /// Only null falls back to the table. For example, AbortRun passes the HTTP error's own
        /// message, which is then shown in place of "Rainforest could not abort the run."
        /// </summary>
        public override string Message => message ?? Texts[Error];

        /// <summary>
        /// FindSmartFolderPair passes the suite id here, while NoDataSeed and several others pass
        /// only the Error.
        /// </summary>
        public ServiceException(Error error, string affectedId = null, string message = null)
        {
            Error = error;
            AffectedId = affectedId;
            this.message = message;
        }
    }
}
