/*
 * Wraps one stored record or folder as a node of the records tree and builds its child nodes
 * recursively from the record's SubItems when it is constructed. A check change runs down the
 * whole subtree before this node raises its own notification, so one set on a folder checks or
 * unchecks every record below it. Expansion state is only stored and notified.
 */
using Evritra.Voice.VoiceViewModel.Model.HistoryStore;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evritra.Voice.VoiceViewModel.ViewModel.MeetingRecords
{
    /// <summary>
    /// A record or a folder in the records tree; checking a folder checks the records in it.
    /// </summary>
    public class RecordsHistoryInfo : ViewModelBase
    {
        private bool _isChecked;
        private bool _isExpanded;

        public RecordsHistoryInfo(HistoryProperty property)
        {
            Property = property;
            // A null SubItems gives an empty Children; children are built once here, so later
            // changes to SubItems do not show in the tree.
            Children = new ObservableCollection<RecordsHistoryInfo>((property.SubItems ?? Enumerable.Empty<HistoryProperty>()).Select(p => new RecordsHistoryInfo(p)));
        }

        public HistoryProperty Property { get; }

        public ObservableCollection<RecordsHistoryInfo> Children { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // A child's setter recurses in turn; nothing runs upward, so unchecking one child
                // leaves its folder checked.
                foreach (var child in Children)
                {
                    child.IsChecked = value;
                }
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
    }
}
