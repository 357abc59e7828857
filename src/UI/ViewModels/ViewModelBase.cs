/*
 * Base for the view models, supplying PropertyChanged and a shared IsBusy flag that raises it on
 * every set.
 */
namespace RainforestExcavator.UI.ViewModels
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private bool isBusy;

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                isBusy = value;
                RaisePropertyChanged(nameof(this.IsBusy));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing is raised; a caller that omits the
        /// name gets its own member name.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
