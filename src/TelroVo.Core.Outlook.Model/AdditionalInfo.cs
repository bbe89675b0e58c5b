namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// What the user chose for a mail beyond its case and folder: the further steps to offer after filing.
    /// </summary>
    public class AdditionalInfo
    {
        public bool ShowAdditionalSteps { get; set; }
        public CaseInfo CaseDTO { get; set; }
        public FolderInfo FolderDTO { get; set; }
    }
}
