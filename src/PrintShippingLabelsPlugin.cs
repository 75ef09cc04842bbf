/*
 * Registers the label plugin with nopCommerce as both a misc plugin and a widget plugin. The
 * constructor takes the web helper and the loaded settings, and the widget methods read Enabled to
 * decide whether the admin header zone shows the view component. InstallAsync writes locale
 * resources, default settings and the active-widget entry before the base install runs, and
 * UninstallAsync removes the same three in the same order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PrintShippingLabels.Domain;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.PrintShippingLabels
{
    /// <summary>
    /// PrintShippingLabels plugin
    /// </summary>
    public class PrintShippingLabelsPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
    {
        #region Fields

        private readonly IWebHelper _webHelper;
        private readonly PrintShippingLabelsSettings _PrintShippingLabelsSettings;

        #endregion

        #region Ctor

        public PrintShippingLabelsPlugin(IWebHelper webHelper, PrintShippingLabelsSettings printShippingLabelsSettings)
        {
            _webHelper = webHelper;
            _PrintShippingLabelsSettings = printShippingLabelsSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // GetStoreLocation returns the store root ending in a slash, so the admin route is
            // appended with no separator.
            return $"{_webHelper.GetStoreLocation()}Admin/PrintShippingLabels/Configure";
        }

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the widget zones
        /// </returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            var list = new List<string>();

            // When disabled the list stays empty and the widget renders in no zone. When enabled
            // it appears only after the admin header.
            if (_PrintShippingLabelsSettings.Enabled)
                list.Add(AdminWidgetZones.HeaderAfter);

            // Nothing here is awaited, so the list is wrapped in a completed task. The explicit
            // type argument makes the task match the interface's IList return type.
            return Task.FromResult<IList<string>>(list);
        }

        /// <summary>
        /// Gets name of a view component to display widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component name</returns>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            // The zone name is ignored, so every zone returned by GetWidgetZonesAsync uses the
            // same view component.
            return PluginViewComponent.Name;
        }

        /// <summary>
        /// 隐藏插件在插件列表中
        /// </summary>
        public bool HideInWidgetList => true;

        /// <summary>
        /// Install plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            await InstallLocaleResources.InstallAsync();

            // The defaults leave the plugin disabled and lay out two labels per row and seven rows
            // per A4 page. Across the sheet, 2 × 101.6 plus the 3.96875 gap plus two 3.8735 side
            // margins comes to 214.91575 millimetres.
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            //settings
            await settingService.SaveSettingAsync(new PrintShippingLabelsSettings()
            {
                Enabled = false,
                LabelDesign = PrintShippingLabelsDefaults.LabelDesign(),
                LabelTemplateId = 0,
                Width = 101.6m,
                Height = 33.782m,
                HorizontalGapWidth = 3.96875m,
                VerticalGapHeight = 0m,
                PageMarginTop = 22.352m,
                PageMarginBottom = 22.352m,
                PageMarginLeft = 3.8735m,
                PageMarginRight = 3.8735m,
                LabelsPerRow = 2,
                LabelRowsPerPage = 7,
                PageSize = PaperPageSize.A4,
                FontSize = 12,
                SerialNumber = "",
                showDebugInfo = false,
            });

            // The system name is added and saved only when it is missing, so installing again does
            // not add a duplicate entry.
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            // The base install runs last, after the settings and the widget activation are stored.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {

            //删除语言资源
            await InstallLocaleResources.UnInstallAsync("MelveVo.Plugin.Misc.PrintShippingLabels.");

            // Deleting PrintShippingLabelsSettings removes every stored value, so a later install
            // starts again from the defaults in InstallAsync.
            var settingService = EngineContext.Current.Resolve<ISettingService>();

            //settings
            await settingService.DeleteSettingAsync<PrintShippingLabelsSettings>();

            // This mirrors InstallAsync: the widget settings are saved only when the entry was
            // present, so a second uninstall writes nothing.
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }

            // The base uninstall runs only after the plugin's own resources, settings and widget
            // entry are gone.
            await base.UninstallAsync();
        }

        #endregion
    }
}
