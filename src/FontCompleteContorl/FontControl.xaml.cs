/*
 * A font panel tied to one RichTextBox. It writes the chosen family, size, colour, bold and italic
 * straight to the editor's own properties, which affect all of its text and are what Construe
 * reads when showing a sent message. Underline is not a RichTextBox property, so it is applied
 * through an implicit Paragraph style in the editor's resources, with its state kept in
 * isUnderscore.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Solredex.CC.FontCompleteContorl
{
    /// <summary>
    /// 字体设置面板：设置编辑框的字体、字号、颜色、粗体、斜体和下划线
    /// </summary>
    public partial class FontControl
    {
        private RichTextBox m_Editor; //编辑框
        public bool isUnderscore; //下划线

        /// <summary>
        /// 构造函数
        /// </summary>
        public FontControl(RichTextBox editor)
        {
            InitializeComponent();
            m_Editor = editor;
            // 发送的字体是 System.Drawing.Font，所以只列出它能用常规样式创建的字体
            cmb_FontFamily.ItemsSource = System.Drawing.FontFamily.Families
                .Where(f => f.IsStyleAvailable(System.Drawing.FontStyle.Regular)).Select(f => f.Name).ToList();
            // If the editor's family is not in the list, the selection stays null and the change
            // handler does nothing.
            cmb_FontFamily.SelectedItem = editor.FontFamily.Source;
            // A size is preselected only when the editor's size is in this list; a default of 12
            // matches.
            cmb_FontSize.ItemsSource = new double[] { 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 36 };
            cmb_FontSize.SelectedItem = editor.FontSize;
        }

        /// <summary>
        /// 字体选择事件
        /// </summary>
        private void cmb_FontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_FontFamily.SelectedItem != null)
            {
                m_Editor.FontFamily = new FontFamily((string)cmb_FontFamily.SelectedItem);
            }
        }

        /// <summary>
        /// 字号选择事件
        /// </summary>
        private void cmb_FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_FontSize.SelectedItem != null)
            {
                m_Editor.FontSize = (double)cmb_FontSize.SelectedItem;
            }
        }

        /// <summary>
        /// 颜色按钮点击事件
        /// </summary>
        private void bnt_Color_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Copies the WinForms colour to a WPF colour channel by channel, alpha
                    // included.
                    m_Editor.Foreground = new SolidColorBrush(Color.FromArgb(dialog.Color.A, dialog.Color.R,
                        dialog.Color.G, dialog.Color.B));
                }
            }
        }

        /// <summary>
        /// 粗体、斜体、下划线按钮点击事件
        /// </summary>
        private void tbn_Style_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all three toggles and recomputes every style from their current
            // states; a null IsChecked counts as off.
            m_Editor.FontWeight = tbn_Bold.IsChecked == true ? FontWeights.Bold : FontWeights.Normal;
            m_Editor.FontStyle = tbn_Italic.IsChecked == true ? FontStyles.Italic : FontStyles.Normal;
            isUnderscore = tbn_Underline.IsChecked == true;
            // 下划线用段落样式加到编辑框中所有段落（包括清空后新输入的）
            Style paragraph = new Style(typeof(Paragraph));
            paragraph.Setters.Add(new Setter(Paragraph.TextDecorationsProperty, isUnderscore ? TextDecorations.Underline : null));
            // Replacing the resource keyed by the Paragraph type restyles existing and future
            // paragraphs. A null setter value removes the underline.
            m_Editor.Resources[typeof(Paragraph)] = paragraph;
        }
    }
}
