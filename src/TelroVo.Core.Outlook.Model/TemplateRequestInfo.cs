using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// One question the server asks while it compiles a template.
    /// </summary>
    public class TemplateRequestInfo
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        public string Help { get; set; }
        public InputType InputType { get; set; }
        public bool MultiSelection { get; set; }
        public bool Multiline { get; set; }
        public Dictionary<string, string> List { get; set; }
        public Dictionary<string, string[]> Tree { get; set; }
    }
}
