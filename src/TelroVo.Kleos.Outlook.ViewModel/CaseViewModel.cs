using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A case on a filing: the box whose first child is the row of the folder the mail goes into.
    /// </summary>
    public class CaseViewModel : BoxViewModel
    {
        private string _reference;
        private int _folderID;
        private double _capOnFees;
        private double _capOnHours;

        public CaseViewModel()
            : base(null)
        {
        }

        /// <summary>
        /// The box of the case for a filing into the folder; with importAsDetached, the mail's
        /// attachments get rows of their own, so the box opens expanded.
        /// </summary>
        public CaseViewModel(IHierarchicalViewModel parent, CaseInfo caseDto, FolderInfo folderDto, bool importAsDetached, ILocalizationService localizationService, IMessageBroker messageBroker)
            : base(parent)
        {
            CaseDTO = caseDto;
            FolderDTO = folderDto;
            if (caseDto != null)
            {
                ID = caseDto.ID;
                Name = caseDto.Name;
                Reference = caseDto.Reference;
                Description = caseDto.Description;
                CapOnFees = caseDto.CapOnFees;
                CapOnHours = caseDto.CapOnHours;
            }

            if (folderDto != null)
            {
                FolderID = folderDto.ID;
                FolderName = folderDto.Name;
                Children.Add(new FolderViewModel(folderDto, this, true, localizationService));
            }

            IsExpanded = importAsDetached;
        }

        public CaseInfo CaseDTO { get; set; }

        public FolderInfo FolderDTO { get; set; }

        public string Reference
        {
            get { return _reference; }
            set { SetProperty(ref _reference, value); }
        }

        public int FolderID
        {
            get { return _folderID; }
            set { SetProperty(ref _folderID, value); }
        }

        public double CapOnFees
        {
            get { return _capOnFees; }
            set { SetProperty(ref _capOnFees, value); }
        }

        public double CapOnHours
        {
            get { return _capOnHours; }
            set { SetProperty(ref _capOnHours, value); }
        }
    }
}
