/*
 * Holds one fixed table of English locale resources under two name prefixes and hands it to the
 * host's localization service. Install and update both push the whole table through
 * AddOrUpdateLocaleResourceAsync, so running either again writes the same keys with the current
 * texts. Uninstall deletes by prefix rather than by the table's keys, so it also removes the
 * caller's prefix and any key under the plug-in's prefixes that the table no longer lists. Each
 * method resolves the service from EngineContext.Current, which must be set before they run.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.PrintShippingLabels
{
    /// <summary>
    /// Installs, updates and removes the plugin's English locale resources
    /// </summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// Prefix of the field, configure and widget texts; UnInstallAsync deletes everything under
        /// it, so a new key must start with it to be removed.
        /// </summary>
        private const string FieldsPrefix = "Plugins.MelveVo.PrintShippingLabels.";
        /// <summary>
        /// Prefix of the settings form labels, also deleted as a whole on uninstall.
        /// </summary>
        private const string AdminPrefix = "Admin.MelveVo.Plugin.Misc.PrintShippingLabels.";

        /// <summary>
        /// Maps each full key to its English text; the indexer initializer means a repeated key
        /// keeps the later text instead of throwing.
        /// </summary>
        private static readonly Dictionary<string, string> Resources = new()
        {
            [FieldsPrefix + "Fields.LicenseExpired"] = "The licence of the Print shipping labels plugin has expired.",
            [FieldsPrefix + "Fields.NotRegistered"] = "The Print shipping labels plugin is not registered.",
            [FieldsPrefix + "Fields.Success"] = "The settings have been saved.",
            [FieldsPrefix + "Fields.NoShipmentsFound"] = "No shipments found.",
            [FieldsPrefix + "Fields.NoCustomersFound"] = "No customers found.",
            [FieldsPrefix + "Configure.OwnSizes"] = "Own sizes",
            [FieldsPrefix + "Configure.Registered"] = "Registered",
            [FieldsPrefix + "Configure.Save"] = "Save",
            [FieldsPrefix + "Configure.DebugInfo"] = "Debug log",
            [FieldsPrefix + "Configure.GetLogFile"] = "Download the log",
            [FieldsPrefix + "Configure.ClearLogFile"] = "Clear the log",
            [FieldsPrefix + "Widget.SelectedIds"] = "Ids (1,2,3)",
            [FieldsPrefix + "Widget.PrintShipments"] = "Print shipping labels of the shipments",
            [FieldsPrefix + "Widget.PrintCustomers"] = "Print shipping labels of the customers",
            [FieldsPrefix + "Widget.PrintShipment"] = "Print the shipping label of this shipment",
            [AdminPrefix + "Enabled"] = "Enabled",
            [AdminPrefix + "AllowedTokens"] = "Allowed tokens",
            [AdminPrefix + "LabelDesign"] = "Label design",
            [AdminPrefix + "LabelTemplate"] = "Label template",
            [AdminPrefix + "Width"] = "Label width (mm)",
            [AdminPrefix + "Height"] = "Label height (mm)",
            [AdminPrefix + "HorizontalGapWidth"] = "Horizontal gap (mm)",
            [AdminPrefix + "VerticalGapHeight"] = "Vertical gap (mm)",
            [AdminPrefix + "PageMarginTop"] = "Top margin (mm)",
            [AdminPrefix + "PageMarginBottom"] = "Bottom margin (mm)",
            [AdminPrefix + "PageMarginLeft"] = "Left margin (mm)",
            [AdminPrefix + "PageMarginRight"] = "Right margin (mm)",
            [AdminPrefix + "LabelsPerRow"] = "Labels per row",
            [AdminPrefix + "LabelRowsPerPage"] = "Label rows per page",
            [AdminPrefix + "PaperPageSize"] = "Paper size",
            [AdminPrefix + "FontSize"] = "Font size",
            [AdminPrefix + "SerialNumber"] = "Serial number",
            [AdminPrefix + "StoreUrl"] = "Store URL",
            [AdminPrefix + "showDebugInfo"] = "Show debug info",
        };

        /// <summary>
        /// Adds the resources
        /// </summary>
        public static Task InstallAsync()
        {
            // Installing is the same as updating, because the add-or-update call creates every key
            // that is missing.
            return UpdateAsync();
        }

        /// <summary>
        /// Adds the resources that are missing or changed
        /// </summary>
        public static async Task UpdateAsync()
        {
            // Sends the whole table in one call; which keys are new or changed is left to the
            // service.
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
        }

        /// <summary>
        /// Removes all of the plugin's resources: those under the given prefix and under the plugin's own prefixes
        /// </summary>
        public static async Task UnInstallAsync(string resourceNamePrefix)
        {
            // Resolved once and reused for all three deletions.
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // One pass per prefix, the caller's first; resourceNamePrefix is passed on without a
            // null or empty check.
            foreach (var prefix in new[] { resourceNamePrefix, FieldsPrefix, AdminPrefix })
            {
                await localizationService.DeleteLocaleResourcesAsync(prefix);
            }
        }
    }
}
