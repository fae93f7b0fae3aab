// Stand-in: the XAML namespace URIs of the Hardcodet WPF NotifyIcon library and of the Xceed
// Extended WPF Toolkit (neither is served), mapped to the stand-in namespaces of this assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
