/*
 * Sets a window's icon from image data held in a memory stream.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary>
    /// 图像转换
    /// </summary>
    public static class ImageConvert
    {
        /// <summary>
        /// 用流中的图标设置窗体图标
        /// </summary>
        public static void SetWindowIcon(Window window, MemoryStream ms)
        {
            // Rewinds in case the stream was just written. OnLoad reads the whole image now, so
            // the stream can be disposed afterwards.
            ms.Position = 0;
            window.Icon = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }
    }
}
