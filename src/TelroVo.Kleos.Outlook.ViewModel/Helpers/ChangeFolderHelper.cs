using System.Collections.ObjectModel;
using System.Linq;

namespace TelroVo.Kleos.Outlook.ViewModel.Helpers
{
    public static class ChangeFolderHelper
    {
        /// <summary>
        /// Moves the rows of the filing boxes into the folder the user chose: all rows of each case,
        /// or, when the attachments are filed detached, only the rows the user asked to move.
        /// </summary>
        public static void SetFolderViewModel(FolderViewModel requiredFolder, ObservableCollection<BoxViewModel> listOfCase, bool detached)
        {
            if (requiredFolder == null || listOfCase == null)
            {
                return;
            }

            foreach (var caseViewModel in listOfCase.OfType<CaseViewModel>())
            {
                var rows = caseViewModel.Children.OfType<FolderViewModel>().ToList();
                var mainRowMoved = false;
                foreach (var row in rows)
                {
                    if (!detached || row.ChangeRequired)
                    {
                        mainRowMoved |= row == rows[0];
                        MoveRow(row, requiredFolder);
                    }
                }

                if (!detached || mainRowMoved)
                {
                    caseViewModel.FolderID = requiredFolder.ID;
                    caseViewModel.FolderName = requiredFolder.Name;
                    caseViewModel.FolderDTO = requiredFolder.Dto;
                }
            }
        }

        private static void MoveRow(FolderViewModel row, FolderViewModel requiredFolder)
        {
            row.Dto = requiredFolder.Dto;
            if (row.AttachmentDto != null)
            {
                row.AttachmentDto.FolderID = requiredFolder.ID;
            }
            row.Description = requiredFolder.Description;
            row.ChangeRequired = false;
        }
    }
}
