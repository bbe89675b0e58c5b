/*
 * A node in a tree of view models: its parent, its children in an observable collection that
 * reports changes, and its expanded and selected state.
 */
using System.Collections.ObjectModel;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IHierarchicalViewModel
    {
        IHierarchicalViewModel Parent { get; set; }

        ObservableCollection<IHierarchicalViewModel> Children { get; }

        bool IsExpanded { get; set; }

        bool IsSelected { get; set; }
    }
}
