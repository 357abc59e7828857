// Stand-in for the TFS client library (not the real library): its types and members that this
// program calls.
namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class Project
    {
        public string Name { get; set; }
    }
}

namespace Microsoft.TeamFoundation.TestManagement.Client
{
    public interface ITestPlan
    {
        int Id { get; }
        string Name { get; }
    }
}
