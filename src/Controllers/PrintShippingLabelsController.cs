/*
 * Admin-area MVC controller that lets users with the order or customer permission configure
 * shipping label settings and download labels as PDF files. The constructor reads the plugin
 * settings once to fix the debug flag, and WriteLog forwards messages to the ZENDATRALogger only
 * when that flag is set. The settings page fills its dropdowns from an XML file of label templates
 * and from the PaperPageSize enum. Saving overwrites the posted sizes with the chosen template's
 * values. The three PDF actions collect shipments or customers, narrow shipments to the current
 * vendor through HasAccessToShipmentAsync, render them into a memory stream with IPdfMakerService,
 * and return the bytes or redirect with an error notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.PrintShippingLabels.Domain;
using MelveVo.Plugin.Misc.PrintShippingLabels.Models;
using MelveVo.Plugin.Misc.PrintShippingLabels.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Core.Configuration;
using Nop.Services.Shipping;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services;
using Nop.Core.Domain.Customers;
using System.Net.Mime;
using System.IO;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http;

namespace MelveVo.Plugin.Misc.PrintShippingLabels.Controllers
{
    /// <summary>
    /// These attributes apply to every action below, so each runs in the admin area for admin
    /// users, and each action still checks its own permission before doing anything.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class PrintShippingLabelsController : BasePluginController
    {
        #region Fields
        #region Services
        private readonly ISettingService _settingService;
        private readonly IProductService _productService;
        private readonly IOrderService _orderService;
        private readonly IShipmentService _shipmentService;
        private readonly ICustomerService _customerService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Called with either a shipment list or a customer list, and writes the PDF into the
        /// stream it is given.
        /// </summary>
        private readonly IPdfMakerService _pdfMakerService;
        #endregion

        #region Variables
        private readonly Nop.Core.Infrastructure.INopFileProvider _fileProvider;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Read once in the constructor, so a change to showDebugInfo only takes effect in
        /// controller instances created after the change.
        /// </summary>
        private bool _debug;
        /// <summary>
        /// Created directly rather than injected; its IsExpired, IsRegisted and StoreUrl feed the
        /// license notices and the settings model.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        private readonly ZENDATRALogger _log;
        #endregion
        #endregion

        #region Constructor
        public PrintShippingLabelsController(ISettingService settingService, IProductService productService, IOrderService orderService, IShipmentService shipmentService, ICustomerService customerService,
                                            IPermissionService permissionService, ILocalizationService localizationService, INotificationService notificationService, 
                                            IPdfMakerService pdfMakerService, INopFileProvider fileProvider, IWorkContext workContext)
        {
            _settingService = settingService;
            _productService = productService;
            _orderService = orderService;
            _shipmentService = shipmentService;
            _customerService = customerService;
            _permissionService = permissionService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _pdfMakerService = pdfMakerService;
            _fileProvider = fileProvider;
            _workContext = workContext;

            _testDataPlugin = new TestDataPlugin();

            // Constructors cannot await, so the settings load is waited on with Result, and the
            // same flag is passed to the logger.
            _debug = _settingService.LoadSettingAsync<PrintShippingLabelsSettings>().Result.showDebugInfo;
            _log = new ZENDATRALogger(_debug);
        }
        #endregion

        #region Utils
        /// <summary>
        /// Writes the log.
        /// </summary>
        /// <param name="message">The message.</param>
        private async Task WriteLog(string message)
        {
            // Returning early keeps every log call a no-op while debug is off, even when a logger
            // exists.
            if (!_debug)
            {
                return;
            }
            if (_log != null)
            {
                await _log.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Errors the notification.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="persistForTheNextRequest">if set to <c>true</c> [persist for the next request].</param>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        /// <summary>
        /// Successes the notification.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="persistForTheNextRequest">if set to <c>true</c> [persist for the next request].</param>
        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);
        }

        /// <summary>
        /// Checks that the current vendor, if any, sells a product in the shipment.
        /// </summary>
        /// <param name="shipment">The shipment.</param>
        /// <returns>
        ///   <c>true</c> if there is no current vendor or the shipment holds one of its products; otherwise, <c>false</c>.
        /// </returns>
        private async Task<bool> HasAccessToShipmentAsync(Shipment shipment)
        {
            if (shipment == null)
            {
                // A null shipment is rejected outright instead of being treated as inaccessible.
                throw new ArgumentNullException(nameof(shipment));
            }

            var currentVendor = await _workContext.GetCurrentVendorAsync();

            bool hasAccess = false;
            if (currentVendor == null)
            {
                // Without a current vendor there is nothing to filter by, so every shipment
                // passes.
                return true;
            }
            else
            {
                int vendorId = currentVendor.Id;

                // Scans the shipment's items and stops at the first whose product belongs to the
                // vendor. A shipment holding products of vendors 3 and 7 therefore passes for both
                // vendor 3 and vendor 7, and items whose order item is not found are skipped.
                foreach (var sItem in await _shipmentService.GetShipmentItemsByShipmentIdAsync(shipment.Id))
                {

                    var orderItem = await _orderService.GetOrderItemByIdAsync(sItem.OrderItemId);

                    if (orderItem != null)
                    {
                        var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                        if (product.VendorId == vendorId)
                        {
                            hasAccess = true;
                            break;
                        }
                    }
                }
            }

            // Stays false when the shipment has no items or none of them belong to the vendor.
            return hasAccess;
        }

        /// <summary>
        /// Gets the route.
        /// </summary>
        /// <param name="act">The act.</param>
        /// <returns></returns>
        private string GetRoute(string act)
        {
            // For example GetRoute("PrintShippingLabels/Configure") gives
            // ~/Plugins/MelveVo.PrintShippingLabels/Views/PrintShippingLabels/Configure.cshtml.
            return "~/Plugins/MelveVo.PrintShippingLabels/Views/" + act + ".cshtml";
        }

        /// <summary>
        /// Shows a notification when the license is expired or not registered.
        /// </summary>
        private async Task CheckLicense()
        {
            // Expiry is checked first, so an expired license shows only the expiry notice and
            // never the not-registered one.
            if (_testDataPlugin.IsExpired)
            {
                ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.PrintShippingLabels.Fields.LicenseExpired"));
            }
            else if (!_testDataPlugin.IsRegisted)
            {
                ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.PrintShippingLabels.Fields.NotRegistered"));
            }
        }

        /// <summary>
        /// Gets the label templates from the xml file.
        /// </summary>
        /// <returns></returns>
        private async Task<IList<LabelTemplate>> GetLabelTemplatesAsync()
        {
            // When the file is missing, the method returns an empty list. A read or parse error is
            // logged through the platform logger and also returns the empty list, so the settings
            // page still renders without templates.
            var filePath = _fileProvider.MapPath("~/Plugins/MelveVo.PrintShippingLabels/labeltemplates.xml");
            var labelTemplates = new List<LabelTemplate>();
            try
            {
                if (_fileProvider.FileExists(filePath))
                {
                    var serializer = new XmlSerializer(typeof(List<LabelTemplate>));
                    // Unknown elements and attributes do not stop deserialization; the handlers
                    // only log them, and only when debug is on.
                    serializer.UnknownNode += serializer_UnknownNode;
                    serializer.UnknownAttribute += serializer_UnknownAttribute;
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        labelTemplates = (List<LabelTemplate>)serializer.Deserialize(fileStream);
                    }
                }
            }
            catch (Exception exc)
            {
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync(exc.Message, exc);
            }

            return labelTemplates;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deserialize Xml File
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="XmlNodeEventArgs"/> instance containing the event data.</param>
        protected void serializer_UnknownNode(object sender, System.Xml.Serialization.XmlNodeEventArgs e)
        {
            // Event handlers are synchronous, so the async log write is waited on here.
            WriteLog($"Unknown Node:{ e.Name }\t{ e.Text }").Wait();
        }

        /// <summary>
        /// Deserialize Xml File
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="XmlNodeEventArgs"/> instance containing the event data.</param>
        protected void serializer_UnknownAttribute(object sender, System.Xml.Serialization.XmlAttributeEventArgs e)
        {
            System.Xml.XmlAttribute attr = e.Attr;
            // Logs the attribute as name="value" so the offending markup can be found in the
            // template file.
            WriteLog($"Unknown Attribute:{ attr.Name }=\"{ attr.Value }\"").Wait();
        }

        public async Task<IActionResult> Configure()
        {
            // The settings page is guarded by ManageOrders, the same permission as the shipment
            // label actions.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
            {
                return AccessDeniedView();
            }

            // Called on every display of the settings page, before any localized resource below is
            // read.
            await InstallLocaleResources.UpdateAsync();

            var settings = await _settingService.LoadSettingAsync<PrintShippingLabelsSettings>();

            var model = settings.ToSettingsModel<PrintShippingLabelsSettingsModel>();
            // Shown to the user as one comma-separated string; for example, two tokens A and B
            // become "A, B".
            model.AllowedTokens = string.Join(", ", PrintShippingLabelsDefaults.Tokens);

            // An empty or whitespace-only design falls back to the default design for display
            // only; nothing is saved here.
            if (string.IsNullOrWhiteSpace(model.LabelDesign))
            {
                model.LabelDesign = PrintShippingLabelsDefaults.LabelDesign();
            }

            foreach (var item in await GetLabelTemplatesAsync())
            {
                // The saved template id marks its entry as selected, so an id of 0, or one missing
                // from the file, selects nothing.
                model.AvailableLabelTemplates.Add(new SelectListItem { Text = item.Name, Value = item.Id.ToString(), Selected = item.Id == model.LabelTemplateId });
            }

            // Adds one entry per enum member, with its integer value as the option value and its
            // localized name as the text, and selects the stored page size.
            foreach (PaperPageSize paperPageSize in Enum.GetValues(typeof(PaperPageSize)))
            {
                model.AvailablePaperPageSizes.Add(new SelectListItem
                {
                    Text = await _localizationService.GetLocalizedEnumAsync(paperPageSize),
                    Value = ((int)paperPageSize).ToString(),
                    Selected = paperPageSize == settings.PageSize
                });
            }

            // Registration state and store URL are copied onto the model on every display,
            // including after a save.
            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;

            await CheckLicense();

            return View(GetRoute("PrintShippingLabels/Configure"), model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(PrintShippingLabelsSettingsModel model, IFormCollection form)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
            {
                return AccessDeniedView();
            }

            // An invalid post rebuilds the page from the stored settings rather than from the
            // posted model, and nothing is saved.
            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            var settings = await _settingService.LoadSettingAsync<PrintShippingLabelsSettings>();

            // Posted values replace the loaded ones first. The serial number is then trimmed, with
            // null or empty stored as an empty string.
            settings = model.ToSettings(settings);
            settings.SerialNumber = (string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim());

            // A chosen template overrides the posted size, gap, margin, layout and page-size
            // values. For example, if template 5 is chosen and found, its Width and Height replace
            // whatever was typed. If id 5 is not in the file, the template id is reset to 0 and
            // the posted dimensions are kept.
            if (model.LabelTemplateId != 0)
            {
                var labelTemplate = (await GetLabelTemplatesAsync()).FirstOrDefault(l => l.Id == model.LabelTemplateId);
                if (labelTemplate != null)
                {
                    settings.Width = labelTemplate.Width;
                    settings.Height = labelTemplate.Height;
                    settings.HorizontalGapWidth = labelTemplate.HorizontalGapWidth;
                    settings.VerticalGapHeight = labelTemplate.VerticalGapHeight;

                    settings.PageMarginTop = labelTemplate.PageMarginTop;
                    settings.PageMarginBottom = labelTemplate.PageMarginBottom;
                    settings.PageMarginLeft = labelTemplate.PageMarginLeft;
                    settings.PageMarginRight = labelTemplate.PageMarginRight;

                    settings.LabelsPerRow = labelTemplate.LabelsPerRow;
                    settings.LabelRowsPerPage = labelTemplate.LabelRowsPerPage;

                    settings.PageSize = labelTemplate.PageSize;
                }
                else
                {
                    settings.LabelTemplateId = 0;
                }
            }

            // Order matters: save first, then refresh registration, then notify, then redisplay
            // through the GET action, which reloads the saved settings.
            await _settingService.SaveSettingAsync(settings);
            await _testDataPlugin.RefreshRegisterAsync();
            //notification
            SuccessNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.PrintShippingLabels.Fields.Success"));

            // Returns the view directly instead of redirecting, so the success notice and the
            // rebuilt page arrive in the same response.
            return await Configure();
        }

        /// <summary>
        /// Clears the log file.
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> ClearLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
            {
                return AccessDeniedView();
            }

            // Clearing happens whatever the debug flag is, since only WriteLog checks it.
            _log.ClearLogFile();

            // The section route value sends the user back to the debug part of the settings page.
            return RedirectToAction("Configure", "PrintShippingLabels", new { section = "debugInfo" });
        }

        /// <summary>
        /// Gets the log file.
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> GetLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
            {
                return AccessDeniedView();
            }

            // A null result means there is no file to send, so the user is returned to the debug
            // section instead.
            var fileContent = await _log.ReadAllBytesAsync();

            if (fileContent != null)
            {
                // The download name is the file-name part of the logger's log path.
                return File(fileContent, "application/txt", Path.GetFileName(_log.GetLogFilePath()));
            }
            else
            {
                return RedirectToAction("Configure", "PrintShippingLabels", new { section = "debugInfo" });
            }
        }

        /// <summary>
        /// Print shipping labels to PDF
        /// </summary>
        /// <returns></returns>
        public virtual async Task<IActionResult> PdfPrintShippingLabel(int shipmentId)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
            {
                return AccessDeniedView();
            }

            var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
            if (shipment == null)
            {
                // An unknown shipment id returns to the shipment list without any notification.
                return RedirectToAction("List", "Shipment");
            }

            // Vendors may only print shipments that contain at least one of their products;
            // otherwise they are sent back to the list without a message.
            if ((await _workContext.GetCurrentVendorAsync()) != null && !(await HasAccessToShipmentAsync(shipment)))
            {
                return RedirectToAction("List", "Shipment");
            }

            // The PDF service takes a list, so the single shipment is wrapped in one.
            var shipments = new List<Shipment>();
            shipments.Add(shipment);

            try
            {
                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    // Rendering uses the working language's id, and the bytes are copied out
                    // before the stream is disposed.
                    await _pdfMakerService.PrintShippingLabelsToPdfAsync(stream, shipments, (await _workContext.GetWorkingLanguageAsync()).Id);
                    bytes = stream.ToArray();
                }
                // The file name carries the shipment id; for example, shipment 42 downloads as
                // shippinglables_42.pdf.
                return File(bytes, MimeTypes.ApplicationPdf, $"shippinglables_{shipment.Id}.pdf");
            }
            catch (Exception exc)
            {
                // Any rendering error becomes an error notification and returns the user to that
                // shipment's edit page.
                ErrorNotification(string.Format("Error: {0}", exc.Message));
                return RedirectToAction("Edit", "Shipment", new { id = shipmentId });
            }
        }

        /// <summary>
        /// Selected lables to PDF.
        /// </summary>
        /// <param name="selectedIds">The selected ids.</param>
        /// <returns></returns>
        [HttpPost]
        public virtual async Task<IActionResult> PdfPrintShippingLabelSelected(string selectedIds)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageOrders))
            {
                return AccessDeniedView();
            }

            var shipments = new List<Shipment>();
            if (selectedIds != null)
            {
                // Parsing example: "3,,7" gives ids 3 and 7 because empty entries are dropped. A
                // non-numeric entry makes Convert.ToInt32 throw here, before the try block below.
                var ids = selectedIds
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => Convert.ToInt32(x))
                    .ToArray();
                shipments.AddRange(await _shipmentService.GetShipmentsByIdsAsync(ids));
            }

            // For a vendor, the list is narrowed to shipments they can access; for other users it
            // is kept as loaded.
            if ((await _workContext.GetCurrentVendorAsync()) != null)
            {
                var vendorShipments = new List<Shipment>();
                foreach (var oItem in shipments)
                {
                    if (await HasAccessToShipmentAsync(oItem))
                    {
                        vendorShipments.Add(oItem);
                    }
                }
                shipments = vendorShipments;
            }


            // Covers a null or empty selection, ids that matched nothing, and a vendor left with
            // no accessible shipments.
            if (!shipments.Any())
            {
                ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.PrintShippingLabels.Fields.NoShipmentsFound"));
                return RedirectToAction("List", "Shipment");
            }

            try
            {
                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    // Every selected shipment goes into one PDF in a single call.
                    await _pdfMakerService.PrintShippingLabelsToPdfAsync(stream, shipments, (await _workContext.GetWorkingLanguageAsync()).Id);
                    bytes = stream.ToArray();
                }
                return File(bytes, MimeTypes.ApplicationPdf, "shippinglabels.pdf");
            }
            catch (Exception exc)
            {
                ErrorNotification($"Error: {exc.Message}");
                // Unlike the single-shipment action, a failure here returns to the shipment list,
                // since there is no single shipment to edit.
                return RedirectToAction("List", "Shipment");
            }
        }

        /// <summary>
        /// Print shipping labels of the selected customers to PDF
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public virtual async Task<IActionResult> PdfPrintShippingLabelCustomerSelected(string selectedIds)
        {
            // This action checks ManageCustomers instead of ManageOrders and applies no vendor
            // filtering to the customers.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
            {
                return AccessDeniedView();
            }

            var customers = new List<Customer>();
            if (selectedIds != null)
            {
                // Ids are parsed the same way as for shipments: empty entries are skipped and a
                // non-numeric entry throws.
                var ids = selectedIds
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => Convert.ToInt32(x))
                    .ToArray();
                customers.AddRange(await _customerService.GetCustomersByIdsAsync(ids));
            }

            if (!customers.Any())
            {
                ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.PrintShippingLabels.Fields.NoCustomersFound"));
                return RedirectToAction("List", "Customer");
            }

            try
            {
                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    // The customer list goes to the same service method used for shipments,
                    // rendered in the working language.
                    await _pdfMakerService.PrintShippingLabelsToPdfAsync(stream, customers, (await _workContext.GetWorkingLanguageAsync()).Id);
                    bytes = stream.ToArray();
                }
                return File(bytes, MimeTypes.ApplicationPdf, "customers.pdf");
            }
            catch (Exception exc)
            {
                ErrorNotification($"Error: {exc.Message}");
                // A rendering failure returns to the customer list with the exception message as
                // the notice.
                return RedirectToAction("List", "Customer");
            }
        }
        #endregion
    }
}
