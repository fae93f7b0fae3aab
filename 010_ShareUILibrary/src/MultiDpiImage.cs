using System.Windows;
using System.Windows.Controls;

namespace ShareUILibrary
{
    /// <summary>
    /// Image whose source is the ResourceManager image of ImageID, from the asset folder that
    /// matches the screen DPI.
    /// </summary>
    public class MultiDpiImage : Image
    {
        public static readonly DependencyProperty ImageIDProperty = DependencyProperty.Register("ImageID", typeof(DpiImageID), typeof(MultiDpiImage), new PropertyMetadata(new PropertyChangedCallback(ImageID_PropertyChanged)));

        public DpiImageID ImageID
        {
            get
            {
                return (DpiImageID)GetValue(ImageIDProperty);
            }
            set
            {
                SetValue(ImageIDProperty, value);
            }
        }

        private static void ImageID_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            MultiDpiImage image = obj as MultiDpiImage;
            if (image != null)
            {
                image.Source = ResourceManager.Instance.GetImage((DpiImageID)e.NewValue);
            }
        }
    }
}
