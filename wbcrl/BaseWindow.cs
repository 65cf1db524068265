/*
 * Base for borderless windows: the constructor removes the system frame and shows a resize grip,
 * and pressing the left button on the window starts a drag.
 */
using System.Windows;
using System.Windows.Input;

namespace Solredex.CC.WindowContorl
{
    /// <summary>
    /// 无边框窗体基类：标题栏由窗体自己画，按住左键可拖动窗体
    /// </summary>
    public class BaseWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public BaseWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// 按住左键拖动窗体
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove throws unless the left button is down, and a maximized window is not
            // dragged.
            if (e.ButtonState == MouseButtonState.Pressed && WindowState == WindowState.Normal)
            {
                DragMove();
            }
        }
    }
}
