/*
 * Office member record whose derived properties turn stored flags into recipient enums. Gender
 * reads Genre and Type reads IsLegal, so both stay in step with those stored values.
 */
namespace TelroVo.Core.Outlook.Model
{
    public class OfficeMemberInfo
    {
        public int ID { get; set; }
        public string FullName { get; set; }
        public string Genre { get; set; }
        public bool IsActived { get; set; }
        public bool IsLegal { get; set; }

        public RecipientGenreInfo Gender
        {
            get
            {
                // The match is exact and case-sensitive: "F" gives Female and "M" gives Male,
                // while "f", null or anything else gives Unknown.
                switch (Genre)
                {
                    case "F":
                        return RecipientGenreInfo.Female;
                    case "M":
                        return RecipientGenreInfo.Male;
                    default:
                        return RecipientGenreInfo.Unknown;
                }
            }
        }

        public RecipientType Type
        {
            // IsLegal true gives Person and false gives Office.
            get { return IsLegal ? RecipientType.Person : RecipientType.Office; }
        }
    }
}
