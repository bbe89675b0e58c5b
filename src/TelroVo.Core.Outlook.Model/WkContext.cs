using System;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// The signed-in user: the session on the firm's site the REST calls run in.
    /// </summary>
    public class WkContext
    {
        public string UserName { get; set; }
        public string Site { get; set; }
        public long SessionID { get; set; }
        public Guid ContextId { get; set; }
        public ClientType ClientType { get; set; }
        public WKPermission Permissions { get; set; }
    }
}
