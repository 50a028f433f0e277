using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MireLio.Util
{
    /// <summary>
    /// This implements the ObservableObject class aiding in the property changed event handling
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// A custom event declaration
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A delegate method that handles event when a property changes
        /// </summary>
        /// <param name="propertyname"></param>
        public void NotifyPropertyChanged([CallerMemberName] string propertyname = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }
}
