/*
 * Wraps one BillingItemInfo of the chosen activity type for editing. The quantity is kept as the
 * typed text and is parsed only when validity is checked or the line is turned back into a
 * BillingItemInfo. Each assignment of QuantityToSave publishes ChangeSaveActivityEvent with the
 * current validity, which BookActivityViewModel uses to re-evaluate its save command.
 * ToBillingItemInfo copies the type's fields into a new object with the parsed quantity and, when
 * AddDescription is on, the user's own description.
 */
using System.Globalization;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// One billing line of an activity being booked: its quantity and, when added, its own
    /// description. A change of the quantity tells whether the activity can be saved.
    /// </summary>
    public class BillingItemViewModel : ViewModelBase
    {
        private readonly IMessageBroker _messageBroker;
        private BillingItemInfo _billingItemType;
        private int _idToShow;
        private bool _addDescription;
        private string _descriptionSave;
        private string _quantityToSave;

        public BillingItemViewModel(IMessageBroker messageBroker)
        {
            _messageBroker = messageBroker;
        }

        public BillingItemInfo BillingItemType
        {
            get { return _billingItemType; }
            set
            {
                // UnitMeasure is derived from the type, so its change is raised only when the type
                // really changed.
                if (SetProperty(ref _billingItemType, value))
                {
                    OnPropertyChanged(nameof(UnitMeasure));
                }
            }
        }

        public int IdToShow
        {
            get { return _idToShow; }
            set { SetProperty(ref _idToShow, value); }
        }

        public bool AddDescription
        {
            get { return _addDescription; }
            set { SetProperty(ref _addDescription, value); }
        }

        public string DescriptionSave
        {
            get { return _descriptionSave; }
            set { SetProperty(ref _descriptionSave, value); }
        }

        public string QuantityToSave
        {
            get { return _quantityToSave; }
            set
            {
                // The publish below runs on every assignment, even when the text is unchanged, and
                // is skipped when no broker was given.
                SetProperty(ref _quantityToSave, value);
                _messageBroker?.Publish<ChangeSaveActivityEvent, ChangeCanSaveActivityEventArgs>(new ChangeCanSaveActivityEventArgs { Enabled = IsValid });
            }
        }

        public string UnitMeasure
        {
            // With no type the text is just "()".
            get { return "(" + BillingItemType?.UnitMeasure + ")"; }
        }

        /// <summary>
        /// Whether the quantity is a number not below zero.
        /// </summary>
        public bool IsValid
        {
            get { return TryGetQuantity(out _); }
        }

        /// <summary>
        /// The line as it is booked.
        /// </summary>
        public BillingItemInfo ToBillingItemInfo()
        {
            // A missing type yields a line whose copied fields all keep their defaults.
            var type = BillingItemType ?? new BillingItemInfo();
            // The validity result is ignored here; text that does not parse gives 0, because
            // double.TryParse sets 0 when it fails.
            TryGetQuantity(out var quantity);
            return new BillingItemInfo
            {
                ID = type.ID,
                IDType = type.IDType,
                Kind = type.Kind,
                Quantity = quantity,
                UnitMeasure = type.UnitMeasure,
                Description = AddDescription ? DescriptionSave : type.Description,
                BillingCategory = type.BillingCategory
            };
        }

        private bool TryGetQuantity(out double quantity)
        {
            // A comma is treated as the decimal mark and surrounding blanks are dropped, so " 2,5
            // " becomes "2.5" and parses to 2.5; null or empty text fails, and "-1" parses but
            // fails the not-negative test.
            var text = (QuantityToSave ?? string.Empty).Trim().Replace(',', '.');
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out quantity) && quantity >= 0;
        }
    }
}
