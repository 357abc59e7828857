using System.Collections.Generic;

namespace RainforestExcavator.UI.ViewModels.Operations
{
    /// <summary>
    /// A TFS test suite in the suite tree: its id, title, work-item tags and sub-suites. A refresh
    /// changes them in place, so each change is told to the view.
    /// </summary>
    public class CustomTreeViewItem : ViewModelBase
    {
        private string title;
        private List<string> tags = new List<string>();
        private List<CustomTreeViewItem> children = new List<CustomTreeViewItem>();

        public int suiteId { get; set; }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public List<string> suiteTags
        {
            get => tags;
            set
            {
                tags = value;
                RaisePropertyChanged("suiteTags");
            }
        }

        public List<CustomTreeViewItem> Children
        {
            get => children;
            set
            {
                children = value;
                RaisePropertyChanged("Children");
            }
        }
    }
}
