using System.Windows.Controls;

namespace RainforestExcavator.Core
{
    public partial class RunsPage : Page
    {
        public RunsPage()
        {
            InitializeComponent();
        }
    }
}
