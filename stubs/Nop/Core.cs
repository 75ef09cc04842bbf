// Stand-in for the host platform: the Nop.Core types that the plug-in names, with only the members it calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Vendors;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public static class MimeTypes
    {
        public const string ApplicationPdf = "application/pdf";
    }

    public interface IWorkContext
    {
        Task<Vendor> GetCurrentVendorAsync();
        Task<Language> GetWorkingLanguageAsync();
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
        string GetStoreHost(bool useSsl);
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        string Combine(params string[] paths);
    }

    /// <summary>Resolves from the current request's services, else from a scope of its own.</summary>
    public class EngineContext
    {
        private readonly IServiceProvider _serviceProvider;
        private IServiceScope _scope;

        public EngineContext(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

        public static EngineContext Current { get; set; }

        public T Resolve<T>()
        {
            var requestServices = _serviceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices;
            // Outside a request this resolves from one scope created on first use and kept for the
            // engine's life, so scoped services got there are shared by later calls; nopCommerce
            // resolves from the root provider instead.
            return (requestServices ?? (_scope ??= _serviceProvider.CreateScope()).ServiceProvider).GetService<T>();
        }
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
        public string County { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class AddressSettings : Configuration.ISettings
    {
        public bool CompanyEnabled { get; set; }
        public bool StreetAddressEnabled { get; set; }
        public bool StreetAddress2Enabled { get; set; }
        public bool ZipPostalCodeEnabled { get; set; }
        public bool CityEnabled { get; set; }
        public bool CountyEnabled { get; set; }
        public bool CountryEnabled { get; set; }
        public bool StateProvinceEnabled { get; set; }
    }

    public class PdfSettings : Configuration.ISettings
    {
        public string FontFileName { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : Configuration.ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public int VendorId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public int? ShippingAddressId { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity
    {
        public string Name { get; set; }
    }

    public class StateProvince : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public bool Published { get; set; }
    }
}

namespace Nop.Core.Domain.Payments
{
    /// <summary>
    /// Only Pending and Paid exist here; nopCommerce's enum also has Authorized, PartiallyRefunded,
    /// Refunded and Voided, so sample data can name just these two.
    /// </summary>
    public enum PaymentStatus
    {
        Pending = 10,
        Paid = 30
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public int CustomerLanguageId { get; set; }
        public int? ShippingAddressId { get; set; }
        public int? PickupAddressId { get; set; }
        public bool PickupInStore { get; set; }
        public Payments.PaymentStatus PaymentStatus { get; set; }
        public string CustomOrderNumber { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int ProductId { get; set; }
    }
}

namespace Nop.Core.Domain.Shipping
{
    public class Shipment : BaseEntity
    {
        public int OrderId { get; set; }
        public string TrackingNumber { get; set; }
    }

    public class ShipmentItem : BaseEntity
    {
        public int ShipmentId { get; set; }
        public int OrderItemId { get; set; }
    }

    public class ShippingSettings : Configuration.ISettings
    {
        public int ShippingOriginAddressId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity { }
}
