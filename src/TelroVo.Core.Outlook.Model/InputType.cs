/*
 * Kinds of input a field takes; names differing only in case are separate members.
 */
namespace TelroVo.Core.Outlook.Model
{
    public enum InputType
    {
        Text,
        Combobox,
        Multiline,
        Boolean,
        Double,
        Integer,
        TEXT,
        NUMBER,
        DOUBLE,
        DATE,
        LIST,
        MULTI_LIST,
        TREE
    }
}
