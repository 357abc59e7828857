using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.VisualStudio.Services.Common;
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
        /// <summary>
        /// The TFS groups whose members administer this program and may start paid runs.
        /// </summary>
        private const string AdminGroup = "Rainforest Excavator Admins";
        private const string RainforestSecurityGroup = "Rainforest Security Group";

        /// <summary>
        /// The TFS collection to sign in to, read from the TfsCollection setting.
        /// </summary>
        public static string CollectionAddress = ConfigurationManager.AppSettings["TfsCollection"];

        /// <summary>
        /// The signed-in TFS collection; null when signed out.
        /// </summary>
        public static TfsTeamProjectCollection Collection { get; private set; }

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

        private static string vstsToken;

        /// <summary>
        /// The VSTS access token, kept in Filepaths.VSTSTokenFile between starts; "" when none.
        /// </summary>
        public static string GetVSTSAcessToken() => vstsToken ?? (vstsToken = ReadToken(Filepaths.VSTSTokenFile));

        public static void ReplaceVSTSToken(string token)
        {
            vstsToken = token ?? "";
            File.WriteAllText(Filepaths.VSTSTokenFile, vstsToken);
        }

        /// <summary>
        /// Signs in to the TFS collection with the token and reads the signed-in identity's groups.
        /// </summary>
        public static bool VSTSConnect(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            try
            {
                var collection = new TfsTeamProjectCollection(new Uri(CollectionAddress), new VssCredentials(new VssBasicCredential(string.Empty, token)));
                collection.EnsureAuthenticated();
                var identities = collection.GetService<IIdentityManagementService>();
                IsItAdmin = IsMember(identities, AdminGroup, collection.AuthorizedIdentity);
                RainforestSecurityMember = IsMember(identities, RainforestSecurityGroup, collection.AuthorizedIdentity);
                Collection = collection;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsVSTSConnected() => Collection != null;

        public static void VSTSDisconnect()
        {
            Collection = null;
            IsItAdmin = false;
            RainforestSecurityMember = false;
        }

        private static bool IsMember(IIdentityManagementService identities, string groupName, TeamFoundationIdentity identity)
        {
            var group = identities.ReadIdentity(IdentitySearchFactor.DisplayName, groupName, MembershipQuery.Expanded, ReadIdentityOptions.None);
            return group != null && group.Members.Contains(identity.Descriptor);
        }
    }
}
