/*
 * Holds application-wide file and folder paths, all built when the type first loads from the
 * application's base directory.
 */
using System;

namespace RainforestExcavator.Core
{
    public class Filepaths
    {
        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string OutDir = $@"{BaseDir}Output\";
        public static readonly string UploadDir = $@"{OutDir}Upload\";
        public static readonly string AggrStateFile = $@"{BaseDir}\AggrState.txt";
        public static readonly string VerbOutFile = $@"{OutDir}\dataseedInstructions.csv";
        public static readonly string GenericOutFile = $@"{OutDir}\genericUserPool.csv";
        public static readonly string RFTokenFile = $@"{BaseDir}\RFToken.txt";
        public static readonly string VSTSTokenFile = $@"{BaseDir}\VSTSToken.txt";

        /// <summary>
        /// SaveDir is the only field that can be reassigned. It starts equal to OutDir, and the
        /// readonly paths built from OutDir do not follow later changes to it.
        /// </summary>
        public static string SaveDir = OutDir;
    }
}
