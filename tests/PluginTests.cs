/*
 * Drives the shipping-label plug-in end to end by sending HTTP requests to its admin routes on an
 * in-process host, then checking the returned HTML, redirects and PDF text. One factory is shared
 * by every test in the class, so its NopData store carries over from one test to the next:
 * settings, locale resources, orders, vendor id and permissions. That is why each test posts its
 * own configuration first. WithData also puts back any record it changes, even when an assertion
 * fails.
 */
using System.Net;
using MelveVo.Plugin.Misc.PrintShippingLabels.Extensions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using Xunit;

namespace PrintShippingLabels.Tests;

/// <summary>Runs the plug-in's pages on the host program started in-process, one request after another.</summary>
public class PluginTests : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Default label design: CRLF-separated lines of bracketed tokens, which the print tests expect
    /// to come out as, for example, "John Doe", "Main Street 1", "10115 Berlin", "Germany".
    /// </summary>
    private const string Design = "[FIRSTNAME] [LASTNAME]\r\n[ADDRESS1]\r\n[ZIP] [CITY]\r\n[COUNTRY]";
    /// <summary>
    /// Route prefix of the plug-in controller; action names are appended to it, and the redirect
    /// checks compare against the same path.
    /// </summary>
    private const string Admin = "/Admin/PrintShippingLabels/";
    private readonly HttpClient _client;
    private readonly NopData _data;

    public PluginTests(WebApplicationFactory<Program> factory)
    {
        // Redirects are not followed, so tests can assert the 302 status and its Location header.
        _client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // This NopData comes from the same service provider the host uses, so changes made here
        // are seen by the next request.
        _data = factory.Services.GetRequiredService<NopData>();
        // Notifications are cleared so that a message left by an earlier test cannot satisfy a
        // Contains check on a list page.
        _data.Notifications.Clear();
    }

    /// <summary>
    /// Sends the pairs as a url-encoded form body in the given order; with no pairs it posts an
    /// empty form.
    /// </summary>
    private Task<HttpResponseMessage> Post(string path, params (string Key, string Value)[] form) =>
        _client.PostAsync(path, new FormUrlEncodedContent(form.Select(field => KeyValuePair.Create(field.Key, field.Value))));

    /// <summary>
    /// Posts every field of the settings form, so any value a test does not pass falls back to the
    /// fixed numbers here instead of stale values from an earlier test. SerialNumber is sent padded
    /// with spaces so that trimming on save can be checked. The result is the body of the save
    /// response.
    /// </summary>
    private async Task<string> Configure(int labelsPerRow = 1, int rowsPerPage = 7, string debug = "false", string enabled = "true",
        string templateId = "0", string width = "80", string design = Design)
    {
        var response = await Post(Admin + "Configure", ("Enabled", enabled), ("LabelDesign", design), ("LabelTemplateId", templateId),
            ("Width", width), ("Height", "30"), ("HorizontalGapWidth", "2"), ("VerticalGapHeight", "1"),
            ("PageMarginTop", "10"), ("PageMarginBottom", "10"), ("PageMarginLeft", "5"), ("PageMarginRight", "5"),
            ("LabelsPerRow", labelsPerRow.ToString()), ("LabelRowsPerPage", rowsPerPage.ToString()), ("PaperPageSize", "0"),
            ("FontSize", "10"), ("SerialNumber", "  SN-1  "), ("showDebugInfo", debug));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Reads each PDF page's text with PdfPig in content order, then splits it into trimmed,
    /// non-empty lines, giving one list of lines per page. Assertions can then compare whole label
    /// texts without depending on positions or blank lines.
    /// </summary>
    private static List<List<string>> PdfPages(byte[] pdf)
    {
        using var document = PdfDocument.Open(pdf);
        return document.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)
            .Split('\n').Select(line => line.Trim()).Where(line => line != "").ToList()).ToList();
    }

    private async Task<List<List<string>>> Print(string action, string selectedIds)
    {
        var response = await Post(Admin + action, ("selectedIds", selectedIds));
        // Fails unless the response is a PDF, so a redirect or error page returned instead is
        // caught here.
        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        return PdfPages(await response.Content.ReadAsByteArrayAsync());
    }

    private static void AssertRedirect(HttpResponseMessage response, string location)
    {
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The header is compared by OriginalString because it may be relative, as
        // "/Admin/Shipment/List", or absolute, as in the root redirect.
        Assert.Equal(location, response.Headers.Location?.OriginalString);
    }

    /// <summary>
    /// Applies a change to the shared data and runs the test, with undo always run in finally, so a
    /// failing assertion cannot leave a vendor id or removed permission behind for later tests.
    /// </summary>
    private async Task WithData(Action change, Action undo, Func<Task> test)
    {
        change();
        try { await test(); }
        finally { undo(); }
    }

    [Fact]
    public async Task Install_adds_resources_default_settings_and_active_widget()
    {
        await Post("/Admin/Plugin/Install");

        Assert.Equal("No shipments found.", _data.LocaleResources["Plugins.MelveVo.PrintShippingLabels.Fields.NoShipmentsFound"]);
        Assert.Equal("Label width (mm)", _data.LocaleResources["Admin.MelveVo.Plugin.Misc.PrintShippingLabels.Width"]);
        Assert.Equal("101.6", _data.Settings["printshippinglabelssettings.width"]);
        Assert.Equal("A4", _data.Settings["printshippinglabelssettings.pagesize"]);
        // Environment.NewLine makes the check follow the host's line ending between the two
        // entries of the default design.
        Assert.Contains("generate_your_own_barcode: true" + Environment.NewLine + "postal_code", _data.Settings["printshippinglabelssettings.labeldesign"]);
        // The active-widget setting is a comma list; splitting it makes the check match the whole
        // system name rather than a substring.
        Assert.Contains("MelveVo.Plugin.Misc.PrintShippingLabels", _data.Settings["widgetsettings.activewidgetsystemnames"].Split(','));
    }

    [Fact]
    public async Task Uninstall_removes_resources_settings_and_widget()
    {
        try
        {
            await Post("/Admin/Plugin/Uninstall");

            Assert.DoesNotContain(_data.LocaleResources.Keys, key => key.Contains("PrintShippingLabels"));
            Assert.DoesNotContain(_data.Settings.Keys, key => key.StartsWith("printshippinglabelssettings."));
            // After uninstall the active-widget setting is expected to still exist, but empty.
            Assert.Equal("", _data.Settings["widgetsettings.activewidgetsystemnames"]);
        }
        finally
        {
            // Reinstalling in finally restores resources, settings and the widget for the other
            // tests even when an assertion above fails.
            await Post("/Admin/Plugin/Install");
        }
    }

    [Fact]
    public async Task Root_redirects_to_the_configure_page()
    {
        AssertRedirect(await _client.GetAsync("/"), "http://localhost/Admin/PrintShippingLabels/Configure");
    }

    [Fact]
    public async Task Configure_page_shows_templates_sizes_default_design_and_licence_notice()
    {
        // An empty design is saved, and the page is then expected to show the default design,
        // checked through its %Order.OrderGuid% token.
        await Configure(design: "");
        var page = await _client.GetStringAsync(Admin + "Configure");

        Assert.Contains("<option value=\"2\">A4, 14 labels 99.1 x 38.1 mm (2 x 7)</option>", page);
        // Page size 0 shows as the selected A4 option, matching the PaperPageSize 0 that Configure
        // posts.
        Assert.Contains("<option selected=\"selected\" value=\"0\">A4</option>", page);
        Assert.Contains("%Order.OrderGuid%", page);
        Assert.Contains("***** BEGIN SETTING ****", page);
        Assert.Contains("<td id=\"isRegisted\">False</td>", page);
        Assert.Contains("http://localhost/", page);
        Assert.Contains("The Print shipping labels plugin is not registered.", page);
        Assert.Contains("<label for=\"Width\">Label width (mm)</label>", page);
    }

    [Fact]
    public async Task Configure_save_applies_a_chosen_template_or_keeps_typed_sizes()
    {
        // Template 3 overrides the posted sizes: width 80, height 30 and 7 rows are saved as 99.1,
        // 67.7 and 4. FontSize 10 keeps its posted value, and "  SN-1  " is stored as "SN-1".
        var saved = await Configure(templateId: "3", design: "[CITY]");
        Assert.Contains("The settings have been saved.", saved);
        var page = await _client.GetStringAsync(Admin + "Configure");
        Assert.Contains("name=\"Width\" value=\"99.1\"", page);
        Assert.Contains("name=\"Height\" value=\"67.7\"", page);
        Assert.Contains("name=\"LabelRowsPerPage\" value=\"4\"", page);
        Assert.Contains("name=\"SerialNumber\" value=\"SN-1\"", page);
        Assert.Contains(">\n[CITY]</textarea>", page);
        Assert.Contains("name=\"FontSize\" value=\"10\"", page);

        // With template 0 the typed sizes are kept as sent, including a two-decimal width. Enabled
        // false renders the checkbox without a checked attribute, so data-val follows the type
        // directly.
        await Configure(templateId: "0", width: "50.25", enabled: "false");
        page = await _client.GetStringAsync(Admin + "Configure");
        Assert.Contains("name=\"Width\" value=\"50.25\"", page);
        Assert.Contains("name=\"Height\" value=\"30\"", page);
        Assert.Contains("<input type=\"checkbox\" data-val", page);
    }

    [Fact]
    public async Task Print_one_shipment_and_its_error_paths()
    {
        await Configure();
        var response = await _client.GetAsync(Admin + "PdfPrintShippingLabel?shipmentId=1");
        // Shipment 1 prints a single page holding its address in the default design, one token
        // line per PDF line.
        Assert.Equal(new[] { "John Doe", "Main Street 1", "10115 Berlin", "Germany" }, PdfPages(await response.Content.ReadAsByteArrayAsync()).Single());

        // An unknown shipment id, and shipment 1 seen as vendor 1, both return to the shipment
        // list instead of a PDF.
        AssertRedirect(await _client.GetAsync(Admin + "PdfPrintShippingLabel?shipmentId=99"), "/Admin/Shipment/List");
        await WithData(() => _data.CurrentVendorId = 1, () => _data.CurrentVendorId = 0, async () =>
            AssertRedirect(await _client.GetAsync(Admin + "PdfPrintShippingLabel?shipmentId=1"), "/Admin/Shipment/List"));
        // Removing the shipping address of the order at index 1 sends shipment 2 back to its edit
        // page, where an error notification names order #2. Undo restores address id 2.
        await WithData(() => _data.Orders[1].ShippingAddressId = null, () => _data.Orders[1].ShippingAddressId = 2, async () =>
        {
            AssertRedirect(await _client.GetAsync(Admin + "PdfPrintShippingLabel?shipmentId=2"), "/Admin/Shipment/Edit/2");
            Assert.Contains("Shipping is required, but got no shipping address for order #2", await _client.GetStringAsync("/Admin/Shipment/Edit/2"));
        });
    }

    [Fact]
    public async Task Print_selected_shipments_fills_tokens_and_prints_pickup_address()
    {
        // Tokens without a value leave only spaces that Trim removes, so "[CITY] [STATE] [COUNTY]"
        // gives just "Berlin" for the first shipment. Shipment 3 is expected as a pickup address
        // with its own "Company:" and "Address:" lines, not the design. With one label per row and
        // 7 rows, all three labels fit on a single page.
        await Configure(design: "[COMPANY]\r\n[FIRSTNAME] [LASTNAME]\r\n[ADDRESS1] [ADDRESS2]\r\n[CITY] [STATE] [COUNTY]\r\n[PHONE] [ORDERNUMBER] [TRACKINGNUMBER]");
        Assert.Equal(new[]
        {
            "Doe GmbH", "John Doe", "Main Street 1 Suite 5", "Berlin", "+49 30 1234 1001 TRK-1",
            "Jane Roe", "Fifth Avenue 10", "New York New York New York County", "+1 212 555 1002 TRK-2",
            "Company: Shop Outlet", "Address: Market Square 3", "Hamburg", "Germany", "20095",
        }, (await Print("PdfPrintShippingLabelSelected", "1,2,3")).Single());

        // With street address 2 turned off, the first label still holds "Main Street 1"; undo sets
        // the flag back to True.
        await WithData(() => _data.Settings["addresssettings.streetaddress2enabled"] = "False", () => _data.Settings["addresssettings.streetaddress2enabled"] = "True",
            async () => Assert.Contains("Main Street 1", (await Print("PdfPrintShippingLabelSelected", "1")).Single()));
    }

    [Fact]
    public async Task Print_selected_shipments_lays_out_pages_and_filters_by_vendor()
    {
        // Two labels per row and one row per page gives two labels a page, so three shipments make
        // two pages. The ids are sent as 3,1,2, yet shipments 1 and 2 are expected on page one and
        // the pickup label of 3 on page two.
        await Configure(labelsPerRow: 2, rowsPerPage: 1);
        var pages = await Print("PdfPrintShippingLabelSelected", "3,1,2");
        Assert.Equal(2, pages.Count);
        Assert.Contains("John Doe", pages[0]);
        Assert.Contains("Jane Roe", pages[0]);
        Assert.Contains("Address: Market Square 3", pages[1]);

        // As vendor 1, only the label of shipment 2 is printed, in the default design.
        await WithData(() => _data.CurrentVendorId = 1, () => _data.CurrentVendorId = 0, async () =>
            Assert.Equal(new[] { "Jane Roe", "Fifth Avenue 10", "10001 New York", "United States" }, (await Print("PdfPrintShippingLabelSelected", "1,2,3")).Single()));

        // An empty id list returns to the shipment list with a "No shipments found." notification.
        AssertRedirect(await Post(Admin + "PdfPrintShippingLabelSelected", ("selectedIds", "")), "/Admin/Shipment/List");
        Assert.Contains("No shipments found.", await _client.GetStringAsync("/Admin/Shipment/List"));
    }

    [Fact]
    public async Task Print_selected_customers_uses_shipping_or_else_first_address()
    {
        await Configure();
        // Customers 1 and 2 print one after the other on a single page.
        Assert.Equal(new[] { "John Doe", "Main Street 1", "10115 Berlin", "Germany", "Jane Roe", "Fifth Avenue 10", "10001 New York", "United States" },
            (await Print("PdfPrintShippingLabelCustomerSelected", "1,2")).Single());

        // An unknown customer id returns to the customer list with a notification. Without the
        // ManageCustomers permission, the action answers 403 instead.
        AssertRedirect(await Post(Admin + "PdfPrintShippingLabelCustomerSelected", ("selectedIds", "7")), "/Admin/Customer/List");
        Assert.Contains("No customers found.", await _client.GetStringAsync("/Admin/Customer/List"));
        await WithData(() => _data.Permissions.Remove("ManageCustomers"), () => _data.Permissions.Add("ManageCustomers"), async () =>
            Assert.Equal(HttpStatusCode.Forbidden, (await Post(Admin + "PdfPrintShippingLabelCustomerSelected", ("selectedIds", "1"))).StatusCode));
    }

    [Fact]
    public async Task Debug_log_is_written_downloaded_and_cleared()
    {
        // Debug logging is switched on and the log emptied before printing, so the log then holds
        // the entry for this one print.
        await Configure(debug: "true");
        await _client.GetAsync(Admin + "ClearLogFile");
        await Print("PdfPrintShippingLabelSelected", "1");
        var log = await _client.GetStringAsync(Admin + "GetLogFile");
        Assert.Contains("[PrintShippingLabelsToPdfAsync] ShipmentsId = 1", log);

        // Once cleared, both actions redirect to the debug section, which is also what GetLogFile
        // is expected to do when debug is off and a print writes nothing.
        AssertRedirect(await _client.GetAsync(Admin + "ClearLogFile"), "/Admin/PrintShippingLabels/Configure?section=debugInfo");
        AssertRedirect(await _client.GetAsync(Admin + "GetLogFile"), "/Admin/PrintShippingLabels/Configure?section=debugInfo");

        await Configure(debug: "false");
        await Print("PdfPrintShippingLabelSelected", "1");
        AssertRedirect(await _client.GetAsync(Admin + "GetLogFile"), "/Admin/PrintShippingLabels/Configure?section=debugInfo");
    }

    [Fact]
    public async Task Header_widget_shows_print_actions_only_while_enabled()
    {
        await Configure(enabled: "true");
        // While the plug-in is enabled, the header widget on shipment page 3 adds form actions for
        // both bulk prints and a single-shipment link carrying id 3. The customer list gets no
        // such link.
        var page = await _client.GetStringAsync("/Admin/Shipment/Edit/3");
        Assert.Contains("formaction=\"/Admin/PrintShippingLabels/PdfPrintShippingLabelSelected\"", page);
        Assert.Contains("formaction=\"/Admin/PrintShippingLabels/PdfPrintShippingLabelCustomerSelected\"", page);
        Assert.Contains("href=\"/Admin/PrintShippingLabels/PdfPrintShippingLabel?shipmentId=3\"", page);
        Assert.DoesNotContain("shipmentId=", await _client.GetStringAsync("/Admin/Customer/List"));

        await Configure(enabled: "false");
        // Once disabled, no print-shipping-labels markup is expected on the same page.
        Assert.DoesNotContain("print-shipping-labels", await _client.GetStringAsync("/Admin/Shipment/Edit/3"));
    }

    [Fact]
    public async Task Shipment_status_is_true_only_for_a_paid_order()
    {
        // The plug-in's extension gives true for order 1 and false for order 2 and the unknown
        // order 99. A null shipment also gives false rather than throwing.
        Assert.True(await new Shipment { OrderId = 1 }.CheckShipmentStatusAsync());
        Assert.False(await new Shipment { OrderId = 2 }.CheckShipmentStatusAsync());
        Assert.False(await new Shipment { OrderId = 99 }.CheckShipmentStatusAsync());
        Assert.False(await ((Shipment)null).CheckShipmentStatusAsync());
    }
}
