/*
 * Shows a scan from raw image bytes; bytes that BitmapFrame cannot decode make the constructor
 * throw.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Manager.View
{
    /// <summary>
    /// Просмотр скана документа
    /// </summary>
    public partial class ImageViewer
    {
        public ImageViewer(byte[] image)
        {
            InitializeComponent();
            ScanImage.Source = BitmapFrame.Create(new MemoryStream(image));
        }
    }
}
