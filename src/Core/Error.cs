namespace RainforestExcavator.Core
{
    /// <summary>
    /// What went wrong in a service call; ServiceException carries one and a text for it.
    /// </summary>
    public enum Error
    {
        Undetermined,
        InvalidTabVarFormatting,
        HeaderVarDoesNotExist,
        UnhandledProjectName,
        CustomVariableNameDescBlank,
        CustomVariableValueBlank,
        CustomVariableDoesNotExist,
        FailedRunStart,
        EmptyExpectedResult,
        SmartFolderTagBlank,
        FailedSmartFolderCreate,
        FailedSmartFolderDelete,
        EnvironmentNotFound,
        EnvironmentAmbiguous,
        SmartFolderTagMissing,
        SmartFolderTagRepeated,
        SmartFolderNotFound,
        FailedRunAbort,
        RunNotFinished,
        RunAborted,
        NoRunResult,
        NoDataSeed,
        SeedValueCountMismatch
    }
}
