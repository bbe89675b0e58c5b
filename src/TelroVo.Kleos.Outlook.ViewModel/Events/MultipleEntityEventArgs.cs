using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class MultipleEntityEventArgs
    {
        /// <summary>
        /// For each view model of the wizard (by type name), whether its entity was saved.
        /// </summary>
        public Dictionary<string, bool> SavedEntity { get; set; } = new Dictionary<string, bool>();
    }
}
