/*
 * Keeps a shared count of background tasks, raised by AddTask and lowered by RemoveTask, each also
 * setting the main view model's spinner flag.
 */
using System.Threading;
using RainforestExcavator.UI.ViewModels;

namespace RainforestExcavator.Core
{
    /// <summary>
    /// Counts the running background tasks; every change makes the main view model raise SpinnerOn.
    /// </summary>
    public class TaskManager
    {
        private readonly MainWindowViewModel mainWindowViewModel;
        private int runningTasks;

        public TaskManager(MainWindowViewModel mainWindowViewModel)
        {
            this.mainWindowViewModel = mainWindowViewModel;
        }

        public bool HasRunningTasks => runningTasks > 0;

        public void AddTask()
        {
            // Interlocked keeps the count right when tasks start or end on different threads at
            // once.
            Interlocked.Increment(ref runningTasks);
            mainWindowViewModel.SpinnerOn = true;
        }

        public void RemoveTask()
        {
            Interlocked.Decrement(ref runningTasks);
            mainWindowViewModel.SpinnerOn = false;
        }
    }
}
