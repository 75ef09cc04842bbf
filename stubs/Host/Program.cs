// Stand-in for the host platform: a short host program that loads the plug-in and serves its pages on 127.0.0.1.
using System.Reflection;
using System.Text.Json;
using AutoMapper;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;

var builder = WebApplication.CreateBuilder(args);
var root = builder.Environment.ContentRootPath;
var data = NopData.Load(Path.Combine(root, "App_Data", "sampledata.json"));

// the plug-in: its descriptor, its assembly and the types the host looks for in it
var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(
    Directory.GetFiles(Path.Combine(root, "Plugins"), "plugin.json", SearchOption.AllDirectories).Single()));
var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName));
var pluginTypes = assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract).ToList();

var services = builder.Services;
services.AddHttpContextAccessor();
services.AddSingleton(data);
services.AddSingleton<DataServices>();
foreach (var type in typeof(DataServices).GetInterfaces())
    services.AddSingleton(type, provider => provider.GetRequiredService<DataServices>());
services.AddSingleton<NotificationService>();
services.AddSingleton<INotificationService>(provider => provider.GetRequiredService<NotificationService>());
services.AddSingleton<Nop.Services.Logging.ILogger>(provider => provider.GetRequiredService<NotificationService>());
services.AddSingleton<ISettingService, SettingService>();
services.AddSingleton<ILocalizationService, LocalizationService>();
services.AddSingleton<IWebHelper, WebHelper>();
services.AddSingleton<INopFileProvider>(new NopFileProvider(root));
// Each settings class is loaded once per scope with no store id, so every store sees the same
// values; nopCommerce loads settings for the current store.
foreach (var type in pluginTypes.Concat(typeof(NopData).Assembly.GetTypes()).Where(type => type.IsClass && typeof(ISettings).IsAssignableFrom(type)))
    services.AddScoped(type, provider => ((SettingService)provider.GetRequiredService<ISettingService>()).LoadSetting(type));
services.AddScoped(provider =>
{
    var plugin = (BasePlugin)ActivatorUtilities.CreateInstance(provider, pluginTypes.Single(type => type.IsSubclassOf(typeof(BasePlugin))));
    plugin.PluginDescriptor = descriptor;
    return plugin;
});

var startups = pluginTypes.Where(type => typeof(INopStartup).IsAssignableFrom(type))
    .Select(type => (INopStartup)Activator.CreateInstance(type)).OrderBy(startup => startup.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);

AutoMapperConfiguration.Mapper = new MapperConfiguration(configuration =>
{
    foreach (var profile in pluginTypes.Where(type => typeof(IOrderedMapperProfile).IsAssignableFrom(type))
        .Select(type => (Profile)Activator.CreateInstance(type)).OrderBy(profile => ((IOrderedMapperProfile)profile).Order))
        configuration.AddProfile(profile);
}).CreateMapper();

services.AddControllersWithViews().AddApplicationPart(assembly).AddRazorRuntimeCompilation();

var app = builder.Build();
EngineContext.Current = new EngineContext(app.Services);
foreach (var startup in startups)
    startup.Configure(app);

// install the plug-in when its settings are not there yet
var settingsPrefix = pluginTypes.Single(type => typeof(ISettings).IsAssignableFrom(type)).Name.ToLowerInvariant() + ".";
if (!data.Settings.Keys.Any(key => key.StartsWith(settingsPrefix)))
    await EngineContext.Current.Resolve<BasePlugin>().InstallAsync();

app.MapGet("/", (BasePlugin plugin) => Results.Redirect(plugin.GetConfigurationPageUrl()));
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}/{id?}");
app.Run();

public partial class Program;
