// Stand-in: the XAML namespace URI of the Xceed Extended WPF Toolkit (not served), mapped to the
// stand-in namespace of this assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
