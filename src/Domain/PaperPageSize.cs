namespace MelveVo.Plugin.Misc.PrintShippingLabels.Domain
{
    /// <summary>
    /// Paper size of a label sheet
    /// </summary>
    public enum PaperPageSize
    {
        A4
    }
}
