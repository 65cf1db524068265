/*
 * Loads the program icon from the embedded resource named Logo.ico, creating a new Icon each time
 * Logo is read.
 */
using System.Drawing;

namespace Solredex.CC.AppResource.Properties
{
    /// <summary>
    /// 程序资源（Logo.ico 是空白的占位图标）
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// 程序图标
        /// </summary>
        public static Icon Logo
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Logo.ico")); }
        }
    }
}
