/*
 * Gives a class a PropertyChanged event plus three ways to raise it: by the caller's member name,
 * by relaying another sender's arguments, or once for each name in a sequence.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace AbpiMdApp
{
    public class PropertyChangedTemplate
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When no argument is passed, CallerMemberName fills in the name of the calling property
        /// or method.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        public void NotifyPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(sender, args);
        }

        public void NotifyPropertyChanged(IEnumerable<string> properties)
        {
            foreach (var property in properties)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
