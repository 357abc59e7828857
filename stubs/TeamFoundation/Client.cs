// Stand-in for the TFS client library (not the real library): the connection to a team project
// collection, work items and identities, with only the members this program calls. The
// collection behind them is the in-memory one of CollectionStore.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Services.Common;
using TeamFoundationStandIn;

namespace Microsoft.VisualStudio.Services.Common
{
    public class VssBasicCredential
    {
        /// <summary>
        /// The user name is discarded in this stub; the real credential sends it with the password
        /// for basic authentication, while here identities are matched by the password alone.
        /// </summary>
        public VssBasicCredential(string userName, string password)
        {
            Password = password;
        }

        internal string Password { get; }
    }

    public class VssCredentials
    {
        public VssCredentials(VssBasicCredential credential)
        {
            Credential = credential;
        }

        internal VssBasicCredential Credential { get; }
    }
}

namespace Microsoft.TeamFoundation
{
    public class TeamFoundationServerUnauthorizedException : Exception
    {
        public TeamFoundationServerUnauthorizedException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.TeamFoundation.Client
{
    public class TfsTeamProjectCollection
    {
        private readonly CollectionData data;
        private readonly string token;

        public TfsTeamProjectCollection(Uri uri, VssCredentials credentials)
        {
            data = CollectionData.Open(uri);
            token = credentials.Credential.Password;
        }

        public TeamFoundationIdentity AuthorizedIdentity { get; private set; }

        public void EnsureAuthenticated()
        {
            var identity = data.Identities.FirstOrDefault(i => i.Token == token)
                ?? throw new TeamFoundationServerUnauthorizedException("TF30063: You are not authorized to access the collection.");
            AuthorizedIdentity = new TeamFoundationIdentity(identity.Name, new IdentityDescriptor[0]);
        }

        public T GetService<T>()
        {
            if (AuthorizedIdentity == null)
            {
                throw new TeamFoundationServerUnauthorizedException("The collection is not authenticated.");
            }
            object service = typeof(T) == typeof(WorkItemStore) ? new WorkItemStore(data)
                : typeof(T) == typeof(ITestManagementService) ? new TestManagementService(data)
                : typeof(T) == typeof(IIdentityManagementService) ? (object)new IdentityManagementService(data)
                : throw new NotSupportedException(typeof(T).Name);
            return (T)service;
        }
    }
}

namespace Microsoft.TeamFoundation.Framework.Common
{
    public enum IdentitySearchFactor
    {
        AccountName,
        DisplayName
    }

    public enum MembershipQuery
    {
        None,
        Direct,
        Expanded
    }

    public enum ReadIdentityOptions
    {
        None
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public class IdentityDescriptor
    {
        public IdentityDescriptor(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public override bool Equals(object obj) => obj is IdentityDescriptor other && other.Identifier == Identifier;

        public override int GetHashCode() => Identifier.GetHashCode();
    }

    public class TeamFoundationIdentity
    {
        internal TeamFoundationIdentity(string name, IdentityDescriptor[] members)
        {
            Descriptor = new IdentityDescriptor(name);
            Members = members;
        }

        public IdentityDescriptor Descriptor { get; }
        public IdentityDescriptor[] Members { get; }
    }

    public interface IIdentityManagementService
    {
        TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership, ReadIdentityOptions readOptions);
    }

    internal class IdentityManagementService : IIdentityManagementService
    {
        private readonly CollectionData data;

        internal IdentityManagementService(CollectionData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Finds a group by its name, with the identities that belong to it; null when no one does.
        /// </summary>
        public TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership, ReadIdentityOptions readOptions)
        {
            // This stub ignores the search factor, membership query and read options, matches the
            // value only against group names, and gives null for a group with no members; the real
            // service searches by the given factor and returns an existing group even when it is
            // empty.
            var members = data.Identities.Where(i => i.Groups.Contains(factorValue)).Select(i => new IdentityDescriptor(i.Name)).ToArray();
            return members.Any() ? new TeamFoundationIdentity(factorValue, members) : null;
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class Project
    {
        public string Name { get; internal set; }
    }

    public class WorkItemStore
    {
        private readonly CollectionData data;

        internal WorkItemStore(CollectionData data)
        {
            this.data = data;
        }

        public IEnumerable<Project> Projects => data.Projects.Select(p => new Project { Name = p.Name }).ToList();

        public WorkItem GetWorkItem(int id) => new WorkItem(data.Find(id));
    }

    /// <summary>
    /// A work item as read; its tags go back to the collection on Save.
    /// </summary>
    public class WorkItem
    {
        private readonly WorkItemData data;

        internal WorkItem(WorkItemData data)
        {
            this.data = data;
            Tags = data.Tags;
        }

        public int Id => data.Id;
        public string Tags { get; set; }

        /// <summary>
        /// Only the tags are written back here, without the field validation the real Save
        /// performs.
        /// </summary>
        public void Save()
        {
            lock (data)
            {
                data.Tags = Tags;
            }
        }
    }
}
