/*
 * Code-behind for the admin settings window; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using MahApps.Metro.Controls;
using RainforestExcavator.UI.ViewModels;

namespace RainforestExcavator.Core
{
    /// <summary>
    /// Interaction logic for AdminSettingWindow.xaml
    /// </summary>
    public partial class AdminSettingWindow 
    {
        public AdminSettingWindow()
        {
            InitializeComponent();
        }
    }
}
