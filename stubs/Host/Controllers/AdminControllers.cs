// Stand-in for the host platform: plain pages for the admin routes that the plug-in redirects to, and the plug-in list's install and uninstall.
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Plugins;

namespace Host.Controllers;

[Area("Admin")]
public class ShipmentController : Controller
{
    public IActionResult List() => View("Page", "Shipments");

    public IActionResult Edit(int id) => View("Page", $"Shipment {id}");
}

[Area("Admin")]
public class CustomerController : Controller
{
    public IActionResult List() => View("Page", "Customers");
}

[Area("Admin")]
public class PluginController : Controller
{
    [HttpPost]
    public async Task<IActionResult> Install([FromServices] BasePlugin plugin)
    {
        await plugin.InstallAsync();
        return View("Page", "Installed");
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall([FromServices] BasePlugin plugin)
    {
        await plugin.UninstallAsync();
        return View("Page", "Uninstalled");
    }
}
