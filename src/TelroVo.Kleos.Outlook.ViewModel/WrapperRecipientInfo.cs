using System.Collections.Generic;
using System.Linq;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A party of a case as the recipient list shows it, with the addresses it can be written to.
    /// </summary>
    public class WrapperRecipientInfo : ViewModelBase
    {
        private string _name;
        private IEnumerable<RecipientInfo> _emails;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public IEnumerable<RecipientInfo> Emails
        {
            get { return _emails; }
            set
            {
                if (SetProperty(ref _emails, value))
                {
                    OnPropertyChanged(nameof(HasEmail));
                }
            }
        }

        public bool HasEmail
        {
            get { return Emails?.Any(x => !string.IsNullOrEmpty(x.Email)) == true; }
        }
    }
}
