using System.Collections.Generic;
using System.Linq;

namespace TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail.Helpers
{
    /// <summary>
    /// Turns the choices of a list question into items, and the chosen items into the answer the
    /// server reads: the ids, comma-separated, ended by "|".
    /// </summary>
    public static class ListMapper
    {
        public const string AnswerEnd = "|";

        public static List<ListItem> GenerateList(Dictionary<string, string> items, bool multiSelection)
        {
            if (items == null)
            {
                return new List<ListItem>();
            }
            return items.Select(x => new ListItem { Id = x.Key, Text = x.Value }).ToList();
        }

        public static string GenerateAnswer(List<ListItem> list, ListItem selected, bool multiSelection)
        {
            if (!multiSelection)
            {
                return (selected?.Id ?? string.Empty) + AnswerEnd;
            }

            var ids = (list ?? new List<ListItem>()).Where(x => x.IsChecked).Select(x => x.Id);
            return string.Join(",", ids) + AnswerEnd;
        }
    }
}
