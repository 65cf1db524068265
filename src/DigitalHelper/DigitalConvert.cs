/*
 * Conversion helpers that return a given fallback instead of throwing, plus byte-count formatting
 * for display.
 */
using System;

namespace Solredex.CC.DigitalHelper
{
    /// <summary>
    /// 数值转换
    /// </summary>
    public static class DigitalConvert
    {
        /// <summary>
        /// 转换为整数，不能转换时返回fallback
        /// </summary>
        public static int ToInt(object value, int fallback)
        {
            try
            {
                // Any exception from Convert.ToInt32, such as a format or overflow error, returns
                // the fallback, so "abc" gives fallback.
                return value == null ? fallback : Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        /// <summary>
        /// 转换为字符串，null 时返回fallback
        /// </summary>
        public static string ToString(object value, string fallback)
        {
            return value == null ? fallback : value.ToString();
        }

        /// <summary>
        /// 文件大小的显示文字（B、KB、MB、GB）
        /// </summary>
        public static string ToFileSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or the unit is GB. 1536 gives "1.5KB",
            // 1024 gives "1KB" because "0.##" drops trailing zeros, and 5 TB stays in GB as
            // "5120GB".
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format("{0:0.##}{1}", value, units[unit]);
        }
    }
}
