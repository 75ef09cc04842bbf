using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Misc.PrintShippingLabels.Services;

/// <summary>
/// Creates shipping labels in PDF format.
/// </summary>
public interface IPdfMakerService
{
    /// <summary>
    /// Print shipping labels for given shipments in PDF format
    /// </summary>
    Task PrintShippingLabelsToPdfAsync(Stream stream, IList<Shipment> shipments, int languageId = 0);

    /// <summary>
    /// Print shipping labels for given customers in PDF format
    /// </summary>
    Task PrintShippingLabelsToPdfAsync(Stream stream, IList<Customer> customers, int languageId = 0);
}
