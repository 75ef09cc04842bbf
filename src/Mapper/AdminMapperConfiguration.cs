/*
 * Defines AutoMapper maps in both directions between the plugin's stored settings and the settings
 * model shown on the admin page.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.PrintShippingLabels.Infrastructure;
using MelveVo.Plugin.Misc.PrintShippingLabels.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.PrintShippingLabels.Mapper
{
    /// <summary>
    /// Represents AutoMapper configuration for the settings model class
    /// </summary>
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        public AdminMapperConfiguration()
        {
            // These four model members are never filled from the settings by this map; Ignore also
            // keeps AutoMapper's configuration check from reporting them as unmapped.
            CreateMap<PrintShippingLabelsSettings, PrintShippingLabelsSettingsModel>()
                .ForMember(model => model.AvailableLabelTemplates, options => options.Ignore())
                .ForMember(model => model.AllowedTokens, options => options.Ignore())
                .ForMember(model => model.StoreUrl, options => options.Ignore())
                .ForMember(model => model.IsRegisted, options => options.Ignore());

            // The reverse map copies model values back into the settings object, matching members
            // by name.
            CreateMap<PrintShippingLabelsSettingsModel, PrintShippingLabelsSettings>();
        }

        /// <summary>
        /// Ordered profiles are added in ascending Order, so zero places this one early.
        /// </summary>
        public int Order => 0;
    }
}
