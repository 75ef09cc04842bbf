/*
 * Supplies the values written at install time: a multi-line label design text stored in the
 * settings, and a list of order placeholder tokens in percent-sign form.
 */
using System.Collections.Generic;
using System.Text;

namespace MelveVo.Plugin.Misc.PrintShippingLabels
{
    /// <summary>
    /// Represents default values related to print shipping labels
    /// </summary>
    public static class PrintShippingLabelsDefaults
    {
        /// <summary>
        /// Gets default label design
        /// </summary>
        public static string LabelDesign()
        {
            // Each AppendLine adds the environment newline, so the result has one "name: value"
            // setting per line between the BEGIN and END marker lines.
            var sb = new StringBuilder();

            sb.AppendLine("***** BEGIN SETTING ****");
            sb.AppendLine("logo_url: http://www.labels.example/Product/14/Pinterest-2.png");
            sb.AppendLine("logo_url_width: 25% (<100cm)|(100cm<>,5cm) ");
            sb.AppendLine("logo_url_height: 25% (<100cm)|(100cm<>,5cm)");
            sb.AppendLine("isToken: true");
            sb.AppendLine("generate_your_own_barcode: true");
            // This value is itself a placeholder in the same percent-sign form as the entries in
            // Tokens, so the design text can refer to order or customer data.
            sb.AppendLine("postal_code_showing_location_symbol: %Customer.BillingAddress.ZipPostalCode%");
            sb.AppendLine("***** END SETTING ****");

            return sb.ToString();
        }

        /// <summary>
        /// Gets the available tokens
        /// </summary>
        public static IList<string> Tokens
        {
            get
            {
                // A new list is built on every read of Tokens, so a caller may add or remove
                // entries without changing what the next caller receives.
                var lst = new List<string>();
                lst.Add("%Order.ID%");
                lst.Add("%Order.AuthorizationTransactionID%");
                lst.Add("%Order.OrderGuid%");
                lst.Add("%Order.OrderSubtotalInclTx%");
                lst.Add("%Order.OrderSubtotalExclTx%");
                lst.Add("%Order.OrderSubTotalDiscountInclTx%");
                lst.Add("%Order.OrderSubTotalDiscountExclTx%");
                lst.Add("%Order.OrderShippingInclTax%");
                lst.Add("%Order.OrderShippingExclTax%");
                lst.Add("%Order.PaymentFeeInclTax%");
                lst.Add("%Order.PaymentFeeExclTax%");
                lst.Add("%Order.OrderTax%");
                lst.Add("%Order.OrderDiscount%");

                return lst;
            }
        }
    }
}
