namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    /// <summary>
    /// Casts a late-bound value to the type a caller expects, with the language's own cast rules.
    /// </summary>
    public static class Caster
    {
        public static TResult Cast<TResult>(object obj)
        {
            return (TResult)obj;
        }
    }
}
