using System.Windows;

namespace RainforestExcavator
{
    public partial class App : Application
    {
    }
}
