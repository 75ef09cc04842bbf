/*
 * Registers the plugin's PDF maker with the dependency container at application start; the plugin
 * adds nothing to the request pipeline.
 */
using MelveVo.Plugin.Misc.PrintShippingLabels.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.PrintShippingLabels.Infrastructure
{
    public class NopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Scoped lifetime gives one PdfMakerService per request scope.
            services.AddScoped<IPdfMakerService, PdfMakerService>();
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// nopCommerce runs startup classes in ascending Order.
        /// </summary>
        public int Order
        {
            get { return 11; }
        }
    }
}
