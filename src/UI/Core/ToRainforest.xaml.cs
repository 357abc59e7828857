/*
 * Only loads this page's XAML markup and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace RainforestExcavator.Core
{
    public partial class ToRainforest : Page
    {
        public ToRainforest()
        {
            InitializeComponent();
        }
    }
}
