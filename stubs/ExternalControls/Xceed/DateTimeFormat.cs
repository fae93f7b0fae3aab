// Stand-in for Xceed.Wpf.Toolkit.DateTimeFormat (Xceed Extended WPF Toolkit, not served).
// Only the member ManagerAP uses: with Custom the picker shows its value in FormatString.
namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        Custom
    }
}
