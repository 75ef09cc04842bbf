using Nop.Core.Configuration;
using MelveVo.Plugin.Misc.PrintShippingLabels.Domain;

namespace MelveVo.Plugin.Misc.PrintShippingLabels
{
    /// <summary>
    /// Represents PrintShippingLabels settings
    /// </summary>
    public class PrintShippingLabelsSettings : ISettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether (plugin are) enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a label design file
        /// </summary>
        public string LabelDesign { get; set; }

        /// <summary>
        /// Gets or sets label template ID
        /// </summary>
        public int LabelTemplateId { get; set; }

        /// <summary>
        /// label width in millimeters
        /// </summary>
        public decimal Width { get; set; }

        /// <summary>
        /// label height in millimeters
        /// </summary>
        public decimal Height { get; set; }

        /// <summary>
        /// horizontal gap between labels
        /// </summary>
        public decimal HorizontalGapWidth { get; set; }

        /// <summary>
        /// vertical gap between label rows
        /// </summary>
        public decimal VerticalGapHeight { get; set; }
        /// <summary>
        /// page top margin in millimeters
        /// </summary>
        public decimal PageMarginTop { get; set; }
        /// <summary>
        /// page bottom margin in millimeters
        /// </summary>
        public decimal PageMarginBottom { get; set; }
        /// <summary>
        /// page left margin in millimeters
        /// </summary>
        public decimal PageMarginLeft { get; set; }
        /// <summary>
        /// page right margin in millimeters
        /// </summary>
        public decimal PageMarginRight { get; set; }

        /// <summary>
        /// page label per row quantity
        /// </summary>
        public int LabelsPerRow { get; set; }

        /// <summary>
        /// page rows quantity
        /// </summary>
        public int LabelRowsPerPage { get; set; }

        /// <summary>
        /// page size
        /// </summary>
        public PaperPageSize PageSize { get; set; }

        /// <summary>
        /// font size
        /// </summary>
        public int FontSize { get; set; }

        /// <summary>
        /// 是否遗留调试模式，打印PDF页面变量信息
        /// </summary>
        public bool showDebugInfo { get; set; }

        /// <summary>
        /// 当前使用的序列码
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
