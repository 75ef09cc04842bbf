using Microsoft.AspNetCore.Mvc;

namespace MelveVo.Plugin.Misc.PrintShippingLabels
{
    /// <summary>
    /// The admin header widget: the way to the print actions
    /// </summary>
    [ViewComponent(Name = Name)]
    public class PluginViewComponent : ViewComponent
    {
        public const string Name = "MelveVo.PrintShippingLabels";

        public IViewComponentResult Invoke()
        {
            // on the shipment edit page, the shipment's id for its own label
            var onShipmentEdit = (string)RouteData.Values["controller"] == "Shipment" && (string)RouteData.Values["action"] == "Edit";
            return View("~/Plugins/MelveVo.PrintShippingLabels/Views/Widget.cshtml", onShipmentEdit ? RouteData.Values["id"] : null);
        }
    }
}
