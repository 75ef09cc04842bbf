// Stand-in for the host platform: the Nop.Web.Framework types that the plug-in names, with only the members it calls.
using System;
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Localization;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public const string HeaderAfter = "admin_header_after";
    }
}

namespace Nop.Web.Framework.Controllers
{
    /// <summary>
    /// Returns a bare 403 status in this stub, whereas nopCommerce's version redirects to the admin
    /// access-denied page.
    /// </summary>
    public abstract class BasePluginController : Controller
    {
        protected virtual IActionResult AccessDeniedView() => StatusCode(403);
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Marks an admin controller; the stand-in has no sign-in, so the current admin is always let in.</summary>
    public class AuthorizeAdminAttribute : Attribute { }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public interface ISettingsModel { }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }

        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).Result;
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToSettingsModel<TModel>(this ISettings settings) =>
            (TModel)AutoMapperConfiguration.Mapper.Map(settings, settings.GetType(), typeof(TModel));

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings) where TSettings : ISettings =>
            AutoMapperConfiguration.Mapper.Map(model, settings);
    }
}
