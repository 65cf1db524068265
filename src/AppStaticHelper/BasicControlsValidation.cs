/*
 * Key handler for numeric text boxes: a key event marked handled goes no further, so only digits
 * and editing or navigation keys get through.
 */
using System.Windows.Input;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary>
    /// 控件输入验证
    /// </summary>
    public static class BasicControlsValidation
    {
        /// <summary>
        /// 文本框只能输入数字，移动和删除键照常可用
        /// </summary>
        public static void TextBoxValidationNumber(object sender, KeyEventArgs e)
        {
            // Top-row digits count only without modifiers, so Shift+digit symbols are blocked;
            // keypad digits pass with any modifier.
            bool digit = (e.Key >= Key.D0 && e.Key <= Key.D9 && Keyboard.Modifiers == ModifierKeys.None)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool edit = e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right
                || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Tab;
            e.Handled = !digit && !edit;
        }
    }
}
