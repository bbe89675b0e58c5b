/*
 * Pairs a language ID with its culture name and a description.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class LanguageInfo
    {
        public int ID { get; set; }
        public string Culture { get; set; }
        public string Description { get; set; }
    }
}
