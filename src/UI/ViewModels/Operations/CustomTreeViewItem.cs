using System.Collections.Generic;

namespace RainforestExcavator.UI.ViewModels.Operations
{
    /// <summary>
    /// A TFS test suite in the suite tree: its id, title, work-item tags and sub-suites.
    /// </summary>
    public class CustomTreeViewItem
    {
        public int suiteId { get; set; }
        public string Title { get; set; }
        public List<string> suiteTags { get; set; } = new List<string>();
        public List<CustomTreeViewItem> Children { get; set; } = new List<CustomTreeViewItem>();
    }
}
