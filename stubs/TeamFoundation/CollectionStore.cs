// Stand-in for a TFS team project collection's server side (not the real server): the collection
// in memory, loaded from the JSON file that a file: collection address names and shared by every
// connection of the process, so that what one call writes the next one reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.TestManagement.Client;
using Newtonsoft.Json;

namespace TeamFoundationStandIn
{
    public class CollectionData
    {
        private static readonly Dictionary<string, CollectionData> Opened = new Dictionary<string, CollectionData>();

        public List<IdentityData> Identities { get; set; } = new List<IdentityData>();
        public List<ProjectData> Projects { get; set; } = new List<ProjectData>();
        public List<WorkItemData> WorkItems { get; set; } = new List<WorkItemData>();

        public static CollectionData Open(Uri address)
        {
            if (!address.IsFile)
            {
                throw new NotSupportedException("The TFS stand-in opens only file: collection addresses.");
            }
            lock (Opened)
            {
                if (!Opened.TryGetValue(address.LocalPath, out var data))
                {
                    Opened[address.LocalPath] = data = JsonConvert.DeserializeObject<CollectionData>(File.ReadAllText(address.LocalPath));
                }
                return data;
            }
        }

        public WorkItemData Find(int id)
        {
            return WorkItems.SingleOrDefault(w => w.Id == id) ?? throw new ArgumentException($"TF26198: The work item {id} does not exist.");
        }

        /// <summary>
        /// The ids of a suite and of all suites below it.
        /// </summary>
        internal IEnumerable<int> SuiteTree(int suiteId) => new[] { suiteId }.Concat(Find(suiteId).SubSuites.SelectMany(SuiteTree));
    }

    public class IdentityData
    {
        public string Name { get; set; }
        public string Token { get; set; }
        public List<string> Groups { get; set; } = new List<string>();
    }

    public class ProjectData
    {
        public string Name { get; set; }
        public List<PlanData> Plans { get; set; } = new List<PlanData>();
    }

    public class PlanData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int RootSuite { get; set; }
    }

    /// <summary>
    /// A test suite, test case or shared steps work item. Tags are one text, "a; b".
    /// </summary>
    public class WorkItemData
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string Tags { get; set; } = "";
        public List<int> SubSuites { get; set; } = new List<int>();
        public List<int> TestCases { get; set; } = new List<int>();
        /// <summary>
        /// A suite's test points: the most recent outcome of each of its test cases.
        /// </summary>
        public Dictionary<int, TestOutcome> Outcomes { get; set; } = new Dictionary<int, TestOutcome>();
        public List<StepData> Steps { get; set; } = new List<StepData>();
        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();
    }

    /// <summary>
    /// A step (action, expected result) or a reference to a shared steps work item.
    /// </summary>
    public class StepData
    {
        public string Action { get; set; }
        public string Expected { get; set; }
        public int? SharedStep { get; set; }
    }

    public class AttachmentData
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }
}
