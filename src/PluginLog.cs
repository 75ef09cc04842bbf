/*
 * Holds fixed text keys and a reference date that TestDataPlugin reads when it loads and checks
 * the stored registration key.
 */
using System;

namespace MelveVo.Plugin.Misc.PrintShippingLabels;

public static class PluginLog
{
    public static string SystemName { get => "MelveVo.Plugin.Misc.PrintShippingLabels"; }

    public static string SystemName2 { get => "PluginDescriptor"; }

    public static string SystemName2All { get => "FFFF"; }

    public static string SystemName3 { get => "PluginDescriptor3"; }

    public static string Folder { get => "PluginFolder"; }

    public static DateTime NopCommerceReleaseDate => new DateTime(2022, 1, 5);
}
