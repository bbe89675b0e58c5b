namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// The kind of image a <see cref="VectorImage"/> shows.
    /// </summary>
    internal enum ImageSourceTypeEnum
    {
        Empty = 0,
        Bitmap = 1,
        Vector = 2
    }
}
