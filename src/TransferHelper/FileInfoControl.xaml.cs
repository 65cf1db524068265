/*
 * Fills one row of the file-transfer list from a FileTransferModel: it keeps the transfer ID in
 * m_ID, shows the name and formatted size, and sets the progress bar's maximum to the size in
 * bytes.
 */
using Solredex.CC.DigitalHelper;

namespace Solredex.CC.TransferHelper
{
    /// <summary>
    /// 文件传送列表中的一项
    /// </summary>
    public partial class FileInfoControl
    {
        public string m_ID; //传送编号

        /// <summary>
        /// 构造函数
        /// </summary>
        public FileInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示文件名和大小
        /// </summary>
        public void InsertFileShow(FileTransferModel model)
        {
            m_ID = model.ID;
            txt_FileName.Text = model.FileName;
            txt_FileSize.Text = "/" + DigitalConvert.ToFileSize(model.FileSize);
            progressBars.Maximum = model.FileSize;
        }
    }
}
