/*
 * Carries the plugin's settings between the admin configuration page and its controller, as a
 * record built on nopCommerce's base model and marked as a settings model. Most properties have a
 * display name looked up from a locale resource key. The two select lists feed dropdowns whose
 * chosen values come back through the integer properties they pair with, and the decimal
 * properties hold the label and page layout figures.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.PrintShippingLabels.Models
{
    /// <summary>
    /// Represents a plugin settings model
    /// </summary>
    public record PrintShippingLabelsSettingsModel : BaseNopModel, ISettingsModel
    {
        /// <summary>
        /// Starting both option lists empty means a view can enumerate them, and a controller can
        /// add items, without a null check, even when nothing has filled them yet.
        /// </summary>
        public PrintShippingLabelsSettingsModel()
        {
            AvailableLabelTemplates = new List<SelectListItem>();
            AvailablePaperPageSizes = new List<SelectListItem>();
        }

        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// The attribute gives only the label text shown on the form, resolved from this resource
        /// key, and does not check the value.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.AllowedTokens")]
        public string AllowedTokens { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.LabelDesign")]
        public string LabelDesign { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.LabelTemplate")]
        public int LabelTemplateId { get; set; }
        /// <summary>
        /// These items supply the template dropdown, and model binding parses the selected item's
        /// string value into LabelTemplateId, so each value must be an integer in text form.
        /// </summary>
        public IList<SelectListItem> AvailableLabelTemplates { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.Width")]
        public decimal Width { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.Height")]
        public decimal Height { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.HorizontalGapWidth")]
        public decimal HorizontalGapWidth { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.VerticalGapHeight")]
        public decimal VerticalGapHeight { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.PageMarginTop")]
        public decimal PageMarginTop { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.PageMarginBottom")]
        public decimal PageMarginBottom { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.PageMarginLeft")]
        public decimal PageMarginLeft { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.PageMarginRight")]
        public decimal PageMarginRight { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.LabelsPerRow")]
        public int LabelsPerRow { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.LabelRowsPerPage")]
        public int LabelRowsPerPage { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.PaperPageSize")]
        public int PaperPageSize { get; set; }
        /// <summary>
        /// The same pairing applies here: the selected item's value binds into PaperPageSize as an
        /// integer.
        /// </summary>
        public IList<SelectListItem> AvailablePaperPageSizes { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.FontSize")]
        public int FontSize { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.StoreUrl")]
        public string StoreUrl { get; set; }

        /// <summary>
        /// Model binding matches this property by its exact lower-case name, so form fields and
        /// views must use that spelling.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.PrintShippingLabels.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        /// <summary>
        /// This property has no display name attribute, so it gets no localized label.
        /// </summary>
        public bool IsRegisted { get; set; }
    }
}
