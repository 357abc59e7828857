/*
 * Only loads this user control's XAML markup and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace RainforestExcavator.Core
{
    public partial class ErrorDialogContent : UserControl
    {
        public ErrorDialogContent()
        {
            InitializeComponent();
        }
    }
}
