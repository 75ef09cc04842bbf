/*
 * Holds the layout of a sheet of labels: the size of one label, the gaps between labels, the page
 * margins, and how many labels fit across and down a page of the chosen paper size.
 */
namespace MelveVo.Plugin.Misc.PrintShippingLabels.Domain
{
    public class LabelTemplate
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public decimal HorizontalGapWidth { get; set; }
        public decimal VerticalGapHeight { get; set; }
        public decimal PageMarginLeft { get; set; }
        public decimal PageMarginRight { get; set; }
        public decimal PageMarginTop { get; set; }
        public decimal PageMarginBottom { get; set; }
        /// <summary>
        /// Labels across one row; with LabelRowsPerPage it gives labels per page, for example 3 by
        /// 8 gives 24.
        /// </summary>
        public int LabelsPerRow { get; set; }
        public int LabelRowsPerPage { get; set; }
        public PaperPageSize PageSize { get; set; }
    }

}
