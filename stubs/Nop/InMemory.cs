// Stand-in for the host platform: its services over in-memory data read from the sample data file at start.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

namespace Nop.Data
{
    /// <summary>The shop's data, as read from the sample data file.</summary>
    public class NopData
    {
        public Dictionary<string, string> Settings { get; set; }
        public Dictionary<string, string> LocaleResources { get; set; }
        public List<Store> Stores { get; set; }
        public List<Language> Languages { get; set; }
        public List<Country> Countries { get; set; }
        public List<StateProvince> StateProvinces { get; set; }
        public List<Address> Addresses { get; set; }
        public List<Customer> Customers { get; set; }
        public Dictionary<int, List<int>> CustomerAddresses { get; set; }
        public List<Vendor> Vendors { get; set; }
        public List<Product> Products { get; set; }
        public List<Order> Orders { get; set; }
        public List<OrderItem> OrderItems { get; set; }
        public List<Shipment> Shipments { get; set; }
        public List<ShipmentItem> ShipmentItems { get; set; }
        public int CurrentVendorId { get; set; }
        public List<string> Permissions { get; set; }
        public List<(string Type, string Message)> Notifications { get; } = new();

        public static NopData Load(string path) => JsonSerializer.Deserialize<NopData>(File.ReadAllText(path),
            new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
    }

    public class DataServices : IProductService, IOrderService, IShipmentService, ICustomerService, IAddressService,
        ICountryService, IStateProvinceService, IStoreService, ILanguageService, IPermissionService, IWorkContext
    {
        private readonly NopData _data;

        public DataServices(NopData data) => _data = data;

        private static Task<T> ById<T>(IEnumerable<T> items, int? id) where T : BaseEntity =>
            Task.FromResult(items.FirstOrDefault(item => item.Id == id));

        /// <summary>
        /// Results keep the order of the data list, not of ids, and a null ids array throws;
        /// nopCommerce returns them in the order of the given ids and an empty list for null or
        /// empty ids.
        /// </summary>
        private static Task<IList<T>> ByIds<T>(IEnumerable<T> items, int[] ids) where T : BaseEntity =>
            Task.FromResult<IList<T>>(items.Where(item => ids.Contains(item.Id)).ToList());

        public Task<Product> GetProductByIdAsync(int productId) => ById(_data.Products, productId);
        public Task<Order> GetOrderByIdAsync(int orderId) => ById(_data.Orders, orderId);
        public Task<OrderItem> GetOrderItemByIdAsync(int orderItemId) => ById(_data.OrderItems, orderItemId);
        public Task<Shipment> GetShipmentByIdAsync(int shipmentId) => ById(_data.Shipments, shipmentId);
        public Task<IList<Shipment>> GetShipmentsByIdsAsync(int[] shipmentIds) => ByIds(_data.Shipments, shipmentIds);
        public Task<IList<ShipmentItem>> GetShipmentItemsByShipmentIdAsync(int shipmentId) =>
            Task.FromResult<IList<ShipmentItem>>(_data.ShipmentItems.Where(item => item.ShipmentId == shipmentId).ToList());
        public Task<IList<Customer>> GetCustomersByIdsAsync(int[] customerIds) => ByIds(_data.Customers, customerIds);
        public Task<IList<Address>> GetAddressesByCustomerIdAsync(int customerId) =>
            ByIds(_data.Addresses, _data.CustomerAddresses.GetValueOrDefault(customerId, new List<int>()).ToArray());
        public Task<Address> GetAddressByIdAsync(int addressId) => ById(_data.Addresses, addressId);
        public Task<Country> GetCountryByAddressAsync(Address address) => ById(_data.Countries, address?.CountryId);
        public Task<StateProvince> GetStateProvinceByAddressAsync(Address address) => ById(_data.StateProvinces, address?.StateProvinceId);
        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(_data.Stores);
        public Task<Language> GetLanguageByIdAsync(int languageId) => ById(_data.Languages, languageId);
        /// <summary>
        /// Grants any name the data file lists, for every caller; nopCommerce checks the roles of
        /// the current customer.
        /// </summary>
        public Task<bool> AuthorizeAsync(string permissionSystemName) => Task.FromResult(_data.Permissions.Contains(permissionSystemName));
        public Task<Vendor> GetCurrentVendorAsync() => ById(_data.Vendors, _data.CurrentVendorId);
        /// <summary>
        /// Takes the first published language and throws when none is published, ignoring the
        /// customer and store choices nopCommerce uses.
        /// </summary>
        public Task<Language> GetWorkingLanguageAsync() => Task.FromResult(_data.Languages.First(language => language.Published));
    }

