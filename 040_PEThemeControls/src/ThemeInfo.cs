/*
 * The default styles of the theme's controls are in Themes/Generic.xaml of this assembly.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
