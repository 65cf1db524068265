/*
 * Turns editor content into message text and display, and moves pictures between the editor, disk
 * and the network. GetBody walks the rich text box in document order, turning text, line breaks
 * and paragraphs into text and each ImageControl into a <pic|NAME/> tag. Construe re-parses that
 * text into TextBlocks and ImageControls for the sender's own view. GetRichTextBoxBodyConstrue
 * also sends each picture to the contact as a 0x43 packet. Pictures live in the Image folder under
 * the data path: inserted ones are named by content hash, and received ones are stored by
 * SavePicture under the sent name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.ChatService;
using Brushes = System.Windows.Media.Brushes;
using FontFamily = System.Windows.Media.FontFamily;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace Solredex.CC.ChatHelper
{
    /// <summary>
    /// 聊天窗体的显示和编辑框内容
    /// </summary>
    public static class ChatWindowHelper
    {
        /// <summary>
        /// 图片文件夹：DataBasePath 下的 Image（自己插入的和收到的图片）
        /// </summary>
        public static string ImagePath
        {
            get
            {
                // CreateDirectory returns an existing folder without error, so every read makes
                // sure the folder exists. It depends on DataBasePath having been set in
                // App.OnStartup.
                return Directory.CreateDirectory(Path.Combine(
                    System.Windows.Application.Current.Properties["DataBasePath"].ToString(), "Image")).FullName;
            }
        }

        /// <summary>
        /// 把控件作为一段加到文本框最后
        /// </summary>
        public static void RtbDocumentBlocksAdd(RichTextBox box, UIElement element)
        {
            box.Document.Blocks.Add(new BlockUIContainer(element));
        }

        /// <summary>
        /// 发送内容在自己聊天框中的显示：当前用户名和时间，然后按编辑框的字体显示文字和图片
        /// </summary>
        public static Border Construe(RichTextBox editor)
        {
            StackPanel panel = new StackPanel();
            // Locks CurrentUserInfo while reading the name, as SendTransfer does when reading the
            // id.
            lock (AppStaticData.CurrentUserInfo)
            {
                panel.Children.Add(new TextBlock
                {
                    FontSize = 12,
                    FontFamily = new FontFamily("宋体"),
                    Foreground = Brushes.Green,
                    Text = AppStaticData.CurrentUserInfo.RealName + " " + DateTime.Now.ToString("HH:mm:ss")
                });
            }
            Paragraph first = editor.Document.Blocks.FirstBlock as Paragraph;
            WrapPanel message = new WrapPanel { Margin = new Thickness(3, 3, 3, 3) };
            // 与收到消息的显示相同：文字段和 <pic|NAME/> 按顺序分开
            foreach (Match match in Regex.Matches(GetBody(editor, null), "(?is)(?:(?!<pic\\|).)+|<pic\\|\\s*([^/]+)/>"))
            {
                // Text uses the editor's current font settings. Underline comes from the first
                // paragraph's TextDecorations, which FontControl sets through a paragraph style.
                if (match.Groups[1].Value == string.Empty)
                {
                    message.Children.Add(new TextBlock
                    {
                        FontSize = editor.FontSize,
                        FontFamily = editor.FontFamily,
                        Foreground = editor.Foreground,
                        FontWeight = editor.FontWeight,
                        FontStyle = editor.FontStyle,
                        TextDecorations = first == null ? null : first.TextDecorations,
                        Text = match.Value
                    });
                }
                else
                {
                    message.Children.Add(new ImageControl(match.Groups[1].Value));
                }
            }
            panel.Children.Add(message);
            return new Border { Child = panel };
        }

        /// <summary>
        /// 取得要发送的文字（图片写作 &lt;pic|NAME/&gt;），并先把每张图片发给对方
        /// </summary>
        public static string GetRichTextBoxBodyConstrue(RichTextBox editor, IPEndPoint to)
        {
            // Each picture is queued as soon as GetBody meets it. Because the network queue is per
            // address, it goes out ahead of any packet queued later, such as the text that refers
            // to it.
            return GetBody(editor, delegate(string name)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Layout: UTF-8 length-prefixed name, Int32 byte count, then the bytes.
                    // SavePicture reads them back in the same order.
                    BinaryWriter writer = new BinaryWriter(ms, Encoding.UTF8);
                    byte[] picture = File.ReadAllBytes(Path.Combine(ImagePath, name));
                    writer.Write(name);
                    writer.Write(picture.Length);
                    writer.Write(picture);
                    SendTransfer.SendIMRequestInfo(0x43, 0u, to, ms.ToArray());
                }
            });
        }

        /// <summary>
        /// 保存收到的图片（命令 0x43 的内容）到图片文件夹
        /// </summary>
        public static void SavePicture(byte[] message)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.UTF8);
            // Path.GetFileName keeps only the last part of the sent name, so the file is written
            // inside the Image folder.
            string name = Path.GetFileName(reader.ReadString());
            File.WriteAllBytes(Path.Combine(ImagePath, name), reader.ReadBytes(reader.ReadInt32()));
        }

        /// <summary>
        /// 把图片复制到图片文件夹（以内容的MD5命名），插入编辑框的光标处
        /// </summary>
        public static void SelectImageInRichTextBox(RichTextBox editor, FileInfo picture)
        {
            string name;
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = picture.OpenRead())
            {
                // The name is the MD5 hash as 32 hex digits (dashes removed) plus the lower-cased
                // extension. Identical content gets the same name, so the copy below is skipped.
                name = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "") + picture.Extension.ToLower();
            }
            string file = Path.Combine(ImagePath, name);
            if (!File.Exists(file))
            {
                picture.CopyTo(file);
            }
            TextPointer position = editor.CaretPosition;
            // The caret can sit outside any paragraph, for example in an empty document. A new
            // paragraph gives the InlineUIContainer a place to go.
            if (position.Paragraph == null)
            {
                Paragraph paragraph = new Paragraph();
                editor.Document.Blocks.Add(paragraph);
                position = paragraph.ContentStart;
            }
            InlineUIContainer container = new InlineUIContainer(new ImageControl(name), position);
            // Moves the caret past the image so further typing follows it.
            editor.CaretPosition = container.ElementEnd;
            editor.Focus();
        }

        /// <summary>
        /// 截取整个主屏幕，插入编辑框的光标处
        /// </summary>
        public static void ScreenshotInRichTextBox(RichTextBox editor)
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // The same temp file is overwritten each time. SelectImageInRichTextBox then copies it
            // under its hash name, so this name never reaches a message.
            string file = Path.Combine(Path.GetTempPath(), "Screenshot.png");
            using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
                }
                bitmap.Save(file, ImageFormat.Png);
            }
            SelectImageInRichTextBox(editor, new FileInfo(file));
        }

        /// <summary>
        /// 按文档顺序取出编辑框的文字（段落和换行为 \r\n）和图片（&lt;pic|NAME/&gt;），每张图片交给picture
        /// </summary>
        private static string GetBody(RichTextBox editor, Action<string> picture)
        {
            StringBuilder body = new StringBuilder();
            // Context positions step over runs and element boundaries; GetNextContextPosition
            // returns null past the document end, which ends the loop.
            for (TextPointer pointer = editor.Document.ContentStart; pointer != null;
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                TextPointerContext context = pointer.GetPointerContext(LogicalDirection.Forward);
                object element = pointer.GetAdjacentElement(LogicalDirection.Forward);
                if (context == TextPointerContext.Text)
                {
                    body.Append(pointer.GetTextInRun(LogicalDirection.Forward));
                }
                else if (context == TextPointerContext.EmbeddedElement && element is ImageControl)
                {
                    string name = ((ImageControl)element).m_ImageName;
                    body.AppendFormat("<pic|{0}/>", name);
                    picture?.Invoke(name);
                }
                else if (context == TextPointerContext.ElementStart
                    && (element is LineBreak || (element is Paragraph && body.Length > 0)))
                {
                    body.Append("\r\n");
                }
            }
            return body.ToString();
        }
    }
}
