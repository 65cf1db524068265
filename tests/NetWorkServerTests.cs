/*
 * Exercises NetWorkServer over loopback, with each test on its own ports. One test checks that
 * queued packets, one of them 5 MiB, arrive whole and in order after Flush. Another checks that
 * sending to a port with nobody listening returns false quickly without throwing. The last checks
 * that after the contact drops the connection, the next packet goes out on a new one.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Solredex.CC.ChatService;
using Xunit;

namespace Solredex.CC.Tests
{
    public class NetWorkServerTests
    {
        [Fact]
        public async Task PacketsArriveWholeAndInOrder()
        {
            NetWorkServer sender = new NetWorkServer(39101);
            NetWorkServer receiver = new NetWorkServer(39102);
            BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
            receiver.Received += received.Add;
            sender.Start();
            receiver.Start();
            IPEndPoint to = new IPEndPoint(IPAddress.Loopback, 39102);
            // 5 × 1048576 = 5242880 bytes, random from a fixed seed so the content is the same on
            // every run.
            byte[] picture = new byte[5 * 1048576];
            new System.Random(1).NextBytes(picture);

            // The three sends are started without awaiting, so they are queued together and their
            // order is checked on arrival.
            Task<bool> first = sender.Send(new byte[] { 1 }, to);
            Task<bool> second = sender.Send(picture, to);
            Task<bool> last = sender.Send(new byte[] { 3, 3 }, to);
            // 退出前等待：已排队的包都已发出
            sender.Flush();
            // last.IsCompleted is checked before any await, so Flush must have returned only after
            // every queued send finished.
            Assert.True(last.IsCompleted && await first && await second && await last);

            byte[] packet;
            Assert.True(received.TryTake(out packet, 10000));
            Assert.Equal(new byte[] { 1 }, packet);
            Assert.True(received.TryTake(out packet, 10000));
            Assert.Equal(picture, packet);
            Assert.True(received.TryTake(out packet, 10000));
            Assert.Equal(new byte[] { 3, 3 }, packet);
        }

        [Fact]
        public async Task SendToNobodyNeitherThrowsNorWaits()
        {
            NetWorkServer sender = new NetWorkServer(39103);
            Stopwatch watch = Stopwatch.StartNew();
            var result = sender.Send(new byte[] { 1 }, new IPEndPoint(IPAddress.Loopback, 39104));
            // Send must hand back its task within 500 ms even though port 39104 has no listener.
            Assert.True(watch.ElapsedMilliseconds < 500);
            Assert.False(await result);
            // 对方上线后，下一个包照常送达
            NetWorkServer receiver = new NetWorkServer(39104);
            BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
            receiver.Received += received.Add;
            receiver.Start();
            Assert.True(await sender.Send(new byte[] { 2 }, new IPEndPoint(IPAddress.Loopback, 39104)));
            byte[] packet;
            Assert.True(received.TryTake(out packet, 10000));
            Assert.Equal(new byte[] { 2 }, packet);
        }

        [Fact]
        public async Task PacketAfterTheContactRestartsIsNotLost()
        {
            NetWorkServer sender = new NetWorkServer(39105);
            TcpListener contact = new TcpListener(IPAddress.Loopback, 39106);
            contact.Start();
            IPEndPoint to = new IPEndPoint(IPAddress.Loopback, 39106);
            Assert.True(await sender.Send(new byte[] { 1 }, to));
            using (TcpClient first = contact.AcceptTcpClient())
            {
                // On the wire, a packet is an Int32 length (little-endian, as BinaryReader reads
                // it) followed by its bytes; here the length is 1 for the one-byte packet.
                Assert.Equal(1, new BinaryReader(first.GetStream()).ReadInt32());
            }
            // 对方关闭了连接（程序重新启动），下一个包要走新的连接
            Thread.Sleep(200);
            var result = sender.Send(new byte[] { 2 }, to);
            Task<TcpClient> second = contact.AcceptTcpClientAsync();
            // WhenAny with a 5-second delay asserts that a second connection is opened within that
            // time.
            Assert.Same(second, await Task.WhenAny(second, Task.Delay(5000)));
            BinaryReader reader = new BinaryReader((await second).GetStream());
            // The new connection carries the whole second packet: length 1, then byte 2.
            Assert.Equal(1, reader.ReadInt32());
            Assert.Equal(2, reader.ReadByte());
            Assert.True(await result);
        }
    }
}
