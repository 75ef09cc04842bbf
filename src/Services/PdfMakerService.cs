/*
 * Builds sheets of shipping labels as a PDF with iTextSharp and writes them into a stream the
 * caller supplies, with one label per shipment or one per customer. Both public methods lay labels
 * out in a table whose odd columns hold labels and whose even columns are horizontal gaps. They
 * emit a row once its last label column is filled, add a spacer row between label rows when a
 * vertical gap is set, and start a new page after the configured number of label rows. Label text
 * comes from createPhraseAsync, which fills a line template's placeholders from an address;
 * in-store pickup orders instead get their pickup address written inline. Every size in the plugin
 * settings is in millimetres and passes through convertMillimetersToPDFpoints before reaching
 * iTextSharp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Services.Customers;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Orders;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.PrintShippingLabels.Services;

/// <summary>
/// Creates shipping labels in PDF format.
/// </summary>
public class PdfMakerService : IPdfMakerService
{
    #region Fields
    private readonly ILocalizationService _localizationService;
    private readonly ICustomerService _customerService;
    private readonly IOrderService _orderService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly ILanguageService _languageService;
    private readonly IWorkContext _workContext;
    private readonly INopFileProvider _fileProvider;
    private readonly PrintShippingLabelsSettings _printShippingLabelsSettings;
    private readonly PdfSettings _pdfSettings;
    private readonly ShippingSettings _shippingSettings;
    private readonly AddressSettings _addressSettings;
    /// <summary>
    /// Holds a copy of showDebugInfo taken once in the constructor, so a later change to that
    /// setting value does not reach this instance.
    /// </summary>
    private readonly bool _debug;
    /// <summary>
    /// The logger is built with the same flag, and PSL_debugAsync also checks _debug before calling
    /// it.
    /// </summary>
    private readonly ZENDATRALogger _zendatraLogger;
    #endregion

    #region Ctor
    public PdfMakerService(
        ILocalizationService localizationService,
        ICustomerService customerService,
        IOrderService orderService,
        IAddressService addressService,
        ICountryService countryService,
        IStateProvinceService stateProvinceService,
        ILanguageService languageService,
        IWorkContext workContext,
        INopFileProvider fileProvider,
        PrintShippingLabelsSettings printShippingLabelsSettings,
        PdfSettings pdfSettings,
        ShippingSettings shippingSettings,
        AddressSettings addressSettings
        )
    {
        _localizationService        = localizationService;
        _customerService            = customerService;
        _orderService               = orderService;
        _addressService             = addressService;
        _countryService             = countryService;
        _stateProvinceService       = stateProvinceService;
        _languageService            = languageService;
        _workContext                = workContext;
        _fileProvider               = fileProvider;
        _printShippingLabelsSettings= printShippingLabelsSettings;
        _pdfSettings                = pdfSettings;
        _shippingSettings           = shippingSettings;
        _addressSettings            = addressSettings;

        // With an origin address id of 0 the lookup is skipped entirely.
        if(_shippingSettings.ShippingOriginAddressId != 0)
        {
            // A constructor cannot await, so this blocks on the async lookup's Result.
            _customOriginAddress    = _addressService.GetAddressByIdAsync(_shippingSettings.ShippingOriginAddressId).Result;
        }
        // This covers both a zero id and an id whose lookup returned null, so _customOriginAddress
        // is never null once construction finishes.
        if(_customOriginAddress == null)
        {
            _customOriginAddress    = new Address()
            {
                CreatedOnUtc = DateTime.UtcNow,
            };
        }

        _debug = _printShippingLabelsSettings.showDebugInfo;
        _zendatraLogger = new(_debug);
    }

#endregion

#region Properties
	/// <summary>
	/// Each label cell gets a box border when this is true and no border otherwise; nothing shown
	/// sets it, so it keeps its default of false.
	/// </summary>
	private bool _customBorder { get; set; }
	private Address? _customOriginAddress { get; set; } 
#endregion


#region Support functions
/// <summary>
/// Writes a message to the plugin logger only when debug output is enabled. Callers also test
/// _debug first, so the interpolated message strings are not built when debugging is off.
/// </summary>
private async Task PSL_debugAsync(string message)
{
    if(_debug)
    {
       await _zendatraLogger.LogMessageAsync(message);
    }
}
#endregion
#region Utilities
/// <summary>
/// Converts millimetres to PDF points at 72 points per inch, working in decimal and converting to
/// float only at the end. For example, 25.4 mm gives 72 points and 10 mm gives about 28.35 points.
/// </summary>
private float convertMillimetersToPDFpoints(decimal millimeters)
{
    return Convert.ToSingle((millimeters / 25.4m) * 72m);
}

/// <summary>
/// Create default font
/// </summary>
/// <returns>A new instance of font</returns>
protected virtual Font GetFont()
{
    // Uses the font file name from the PDF settings, so a null name there makes the overload below
    // throw.
    return GetFont(_pdfSettings.FontFileName);
}



/// <summary>
/// Create font
/// </summary>
/// <param name="fontFileName">Font filename</param>
/// <returns>A new instance of font</returns>
protected virtual Font GetFont(string fontFileName)
{

    if (fontFileName is null) throw new ArgumentNullException(nameof(fontFileName));
    // Loads the font from App_Data/Pdf, embedded and with Identity-H encoding so Unicode text can
    // be drawn. The size is the plugin's FontSize when it is above zero and 12 otherwise.
    return new Font(
        BaseFont.CreateFont(_fileProvider.Combine(_fileProvider.MapPath("~/App_Data/Pdf/"), fontFileName), BaseFont.IDENTITY_H, true), _printShippingLabelsSettings.FontSize > 0 ? _printShippingLabelsSettings.FontSize : 12, Font.NORMAL);
}

/// <summary>
/// Creates new empty row with correct height
/// </summary>
/// <param name="numOfCols">Number of columns</param>
/// <returns>Empty PDF row</returns>
private PdfPRow createEmptyRow(int numOfCols)
{
    // Builds one spacer row that spans every table column, including the gap columns, so it lines
    // up with the label rows.
    List<PdfPCell> cells = new();
    for(int ix=0; ix < numOfCols; ix++)
    {
        PdfPCell cell = new();
        // Each cell is fixed to the vertical gap height and has no border, so the row is an
        // invisible spacer of that height.
        cell.FixedHeight = convertMillimetersToPDFpoints(_printShippingLabelsSettings.VerticalGapHeight);
        cell.Border = PdfPCell.NO_BORDER;
        cells.Add(cell);
    }
    return new PdfPRow(cells.ToArray());
}

/// <summary>
/// Creates an empty PDF cell for Horizontal gaps
/// </summary>
/// <returns>PDF cell</returns>
private PdfPCell createEmptyCell()
{
    // Blank filler cell used for the horizontal gap columns and to pad a short last row. Its
    // height is the label height, not a gap size, while its width comes from the column it lands
    // in.
    return new PdfPCell()
    {
        FixedHeight = convertMillimetersToPDFpoints(_printShippingLabelsSettings.Height),
        Border = PdfPCell.NO_BORDER
    };
}

/// <summary>
/// Builds the text of one label by filling the configured line design from an address. iCol is the
/// table column the label will occupy, lang selects the localized country and state names, and the
/// order and tracking numbers default to empty, so their placeholders vanish when the caller leaves
/// them out.
/// </summary>
private async Task<Phrase> createPhraseAsync(int iCol, Address address, Language lang, Font font, string customOrderNumber = "", string trackingNumber = "")
{
    Phrase result = new();
    bool first = true;
    string template = "";
    // Labels always sit in odd columns 1, 3, 5 and so on, so iCol 3 is the second label of a row;
    // only there, and only for template id 2000, is the fragile line put before the text.
    if(_printShippingLabelsSettings.LabelTemplateId == 2000 && iCol == 3)
    {
        template = "**FRAGILE**\n";
    }
    string labelDesign = _printShippingLabelsSettings.LabelDesign;
    // An empty or whitespace design falls back to the plugin's default design.
    if(String.IsNullOrWhiteSpace(labelDesign)) { labelDesign = PrintShippingLabelsDefaults.LabelDesign(); }
    // Splits only on the platform's newline sequence and drops empty lines, so the stored design
    // must use that sequence to break into separate label lines.
    string[] lines = labelDesign.Split(
                            new[] { Environment.NewLine },
                            StringSplitOptions.RemoveEmptyEntries);
    for(int ix = 0; ix < lines.Length; ix++)
    {
        string line = lines[ix];
        // Remove leading and trailing whitespace
        string trimmedLine = line.Trim();
        // Each placeholder is matched and replaced without regard to case, so "[company]" works
        // too. Address fields are also gated by the store's address settings: a disabled field
        // becomes empty even when the address holds a value.
        if(trimmedLine.Contains("[COMPANY]", StringComparison.InvariantCultureIgnoreCase))
        {
            string str = "";
            if (_addressSettings.CompanyEnabled && !String.IsNullOrEmpty(address.Company))
            {
                str = address.Company;
            }
            trimmedLine = trimmedLine.Replace("[COMPANY]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[FIRSTNAME]", StringComparison.InvariantCultureIgnoreCase))
        {
            // Name and phone are not gated by any address setting, and a null value becomes an
            // empty string.
            trimmedLine = trimmedLine.Replace("[FIRSTNAME]", address.FirstName ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[LASTNAME]", StringComparison.InvariantCultureIgnoreCase))
        {
            trimmedLine = trimmedLine.Replace("[LASTNAME]", address.LastName ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[PHONE]", StringComparison.InvariantCultureIgnoreCase))
        {
            trimmedLine = trimmedLine.Replace("[PHONE]", address.PhoneNumber ?? "", StringComparison.InvariantCultureIgnoreCase);
        }            
        if(trimmedLine.Contains("[ORDERNUMBER]", StringComparison.InvariantCultureIgnoreCase))
        {
            // Filled only on the shipment path; the customer path passes no order number, so this
            // becomes empty there.
            trimmedLine = trimmedLine.Replace("[ORDERNUMBER]", customOrderNumber ?? "", StringComparison.InvariantCultureIgnoreCase);
        }            
        if(trimmedLine.Contains("[TRACKINGNUMBER]", StringComparison.InvariantCultureIgnoreCase))
        {
            trimmedLine = trimmedLine.Replace("[TRACKINGNUMBER]", trackingNumber ?? "", StringComparison.InvariantCultureIgnoreCase);
        }

        if(trimmedLine.Contains("[ADDRESS1]", StringComparison.InvariantCultureIgnoreCase))
        {
            string str = "";
            if (_addressSettings.StreetAddressEnabled && !String.IsNullOrEmpty(address.Address1))
            {
                str = address.Address1;
            }
            trimmedLine = trimmedLine.Replace("[ADDRESS1]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[ADDRESS2]", StringComparison.InvariantCultureIgnoreCase))
        {
            string str = "";
            if (_addressSettings.StreetAddress2Enabled && !String.IsNullOrEmpty(address.Address2))
            {
                str = address.Address2;
            }
            trimmedLine = trimmedLine.Replace("[ADDRESS2]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[CITY]", StringComparison.InvariantCultureIgnoreCase))
        {
            string str = "";
            if (_addressSettings.CityEnabled && !String.IsNullOrEmpty(address.City))
            {
                str = address.City;
            }
            trimmedLine = trimmedLine.Replace("[CITY]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[ZIP]", StringComparison.InvariantCultureIgnoreCase))
        {
            string str = "";
            if (_addressSettings.ZipPostalCodeEnabled && !String.IsNullOrEmpty(address.ZipPostalCode))
            {
                str = address.ZipPostalCode;
            }
            trimmedLine = trimmedLine.Replace("[ZIP]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[COUNTRY]", StringComparison.InvariantCultureIgnoreCase))
        {
            var str = "";
            // The country is looked up from the address and its name is localized to the label
            // language; no country or a disabled country field leaves the placeholder empty.
            if (_addressSettings.CountryEnabled && (await _countryService.GetCountryByAddressAsync(address)) is Country country)
            {
                str = await _localizationService.GetLocalizedAsync(country, x => x.Name, lang.Id);
            }
            trimmedLine = trimmedLine.Replace("[COUNTRY]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[STATE]", StringComparison.InvariantCultureIgnoreCase))
        {
            var str = "";
            // The state or province works the same way as the country, localized to lang.Id.
            if (_addressSettings.StateProvinceEnabled && await _stateProvinceService.GetStateProvinceByAddressAsync(address) is StateProvince stateProvince)
            {
                str = await _localizationService.GetLocalizedAsync(stateProvince, x => x.Name, lang.Id);
            }
            trimmedLine = trimmedLine.Replace("[STATE]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }
        if(trimmedLine.Contains("[COUNTY]", StringComparison.InvariantCultureIgnoreCase))
        {
            string str = "";
            if (_addressSettings.CountyEnabled && !String.IsNullOrEmpty(address.County))
            {
                str = address.County;
            }
            trimmedLine = trimmedLine.Replace("[COUNTY]", str ?? "", StringComparison.InvariantCultureIgnoreCase);
        }


        // A line that is blank after substitution is skipped, so optional fields leave no empty
        // gaps. For example, with company disabled, a "[COMPANY]" line disappears and the name
        // line becomes the first line.
        if(!String.IsNullOrWhiteSpace(trimmedLine))
        {
            // The first line kept gets the template prefix, and each later line starts with a
            // newline. The fragile text therefore sits above the first address line, and the label
            // never starts with an empty line.
            result.Add(new Chunk($"{(first?template:"\n")}{trimmedLine}", font));
            first = false;
        }
    }
    
    return result;
}

#endregion

#region Methods

/// <summary>
/// Print shipping labels for given shipments in PDF format
/// </summary>
/// <param name="stream">Stream</param>
/// <param name="shipments">Shipments</param>
/// <returns>A task that represents the asynchronous operation</returns>
public virtual async Task PrintShippingLabelsToPdfAsync(Stream stream, IList<Shipment> shipments, int languageId =0)
    {
        // Both arguments are required. The shipments are printed in list order, and an order
        // lookup that returns null skips its shipment without using a label slot.
        if (stream is null) throw new ArgumentNullException(nameof(stream));
        if (shipments is null) throw new ArgumentNullException(nameof(shipments));

        if(_debug) { await PSL_debugAsync($"[PrintShippingLabelsToPdfAsync] ShipmentsId = {String.Join(", ",(shipments.Select(s=>s.Id)))}"); }
        var pageSize = PageSize.A4;

        

        // Only A4 is handled, and A4 is also the starting value, so every page is A4.
        switch(_printShippingLabelsSettings.PageSize)
        {
            case Domain.PaperPageSize.A4:
                pageSize = iTextSharp.text.PageSize.A4;
                break;
        }

        // The margins are converted from millimetres and bound the area the label table is laid
        // out in.
        var doc = new Document(
            pageSize,
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginLeft),
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginRight),
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginTop),
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginBottom));
        // Binds the writer to the caller's stream; content is written between doc.Open and
        // doc.Close, and the stream must stay writable until the method returns.
        var pdfWriter = PdfWriter.GetInstance(doc, stream);
        doc.Open();

        //fonts
        var titleFont = GetFont();
        // The bold title font is used only for the company line of pickup labels. Address labels
        // use propertyFont.
        titleFont.SetStyle(Font.BOLD);
        titleFont.Color = BaseColor.Black;
        var propertyFont = GetFont();
        var valueFont = GetFont();
        valueFont.SetStyle(Font.ITALIC);

        List<float> colWidths = new();
        // Work out col widths
        int numOfCols = _printShippingLabelsSettings.LabelsPerRow + (_printShippingLabelsSettings.LabelsPerRow - 1);
        // The table has LabelsPerRow label columns with a gap column between each pair, so 3
        // labels per row give 5 columns. These alternate label width, gap width, label width, gap
        // width and label width.
        for(int ix=1; ix <= numOfCols; ix++)
        {
            if(ix % 2 > 0)
            {
                colWidths.Add(convertMillimetersToPDFpoints(_printShippingLabelsSettings.Width));
            }
            else
            {
                colWidths.Add(convertMillimetersToPDFpoints(_printShippingLabelsSettings.HorizontalGapWidth));
            }
        }            
        float pdfTableWidth = iTextSharp.text.PageSize.A4.Width - (doc.LeftMargin + doc.RightMargin);
        float pdfTableHeight = iTextSharp.text.PageSize.A4.Height - (doc.TopMargin + doc.BottomMargin);
        Rectangle pdfTableSize = new Rectangle(pdfTableWidth, pdfTableHeight);


        // Layout state shared by the loop below: iRow counts the label rows finished on the
        // current page, iCol is the 1-based table column the next cell will fill, and pdfRowCells
        // gathers the cells of the row being built.
        PdfPTable pdfTable = null;
        int iRow = 0;
        int iCol = 1;
        List<PdfPCell> pdfRowCells = new();
        if(_debug) { await PSL_debugAsync($"[PrintShippingLabelsToPdfAsync] {shipments.Count()} shipments | {numOfCols} columns") ; }

        foreach (var shipment in shipments)
        {
            var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
            if (order != null)
            {
                // A languageId of 0 means the order's customer language. An unknown or unpublished
                // language falls back to the current working language.
                var lang = await _languageService.GetLanguageByIdAsync(languageId == 0 ? order.CustomerLanguageId : languageId);
                if (lang == null || !lang.Published)
                {
                    lang = await _workContext.GetWorkingLanguageAsync();
                }

                if(_debug) { await PSL_debugAsync($"[PrintShippingLabelsToPdfAsync] Shipment #{shipment.Id} | Row: {iRow} | Col: {iCol}") ; }
                // A new table starts at the top of each page, which is the only point where iRow
                // is 0 and iCol is 1.
                if (iRow == 0 && iCol == 1)
                {
                    pdfTable = new PdfPTable(numOfCols);
                    pdfTable.SetTotalWidth(colWidths.ToArray());
                    pdfTable.DefaultCell.Border = PdfPCell.NO_BORDER;
                    pdfTable.DefaultCell.FixedHeight = convertMillimetersToPDFpoints(_printShippingLabelsSettings.Height);
                    pdfTable.WidthPercentage = 100f;
                }
                Phrase phrase = new Phrase();

				// Shipped orders must have a shipping address. Pickup orders use their pickup
				// address, and a pickup order without one keeps an empty phrase, so its cell is
				// printed blank but still uses a slot.
				if (!order.PickupInStore)
				{
                    // A missing or zero shipping address id throws, and so does an id with no
                    // address behind it. The exception ends the whole call with the document left
                    // unclosed.
                    if(!(order.ShippingAddressId != null && order.ShippingAddressId != 0))
                    {
					    throw new NopException($"Shipping is required, but got no shipping address for order #{order.Id}");
                    }
		            var shippingAddress = await _addressService.GetAddressByIdAsync((int)(order.ShippingAddressId));

                    if (shippingAddress == null)
                    {
						throw new NopException($"Shipping is required, but got no shipping address for order #{order.Id}");
					}
                    phrase = await createPhraseAsync(iCol, shippingAddress, lang, propertyFont, order.CustomOrderNumber, shipment.TrackingNumber);
				}
                else if (order.PickupAddressId.HasValue && order.PickupAddressId.Value > 0)
                {
				    // The company and street lines use localized resource strings as format
				    // patterns, with the value inserted as the first format argument. The order of
				    // lines here is company, street, city, country and then zip.
				    var origAddress = await _addressService.GetAddressByIdAsync(order.PickupAddressId.Value);
                    if(_addressSettings.CompanyEnabled && origAddress.Company != null && origAddress.Company != "")
                    {
                        phrase.Add(new Chunk(string.Format(await _localizationService.GetResourceAsync("PDFPackagingSlip.Company", lang.Id), origAddress.Company), titleFont));
                    }
                    if(origAddress.Address1 != null && origAddress.Address1 != "")
                    {
                        phrase.Add(new Chunk("\n" + string.Format(await _localizationService.GetResourceAsync("PDFPackagingSlip.Address",  lang.Id), origAddress.Address1), propertyFont));
                    }
                    if(origAddress.City != null && origAddress.City != "")
                    {
                        phrase.Add(new Chunk($"\n{origAddress.City}", propertyFont));
                    }                        
                    if (await _countryService.GetCountryByAddressAsync(origAddress) is Country country)
                    {
                        phrase.Add(new Chunk($"\n{await _localizationService.GetLocalizedAsync(country, x => x.Name, lang.Id)}", propertyFont));
                    }
                    if(origAddress.ZipPostalCode != null && origAddress.ZipPostalCode != "")
                    {
                        phrase.Add(new Chunk($"\n{origAddress.ZipPostalCode}", propertyFont));
                    }
                }
                
                // The label cell is left-aligned and centred vertically. Its height is not fixed
                // here, unlike the gap cells.
                var cell = new PdfPCell(phrase);
                cell.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
                cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_MIDDLE;
                cell.Border = _customBorder ? PdfPCell.BOX : PdfPCell.NO_BORDER;
                pdfRowCells.Add(cell);
                iCol++;
                // iCol has already moved past the label just placed, so going past the last column
                // means the row is full. For example, with 5 columns a label placed at column 5
                // raises iCol to 6, and the five gathered cells become a row.
                if(iCol >= numOfCols)
                {
                    pdfTable.Rows.Add(new PdfPRow(pdfRowCells.ToArray()));
                    pdfRowCells.Clear();
                    iCol = 1;
                    iRow++;
                    // The spacer row goes only between label rows on a page and never after the
                    // last row of a page, so a page with 3 label rows gets 2 spacer rows.
                    if(iRow < _printShippingLabelsSettings.LabelRowsPerPage)
                    {
                        if(_printShippingLabelsSettings.VerticalGapHeight > 0)
                        {
                            pdfTable.Rows.Add(createEmptyRow(numOfCols));
                        }
                    }
                    // After the configured number of label rows, the table is written out, a new
                    // page begins, and clearing pdfTable lets the next label create a fresh table.
                    if(iRow == _printShippingLabelsSettings.LabelRowsPerPage)
                    {
                        iRow = 0;
                        doc.Add(pdfTable);
                        doc.NewPage();
                        pdfTable = null;
                    }
                }
                else
                {
                    // When the row is not yet full, a gap cell is added right after the label, so
                    // the next label lands in the next odd column.
                    pdfRowCells.Add(createEmptyCell());
                    iCol++;
                }


            }
        }
        if(_debug) { await PSL_debugAsync($"[PrintShippingLabelsToPdfAsync] Shipment #{pdfRowCells.Count}r{iRow}c{iCol}") ; }
        // Pads an unfinished last row with blank cells up to the column count. For example, with 5
        // columns and one label, the label and its gap cell are followed by three blanks. pdfTable
        // is non-null here because the row's first label created it.
        if(pdfRowCells.Any())
        {
            for(int ix = pdfRowCells.Count; ix < numOfCols; ix++)
            {
                pdfRowCells.Add(createEmptyCell());
            }
            pdfTable.Rows.Add(new PdfPRow(pdfRowCells.ToArray()));
        }

        
        // pdfTable is null only when the last page was already written by the page-break branch,
        // or when no label was printed.
        if(pdfTable != null)
        {
            doc.Add(pdfTable);
        }
        // Closing the document finishes the PDF in the stream.
        doc.Close();
    }


/// <summary>
/// Print shipping labels for given customers in PDF format
/// </summary>
/// <param name="stream">Stream</param>
/// <param name="customers">Customers</param>
/// <returns>A task that represents the asynchronous operation</returns>
public virtual async Task PrintShippingLabelsToPdfAsync(Stream stream, IList<Customer> customers, int languageId = 0)
    {
        if (stream is null) throw new ArgumentNullException(nameof(stream));
        // Null entries in the list are skipped, and so are customers without any address; neither
        // uses a label slot.
        if (customers is null) throw new ArgumentNullException(nameof(customers));

        if(_debug) { await PSL_debugAsync($"[CUSTOMERS:PrintShippingLabelsToPdfAsync] Customers = {String.Join(", ",(customers.Select(s=>s.Id)))}"); }


        var pageSize = PageSize.A4;

        

        switch(_printShippingLabelsSettings.PageSize)
        {
            case Domain.PaperPageSize.A4:
                pageSize = iTextSharp.text.PageSize.A4;
                break;
        }

        var doc = new Document(
            pageSize,
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginLeft),
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginRight),
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginTop),
            convertMillimetersToPDFpoints(_printShippingLabelsSettings.PageMarginBottom));
        var pdfWriter = PdfWriter.GetInstance(doc, stream);
        doc.Open();

        //fonts
        var titleFont = GetFont();
        titleFont.SetStyle(Font.BOLD);
        titleFont.Color = BaseColor.Black;
        var propertyFont = GetFont();
        var valueFont = GetFont();
        valueFont.SetStyle(Font.ITALIC);

        List<float> colWidths = new();
        // Work out col widths
        int numOfCols = _printShippingLabelsSettings.LabelsPerRow + (_printShippingLabelsSettings.LabelsPerRow - 1);
        for(int ix=1; ix <= numOfCols; ix++)
        {
            if(ix % 2 > 0)
            {
                colWidths.Add(convertMillimetersToPDFpoints(_printShippingLabelsSettings.Width));
            }
            else
            {
                colWidths.Add(convertMillimetersToPDFpoints(_printShippingLabelsSettings.HorizontalGapWidth));
            }
        }            
        float pdfTableWidth = iTextSharp.text.PageSize.A4.Width - (doc.LeftMargin + doc.RightMargin);
        float pdfTableHeight = iTextSharp.text.PageSize.A4.Height - (doc.TopMargin + doc.BottomMargin);
        Rectangle pdfTableSize = new Rectangle(pdfTableWidth, pdfTableHeight);


        PdfPTable pdfTable = null;
        int iRow = 0;
        int iCol = 1;
        List<PdfPCell> pdfRowCells = new();
        if(_debug) { await PSL_debugAsync($"[CUSTOMERS:PrintShippingLabelsToPdfAsync] {customers.Count()} Customers | {numOfCols} columns"); }
        // Every customer label uses the current working language for country and state names.
        var lang = await _workContext.GetWorkingLanguageAsync();
        foreach (var customer in customers)
        {
            if(customer != null)
            {
                Address address = null;
                // The customer's shipping address is preferred when its id is above zero;
                // otherwise the first address in the customer's address list is used.
                if(customer.ShippingAddressId != null)
                {
                    if(customer.ShippingAddressId.Value > 0)
                    {
                        address = await _addressService.GetAddressByIdAsync(customer.ShippingAddressId.Value);
                    }
                }
                if(address == null)
                {
                    var addresses = await _customerService.GetAddressesByCustomerIdAsync(customer.Id);
                    address = addresses.FirstOrDefault();
                }
                if(address != null)
                {
                    if(_debug) { await PSL_debugAsync($"[CUSTOMERS:PrintShippingLabelsToPdfAsync] Customers = {customer.Id} | Row: {iRow} | Col: {iCol}"); }
                    if (iRow == 0 && iCol == 1)
                    {
                        pdfTable = new PdfPTable(numOfCols);
                        pdfTable.SetTotalWidth(colWidths.ToArray());
                        pdfTable.DefaultCell.Border = PdfPCell.NO_BORDER;
                        pdfTable.DefaultCell.FixedHeight = convertMillimetersToPDFpoints(_printShippingLabelsSettings.Height);
                        pdfTable.WidthPercentage = 100f;
                    }
                    
                    // No order or tracking number is passed, so those placeholders print as empty
                    // on customer labels.
                    var cell = new PdfPCell(await createPhraseAsync(iCol, address, lang, propertyFont));
                    cell.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
                    cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
                    cell.Border = _customBorder ? PdfPCell.BOX : PdfPCell.NO_BORDER;
                    pdfRowCells.Add(cell);
                    iCol++;
                    // The same row, spacer and page logic as the shipment method applies here.
                    if(iCol >= numOfCols)
                    {
                        pdfTable.Rows.Add(new PdfPRow(pdfRowCells.ToArray()));
                        pdfRowCells.Clear();
                        iCol = 1;
                        iRow++;
                        if(iRow < _printShippingLabelsSettings.LabelRowsPerPage)
                        {
                            if(_printShippingLabelsSettings.VerticalGapHeight > 0)
                            {
                                pdfTable.Rows.Add(createEmptyRow(numOfCols));
                            }
                        }
                        if(iRow == _printShippingLabelsSettings.LabelRowsPerPage)
                        {
                            iRow = 0;
                            doc.Add(pdfTable);
                            doc.NewPage();
                            pdfTable = null;
                        }
                    }
                    else
                    {
                        pdfRowCells.Add(createEmptyCell());
                        iCol++;
                    }
                    address = null;
                }
            }
        }
        if(_debug) { await PSL_debugAsync($"[CUSTOMERS:PrintShippingLabelsToPdfAsync] FINAL Addresses = {pdfRowCells.Count()} | Row: {iRow} | Col: {iCol}"); }
        // Pads and adds the last partial row in the same way as the shipment method.
        if(pdfRowCells.Any())
        {
            for(int ix = pdfRowCells.Count; ix < numOfCols; ix++)
            {
                pdfRowCells.Add(createEmptyCell());
            }
            pdfTable.Rows.Add(new PdfPRow(pdfRowCells.ToArray()));
        }
        if(pdfTable != null)
        {
            doc.Add(pdfTable);
        }
        // Finishes the PDF in the caller's stream.
        doc.Close();
    }
#endregion
}
