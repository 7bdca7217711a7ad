using System.Windows;

// The default styles of the templated controls (ButtonEx, EditableCell, AnimatedBar, BarChart) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
