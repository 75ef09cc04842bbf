// Stand-in for the host platform: the Nop.Services interfaces that the plug-in names, with only the members it calls.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>() where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings) where T : ISettings;
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default);
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<OrderItem> GetOrderItemByIdAsync(int orderItemId);
    }
}

namespace Nop.Services.Shipping
{
    public interface IShipmentService
    {
        Task<Shipment> GetShipmentByIdAsync(int shipmentId);
        Task<IList<Shipment>> GetShipmentsByIdsAsync(int[] shipmentIds);
        Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<IList<Customer>> GetCustomersByIdsAsync(int[] customerIds);
        Task<IList<Address>> GetAddressesByCustomerIdAsync(int customerId);
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    /// <summary>
    /// A bare marker here; in nopCommerce it derives from IPlugin.
    /// </summary>
    public interface IMiscPlugin { }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<Country> GetCountryByAddressAsync(Address address);
    }

    public interface IStateProvinceService
    {
        Task<StateProvince> GetStateProvinceByAddressAsync(Address address);
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<Language> GetLanguageByIdAsync(int languageId);
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey, int languageId = 0);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;
        Task<string> GetLocalizedAsync<TEntity>(TEntity entity, Expression<Func<TEntity, string>> keySelector, int languageId);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null);
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool persistForTheNextRequest = true);
        void ErrorNotification(string message, bool persistForTheNextRequest = true);
    }
}

namespace Nop.Services.Security
{
    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permissionSystemName);
    }

    public static class StandardPermissionProvider
    {
        public const string ManageOrders = "ManageOrders";
        public const string ManageCustomers = "ManageCustomers";
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// A plain abstract class here; in nopCommerce it implements IPlugin, which declares the
    /// descriptor and the install and uninstall methods.
    /// </summary>
    public abstract class BasePlugin
    {
        public PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}