    /// <summary>Settings stored under the keys "typename.propertyname" in lower case.</summary>
    public class SettingService : ISettingService
    {
        private readonly NopData _data;

        public SettingService(NopData data) => _data = data;

        private static string Key(Type type, string name) => $"{type.Name}.{name}".ToLowerInvariant();

        private static object FromString(string value, Type type) => type == typeof(List<string>)
            ? value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);

        public ISettings LoadSetting(Type type)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
                if (_data.Settings.TryGetValue(Key(type, property.Name), out var value))
                    property.SetValue(settings, FromString(value, property.PropertyType));
            return settings;
        }

        public Task<T> LoadSettingAsync<T>() where T : ISettings, new() => Task.FromResult((T)LoadSetting(typeof(T)));

        public Task SaveSettingAsync<T>(T settings) where T : ISettings
        {
            foreach (var property in typeof(T).GetProperties())
            {
                var value = property.GetValue(settings);
                _data.Settings[Key(typeof(T), property.Name)] = value is List<string> list
                    ? string.Join(",", list)
                    : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            }
            return Task.CompletedTask;
        }

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            foreach (var key in _data.Settings.Keys.Where(key => key.StartsWith(Key(typeof(T), ""))).ToList())
                _data.Settings.Remove(key);
            return Task.CompletedTask;
        }

        public Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default) =>
            Task.FromResult(_data.Settings.TryGetValue(key.Trim().ToLowerInvariant(), out var value)
                ? (T)FromString(value, typeof(T))
                : defaultValue);
    }

    /// <summary>Locale resources of the one language; a missing one reads as its key.</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly NopData _data;

        public LocalizationService(NopData data) => _data = data;

        /// <summary>
        /// Keys match case-sensitively and languageId is ignored; nopCommerce trims and lower-cases
        /// the key and looks in the given or working language.
        /// </summary>
        public Task<string> GetResourceAsync(string resourceKey, int languageId = 0) =>
            Task.FromResult(_data.LocaleResources.GetValueOrDefault(resourceKey, resourceKey));

        /// <summary>
        /// A missing resource gives the bare member name, where nopCommerce splits a camel-case
        /// name into words.
        /// </summary>
        public Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct =>
            Task.FromResult(_data.LocaleResources.GetValueOrDefault($"Enums.{typeof(TEnum)}.{enumValue}", enumValue.ToString()));

        /// <summary>
        /// Always returns the entity's own value; nopCommerce first looks for a localized value in
        /// that language.
        /// </summary>
        public Task<string> GetLocalizedAsync<TEntity>(TEntity entity, Expression<Func<TEntity, string>> keySelector, int languageId) =>
            Task.FromResult(keySelector.Compile()(entity));

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var resource in resources)
                _data.LocaleResources[resource.Key] = resource.Value;
            return Task.CompletedTask;
        }

        public Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            foreach (var key in _data.LocaleResources.Keys.Where(key => key.StartsWith(resourceNamePrefix)).ToList())
                _data.LocaleResources.Remove(key);
            return Task.CompletedTask;
        }
    }

    /// <summary>Notifications are kept until the next host page shows them, and written to the console.</summary>
    public class NotificationService : INotificationService, ILogger
    {
        private readonly NopData _data;

        public NotificationService(NopData data) => _data = data;

        private void Add(string type, string message)
        {
            Console.WriteLine($"{type}: {message}");
            _data.Notifications.Add((type, message));
        }

        /// <summary>
        /// persistForTheNextRequest is ignored here: every notification goes into the shared list.
        /// </summary>
        public void SuccessNotification(string message, bool persistForTheNextRequest = true) => Add("success", message);
        public void ErrorNotification(string message, bool persistForTheNextRequest = true) => Add("error", message);

        public Task ErrorAsync(string message, Exception exception = null)
        {
            // Written only to the console; nopCommerce stores a log record.
            Console.WriteLine($"error: {message} {exception}");
            return Task.CompletedTask;
        }
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        /// <summary>
        /// Outside a request HttpContext is null and this throws, where nopCommerce's gives an
        /// empty string.
        /// </summary>
        public string GetStoreHost(bool useSsl) => $"{(useSsl ? "https" : "http")}://{_httpContextAccessor.HttpContext.Request.Host}/";
        public string GetStoreLocation() => GetStoreHost(_httpContextAccessor.HttpContext.Request.IsHttps);
    }

    /// <summary>Maps "~/" to the host's content root.</summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(string root) => _root = root;

        public string MapPath(string path) => Path.Combine(_root, path.TrimStart('~', '/'));
        public bool FileExists(string filePath) => File.Exists(filePath);
        public string Combine(params string[] paths) => Path.Combine(paths);
    }
}
