using System;
using System.Collections.Generic;
using System.IO;
using RainforestExcavator.Core;
using RainforestExcavator.Services.Rainforest;
using RainforestExcavator.UI.ViewModels;

namespace RainforestExcavator
{
    /// <summary>
    /// The signed-in connections to Rainforest and TFS, shared by the whole program, and what one
    /// page works on.
    /// </summary>
    public class Session
    {
        private const string TfsIssue = "TFS stand-in, VSTS sign-in, and browsing projects, plans, suites and test cases";

        public static ContentPageViewModel workingTab;
        public static bool IsItAdmin { get; private set; }
        public static bool RainforestSecurityMember { get; private set; }

        public Services.Rainforest.JsonObjects.Environment workingEnvironment;
        public KeyValuePair<string, string> workingSmartFolder;

        private static string rfToken;

        /// <summary>
        /// The Rainforest client token, kept in Filepaths.RFTokenFile between starts; "" when none.
        /// </summary>
        public static string GetRFClientToken() => rfToken ?? (rfToken = ReadToken(Filepaths.RFTokenFile));

        public static void ReplaceRFToken(string token)
        {
            rfToken = token ?? "";
            File.WriteAllText(Filepaths.RFTokenFile, rfToken);
        }

        /// <summary>
        /// True when a Rainforest call with the stored token succeeds.
        /// </summary>
        public static bool CheckRFConnectivity()
        {
            try
            {
                Usage.Get();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string ReadToken(string file) => File.Exists(file) ? File.ReadAllText(file).Trim() : "";

        public static string GetVSTSAcessToken() => throw new NotImplementedException(TfsIssue);
        public static void ReplaceVSTSToken(string token) => throw new NotImplementedException(TfsIssue);
        public static bool VSTSConnect(string token) => throw new NotImplementedException(TfsIssue);
        public static bool IsVSTSConnected() => throw new NotImplementedException(TfsIssue);
        public static void VSTSDisconnect() => throw new NotImplementedException(TfsIssue);
    }
}
