/*
 * Runs one file transfer, on either side. The path constructor builds the offer for a sender.
 * Start then runs Send on a background thread, which waits for IsSend, reads the file through Read
 * in 64 KiB blocks and sends each one as command 0x42 to RemotePoint. The model constructor takes
 * a received offer, and the caller must open m_FileStream before calling Write for each arriving
 * block. Stop sets a flag under the lock on m_TransferInfoList, and Read and the send loop both
 * check it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Solredex.CC.ChatService;

namespace Solredex.CC.TransferHelper
{
    /// <summary>
    /// 一次文件传送：发送方读出文件分块发送，接收方把收到的块写入保存的文件
    /// </summary>
    public class FileTransferManager
    {
        /// <summary>
        /// 65536 bytes; a 200000-byte file is read as blocks of 65536, 65536, 65536 and 3392.
        /// </summary>
        private const int BlockSize = 64 * 1024; //每块大小
        /// <summary>
        /// Volatile so that the waiting loop in Send sees a Stop made on another thread without
        /// taking the lock.
        /// </summary>
        private volatile bool m_IsStop; //已停止
        private long m_Received; //已写入的字节数
        /// <summary>
        /// Null when the path is missing or empty; Read and the sending thread dereference it, so
        /// callers check it first.
        /// </summary>
        public FileTransferModel m_FileTransferModel; //文件信息，发送方不能发送时为 null
        public FileStream m_FileStream; //接收方保存的文件
        public List<TransferInfo> m_TransferInfoList; //已读出还未发送的数据块

        /// <summary>
        /// 已发送或已写入的字节数（在传送线程上通知）
        /// </summary>
        public event Action<long> Progress;

        /// <summary>
        /// 发送方构造函数：不存在的文件和空文件不能发送
        /// </summary>
        public FileTransferManager(string path)
        {
            m_TransferInfoList = new List<TransferInfo>();
            FileInfo info = new FileInfo(path);
            if (info.Exists && info.Length > 0)
            {
                m_FileTransferModel = new FileTransferModel
                {
                    ID = Guid.NewGuid().ToString("N"),
                    FilePath = path,
                    FileName = info.Name,
                    FileSuffix = info.Extension,
                    FileSize = info.Length
                };
            }
        }

        /// <summary>
        /// 接收方构造函数：对方发来的文件信息
        /// </summary>
        public FileTransferManager(FileTransferModel model)
        {
            m_TransferInfoList = new List<TransferInfo>();
            m_FileTransferModel = model;
        }

        /// <summary>
        /// 开始发送：对方同意后把文件分块发到对方地址
        /// </summary>
        public void Start()
        {
            new Thread(Send) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 停止传送
        /// </summary>
        public void Stop()
        {
            // Because of the lock, Stop waits for a Read or a removal that is in progress; after
            // Stop returns, no new block is added to the list.
            lock (m_TransferInfoList)
            {
                m_IsStop = true;
            }
        }

        /// <summary>
        /// 读出文件的下一块，放入待发送列表；读完或已停止时返回 null
        /// </summary>
        public TransferInfo Read(Stream stream)
        {
            // The offset is taken before reading, so each block records where its bytes start in
            // the file, e.g. 131072 for the third block.
            long position = stream.Position;
            byte[] data = new byte[BlockSize];
            int count = stream.Read(data, 0, data.Length);
            lock (m_TransferInfoList)
            {
                // The stop check comes after the read, so bytes already read are dropped rather
                // than queued.
                if (count <= 0 || m_IsStop)
                {
                    return null;
                }
                // Trims the last block to its real length, 3392 bytes in the 200000-byte example.
                Array.Resize(ref data, count);
                TransferInfo block = new TransferInfo
                {
                    Transfer = new TransferBlock { Id = m_FileTransferModel.ID, Position = position },
                    Data = data
                };
                m_TransferInfoList.Add(block);
                return block;
            }
        }

        /// <summary>
        /// 把收到的数据块写到保存文件中它的位置
        /// </summary>
        public void Write(TransferInfo block)
        {
            // Seeks to each block's own offset, so blocks written in any order still land in
            // place.
            m_FileStream.Position = block.Transfer.Position;
            m_FileStream.Write(block.Data, 0, block.Data.Length);
            // Progress gets the sum of the lengths written so far, raised on the thread that calls
            // Write.
            m_Received += block.Data.Length;
            Progress?.Invoke(m_Received);
        }

        /// <summary>
        /// 发送线程：等待对方同意，然后逐块发送，对方不在线或已停止时结束
        /// </summary>
        private void Send()
        {
            // Polls every 100 ms until other code sets IsSend; a Stop during the wait ends the
            // thread before the file is opened.
            while (!m_FileTransferModel.IsSend)
            {
                if (m_IsStop)
                {
                    return;
                }
                Thread.Sleep(100);
            }
            using (FileStream stream = new FileStream(m_FileTransferModel.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                TransferInfo block;
                while ((block = Read(stream)) != null)
                {
                    // Waits on the send task's Result; a false result ends the thread and leaves
                    // this block in the list.
                    if (!SendTransfer.SendIMRequestInfo(0x42, 0u, m_FileTransferModel.RemotePoint, block.ToArray()).Result)
                    {
                        return;
                    }
                    lock (m_TransferInfoList)
                    {
                        // A Stop made while the block was being sent ends the loop before the
                        // block is removed.
                        if (m_IsStop)
                        {
                            return;
                        }
                        m_TransferInfoList.Remove(block);
                    }
                    // Reports the block's end offset, e.g. 131072 after the second block.
                    Progress?.Invoke(block.Transfer.Position + block.Data.Length);
                }
            }
        }
    }
}
