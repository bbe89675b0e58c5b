namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// An entry of the <see cref="TimeEditor"/> list: its text and its minutes; a separator entry has
    /// minutes -1.
    /// </summary>
    internal class ComboBoxItemMinutes
    {
        public const int SeparatorValue = -1;

        public string DisplayMemberPath { get; set; }

        public int SelectedValuePath { get; set; }

        public bool IsSeparator
        {
            get { return SelectedValuePath == SeparatorValue; }
        }

        public override string ToString()
        {
            return DisplayMemberPath;
        }
    }
}
