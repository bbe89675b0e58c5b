/*
 * Recipient node that can hold child recipients, forming a tree.
 */
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    public class RecipientInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string CasePartyType { get; set; }
        /// <summary>
        /// Type and TypeRecipient use two separate enums and are set independently.
        /// </summary>
        public RecipientTypeInfo Type { get; set; }
        public RecipientType TypeRecipient { get; set; }
        /// <summary>
        /// Not initialised, so it stays null until assigned.
        /// </summary>
        public List<RecipientInfo> Children { get; set; }
    }
}
