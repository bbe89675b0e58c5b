/*
 * Holds one choice of a list question. ListMapper writes its Id into the answer and, for
 * multi-selection, reads IsChecked to decide which choices count.
 */
namespace TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail.Helpers
{
    /// <summary>
    /// One choice of a list question.
    /// </summary>
    public class ListItem : ViewModelBase
    {
        private bool _isChecked;

        public string Id { get; set; }

        public string Text { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }
    }
}
