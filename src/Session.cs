using System;
using System.Collections.Generic;
using RainforestExcavator.Services.Rainforest.JsonObjects;
using RainforestExcavator.UI.ViewModels;

namespace RainforestExcavator
{
    /// <summary>
    /// The signed-in connections to Rainforest and TFS, shared by the whole program, and what one
    /// page works on.
    /// </summary>
    public class Session
    {
        private const string RainforestIssue = "Rainforest stand-in server, the API address setting, and the dashboard jobs";
        private const string TfsIssue = "TFS stand-in, VSTS sign-in, and browsing projects, plans, suites and test cases";

        public static ContentPageViewModel workingTab;
        public static bool IsItAdmin { get; private set; }
        public static bool RainforestSecurityMember { get; private set; }

        public Services.Rainforest.JsonObjects.Environment workingEnvironment;
        public KeyValuePair<string, string> workingSmartFolder;

        public static string GetRFClientToken() => throw new NotImplementedException(RainforestIssue);
        public static void ReplaceRFToken(string token) => throw new NotImplementedException(RainforestIssue);
        public static bool CheckRFConnectivity() => throw new NotImplementedException(RainforestIssue);
        public static string GetVSTSAcessToken() => throw new NotImplementedException(TfsIssue);
        public static void ReplaceVSTSToken(string token) => throw new NotImplementedException(TfsIssue);
        public static bool VSTSConnect(string token) => throw new NotImplementedException(TfsIssue);
        public static bool IsVSTSConnected() => throw new NotImplementedException(TfsIssue);
        public static void VSTSDisconnect() => throw new NotImplementedException(TfsIssue);
    }
}
