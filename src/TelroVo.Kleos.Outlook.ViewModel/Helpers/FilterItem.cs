/*
 * Holds one filter entry with a key, a comma-separated Value and a selection flag. Values is
 * recomputed from Value on every read, and changing Value also raises Values.
 */
using System.Collections.Generic;
using System.Linq;

namespace TelroVo.Kleos.Outlook.ViewModel.Helpers
{
    /// <summary>
    /// One entry of a filter list: a key and the comma-separated values it stands for.
    /// </summary>
    public class FilterItem : ViewModelBase
    {
        private string _key;
        private string _value;
        private bool _selected;

        public string Key
        {
            get { return _key; }
            set { SetProperty(ref _key, value); }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (SetProperty(ref _value, value))
                {
                    // Values has no field of its own, so its change is raised here.
                    OnPropertyChanged(nameof(Values));
                }
            }
        }

        public IEnumerable<string> Values
        {
            get
            {
                // " a., b ,,c" gives "a", "b", "c". Each piece is trimmed, then loses its trailing
                // dots, and empty pieces are dropped. A null Value gives an empty list, and each
                // read builds a new list.
                return (Value ?? string.Empty)
                    .Split(',')
                    .Select(x => x.Trim().TrimEnd('.'))
                    .Where(x => x.Length > 0)
                    .ToList();
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }
    }
}
