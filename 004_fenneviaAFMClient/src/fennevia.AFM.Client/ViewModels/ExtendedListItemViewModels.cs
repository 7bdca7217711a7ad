/*
 * An observable collection of list items that can also be indexed by Name, returning the first
 * match or null.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace fennevia.AFM.Client.ViewModels
{
    public class ExtendedListItemViewModels : ObservableCollection<ExtendedListItemViewModel>
    {
        public ExtendedListItemViewModel this[string name]
        {
            get { return this.Where(item => item.Name == name).FirstOrDefault(); }
        }
    }
}
