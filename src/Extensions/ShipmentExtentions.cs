using System.Threading.Tasks;
using Nop.Core.Domain.Shipping;

namespace MelveVo.Plugin.Misc.PrintShippingLabels.Extensions
{
    /// <summary>
    /// Represents a model method extentions
    /// </summary>
    public static class ShipmentExtentions
    {
        /// <summary>
        /// check that the order of a shipment is paid
        /// </summary>
        /// <param name="shipment">shipment</param>
        /// <returns>Task<bool status></returns>
        public static async Task<bool> CheckShipmentStatusAsync(this Shipment shipment)
        {
            if (shipment is null)
                return false;

            var order = await Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Services.Orders.IOrderService>().GetOrderByIdAsync(shipment.OrderId);
            if (order is null)
                return false;

            if (order.PaymentStatus != Nop.Core.Domain.Payments.PaymentStatus.Paid)
                return false;

            return true;
        }
    }
}
