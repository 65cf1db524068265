/*
 * A TCP transport that frames each packet with a 4-byte length. A listener thread accepts
 * connections and gives each one its own reader thread, which raises Received once per frame.
 * Sending is per destination: the first Send to an address creates a blocking queue and a
 * dedicated thread that connects on demand, writes frames in order, and completes each packet's
 * TaskCompletionSource with true or false. m_LastSends keeps the newest task per address so Flush
 * can wait for everything queued so far. Both dictionaries are guarded by locking m_SendQueues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Solredex.CC.ChatService
{
    /// <summary>
    /// 网络服务：在自己的端口接收数据包，按对方地址排队发送数据包（每个包前加四字节长度）
    /// </summary>
    public class NetWorkServer
    {
        private TcpListener m_Listener; //监听
        /// <summary>
        /// Queues are never removed, so each address's send thread lives for the rest of the
        /// process.
        /// </summary>
        private Dictionary<IPEndPoint, BlockingCollection<Tuple<byte[], TaskCompletionSource<bool>>>> m_SendQueues; //每个对方地址的发送队列
        /// <summary>
        /// Each queue is first-in first-out, so when an address's last task completes, all earlier
        /// packets to that address are finished.
        /// </summary>
        private Dictionary<IPEndPoint, Task<bool>> m_LastSends = new Dictionary<IPEndPoint, Task<bool>>(); //每个对方地址最后排队的包

        /// <summary>
        /// 收到一个完整的数据包（在接收线程上，同一连接的包按发送顺序）
        /// </summary>
        public event Action<byte[]> Received;

        /// <summary>
        /// 构造函数
        /// </summary>
        public NetWorkServer(int port)
        {
            m_Listener = new TcpListener(IPAddress.Any, port);
            m_SendQueues = new Dictionary<IPEndPoint, BlockingCollection<Tuple<byte[], TaskCompletionSource<bool>>>>();
        }

        /// <summary>
        /// 开始监听
        /// </summary>
        public void Start()
        {
            m_Listener.Start();
            // Background threads do not keep the process alive after the main window closes.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 发送数据包：只排队，不阻塞调用者；发出后结果为 true，对方不在线时为 false
        /// </summary>
        public Task<bool> Send(byte[] packet, IPEndPoint to)
        {
            BlockingCollection<Tuple<byte[], TaskCompletionSource<bool>>> queue;
            lock (m_SendQueues)
            {
                // IPEndPoint compares by address and port, so one queue and one thread exist per
                // distinct endpoint.
                if (!m_SendQueues.TryGetValue(to, out queue))
                {
                    queue = new BlockingCollection<Tuple<byte[], TaskCompletionSource<bool>>>();
                    m_SendQueues.Add(to, queue);
                    new Thread(() => SendQueue(queue, to)) { IsBackground = true }.Start();
                }
                TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
                queue.Add(Tuple.Create(packet, result));
                m_LastSends[to] = result.Task;
                return result.Task;
            }
        }

        /// <summary>
        /// 等待已排队的包发完（最多5秒），用于程序退出前
        /// </summary>
        public void Flush()
        {
            Task[] sends;
            lock (m_SendQueues)
            {
                sends = m_LastSends.Values.ToArray();
            }
            // Returns after 5000 ms even if some packets are still unsent; the wait result is
            // ignored.
            Task.WaitAll(sends, 5000);
        }

        /// <summary>
        /// 依次发出一个对方地址的数据包，连接断开时下一个包重新连接
        /// </summary>
        private void SendQueue(BlockingCollection<Tuple<byte[], TaskCompletionSource<bool>>> queue, IPEndPoint to)
        {
            TcpClient client = null;
            foreach (Tuple<byte[], TaskCompletionSource<bool>> item in queue.GetConsumingEnumerable())
            {
                try
                {
                    // 对方关闭了连接（可读而没有数据）时重新连接，否则这个包会丢失
                    if (client != null && client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
                    {
                        client.Close();
                        client = null;
                    }
                    if (client == null)
                    {
                        client = new TcpClient(to.AddressFamily);
                        client.Connect(to);
                    }
                    BinaryWriter writer = new BinaryWriter(client.GetStream());
                    // BinaryWriter writes the Int32 little-endian, matching ReadInt32 in Receive.
                    // A 300-byte packet goes out as a 4-byte 300 followed by the 300 bytes.
                    writer.Write(item.Item1.Length);
                    writer.Write(item.Item1);
                    writer.Flush();
                    item.Item2.SetResult(true);
                }
                catch (Exception)
                {
                    //对方不在线或连接断开
                    if (client != null)
                    {
                        client.Close();
                        client = null;
                    }
                    // A failed packet is not retried; the next packet reconnects because client is
                    // now null.
                    item.Item2.SetResult(false);
                }
            }
        }

        /// <summary>
        /// 接受连接
        /// </summary>
        private void Accept()
        {
            while (true)
            {
                TcpClient client = m_Listener.AcceptTcpClient();
                new Thread(() => Receive(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// 读出一个连接上的数据包，直到连接断开
        /// </summary>
        private void Receive(TcpClient client)
        {
            using (client)
            {
                try
                {
                    BinaryReader reader = new BinaryReader(client.GetStream());
                    while (true)
                    {
                        // ReadInt32 at end of stream throws EndOfStreamException, an IOException,
                        // which ends the loop through the catch below.
                        int length = reader.ReadInt32();
                        byte[] packet = reader.ReadBytes(length);
                        // ReadBytes returns fewer bytes when the stream ends mid-frame, so a
                        // partial frame closes the connection without raising Received.
                        if (packet.Length < length)
                        {
                            return;
                        }
                        // Handlers run on this connection's thread, one packet at a time.
                        Received?.Invoke(packet);
                    }
                }
                catch (IOException)
                {
                    //连接断开
                }
            }
        }
    }
}
