/*
 * Gives access to the assembly's embedded string resources. The ThemeInfo attribute declares no
 * theme-specific dictionaries and places generic ones in this assembly.
 */
using System.Resources;
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace GarmeLin.Properties
{
    internal class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("GarmeLin.Properties.Resources", typeof(Resources).Assembly);
    }
}
