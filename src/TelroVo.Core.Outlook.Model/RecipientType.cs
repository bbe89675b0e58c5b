/*
 * Three recipient kinds: CC, Person and Office.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum RecipientType
    {
        CC,
        Person,
        Office
    }
}
