/*
 * An Image that shows a picture file from the image folder by name, shrinking it only to fit
 * within 300×300. It keeps the name so GetBody can write it back as a pic tag.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Solredex.CC.ChatHelper
{
    /// <summary>
    /// 显示图片文件夹中的一张图片（编辑框、聊天内容中的 &lt;pic|NAME/&gt;）
    /// </summary>
    public class ImageControl : Image
    {
        public string m_ImageName; //图片文件名

        /// <summary>
        /// 构造函数
        /// </summary>
        public ImageControl(string name)
        {
            m_ImageName = name;
            Stretch = Stretch.Uniform;
            StretchDirection = StretchDirection.DownOnly;
            MaxWidth = 300;
            MaxHeight = 300;
            string file = Path.Combine(ChatWindowHelper.ImagePath, name);
            // A missing file leaves Source empty. OnLoad reads the file at EndInit, so the file is
            // not kept open afterwards.
            if (File.Exists(file))
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(file);
                bitmap.EndInit();
                Source = bitmap;
            }
        }
    }
}
