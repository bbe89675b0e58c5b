/*
 * Holds one node of a tree question, with child nodes so the tree can nest. A chosen node's Id is
 * what GetInnerObject writes into the answer, and IsChecked raises change notifications when set.
 */
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail.Helpers
{
    /// <summary>
    /// One node of a tree question.
    /// </summary>
    public class TreeItemWrapper : ViewModelBase
    {
        private bool _isChecked;
        private bool _isExpanded;

        public string Id { get; set; }

        public string Text { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        /// <summary>
        /// Starts as an empty list, so a leaf has no children rather than null.
        /// </summary>
        public List<TreeItemWrapper> Children { get; set; } = new List<TreeItemWrapper>();
    }
}
