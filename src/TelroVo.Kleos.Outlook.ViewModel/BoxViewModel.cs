/*
 * Builds a tree of nodes, each pointing to its parent and holding an observable list of children.
 * Setting IsExpanded to true also sets the parent's IsExpanded, which for a BoxViewModel parent
 * repeats upward until a node that is already expanded. On a lazily built node the first expansion
 * removes the shared placeholder and calls LoadChildren, which subclasses override.
 * ToFlattenedStructure walks the subtree depth-first, skipping the placeholder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A node of the filing tree (a case, a folder, an attachment row). A node made with lazy
    /// loading holds one placeholder child until it is first expanded.
    /// </summary>
    public class BoxViewModel : ViewModelBase, IHierarchicalViewModel
    {
        /// <summary>
        /// One instance is shared by every lazy node; Collect recognizes it by reference, so it
        /// never appears in a flattened result.
        /// </summary>
        private static readonly BoxViewModel LazyPlaceholder = new BoxViewModel();

        private int _id;
        private string _name;
        private string _description;
        private string _folderName;
        private bool _thereIsDescription;
        private bool _isAreaSelected;
        private bool _isExpanded;
        private bool _isSelected;
        private IHierarchicalViewModel _parent;

        public BoxViewModel(IHierarchicalViewModel parent, bool containsLazyLoading = false)
        {
            _parent = parent;
            Children = new ObservableCollection<IHierarchicalViewModel>();
            if (containsLazyLoading)
            {
                // The placeholder gives the node one child before anything is loaded.
                Children.Add(LazyPlaceholder);
            }

            // Removing the description also clears its text.
            AddDescriptionToAttachmentCommand = new DelegateCommand(() => ThereIsDescription = true);
            RemoveDescriptionToAttachmentCommand = new DelegateCommand(() =>
            {
                ThereIsDescription = false;
                Description = string.Empty;
            });
        }

        /// <summary>
        /// Used only for the placeholder: it has no parent and its two commands stay null.
        /// </summary>
        private BoxViewModel()
        {
            Children = new ObservableCollection<IHierarchicalViewModel>();
        }

        public virtual int ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public virtual string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public string FolderName
        {
            get { return _folderName; }
            set { SetProperty(ref _folderName, value); }
        }

        public bool ThereIsDescription
        {
            get { return _thereIsDescription; }
            set { SetProperty(ref _thereIsDescription, value); }
        }

        public bool IsAreaSelected
        {
            get { return _isAreaSelected; }
            set { SetProperty(ref _isAreaSelected, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Only a change to true acts; collapsing, or setting true on a node already
                // expanded, does nothing.
                if (SetProperty(ref _isExpanded, value) && value)
                {
                    if (_parent != null)
                    {
                        _parent.IsExpanded = true;
                    }

                    // Remove succeeds only while the placeholder is still there, so LoadChildren
                    // runs once, on the first expansion.
                    if (Children.Remove(LazyPlaceholder))
                    {
                        LoadChildren();
                    }
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public IHierarchicalViewModel Parent
        {
            get { return _parent; }
            set { SetProperty(ref _parent, value); }
        }

        public ObservableCollection<IHierarchicalViewModel> Children { get; }

        public DelegateCommand AddDescriptionToAttachmentCommand { get; }

        public DelegateCommand RemoveDescriptionToAttachmentCommand { get; }

        /// <summary>
        /// This node and all its descendants, parents before their children.
        /// </summary>
        public IEnumerable<IHierarchicalViewModel> ToFlattenedStructure()
        {
            // With a predicate that accepts everything, every real node of the subtree is
            // returned.
            return ToFlattenedStructure(x => true);
        }

        /// <summary>
        /// The nodes of this subtree, this node included, that satisfy the predicate.
        /// </summary>
        public IEnumerable<IHierarchicalViewModel> ToFlattenedStructure(Func<IHierarchicalViewModel, bool> predicate)
        {
            var nodes = new List<IHierarchicalViewModel>();
            // Nodes are added in pre-order: a node before its children, children in collection
            // order.
            Collect(this, predicate, nodes);
            return nodes;
        }

        /// <summary>
        /// Fills the children of a lazily loaded node when it is first expanded.
        /// </summary>
        protected virtual void LoadChildren()
        {
        }

        private static void Collect(IHierarchicalViewModel node, Func<IHierarchicalViewModel, bool> predicate, List<IHierarchicalViewModel> nodes)
        {
            // The placeholder has no children, so returning here also ends that branch.
            if (ReferenceEquals(node, LazyPlaceholder))
            {
                return;
            }

            if (predicate(node))
            {
                nodes.Add(node);
            }

            // The walk iterates a copy of Children, so a change to the collection during the walk
            // does not break the enumeration.
            foreach (var child in node.Children.ToList())
            {
                Collect(child, predicate, nodes);
            }
        }
    }
}
