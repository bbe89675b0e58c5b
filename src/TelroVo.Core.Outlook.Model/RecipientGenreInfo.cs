/*
 * Three gender values, with Unknown for codes that match neither.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum RecipientGenreInfo
    {
        Female,
        Male,
        Unknown
    }
}
