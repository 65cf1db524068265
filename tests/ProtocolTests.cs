/*
 * Round-trips IMRequest through Serialize and Deserialize. One test compares every field after a
 * full write and read, and the other checks that both methods start at the given offset and leave
 * earlier bytes alone.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Solredex.CC.Protocol;
using Xunit;

namespace Solredex.CC.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void SerializedRequestReadsBackWithItsFontColourAndText()
        {
            IMRequest sent = new IMRequest(Protocols.Version.V_0001, 7, 0xaa)
            {
                SendUserIdentity = 1001,
                ReceiveUserIdentity = 1002,
                SendClientVersion = 0xbb,
                SendDateTime = new DateTime(2026, 12, 13, 8, 30, 15),
                Encode = Encoding.Unicode,
                FontStyle = new Font("宋体", 14f, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point),
                FontColor = Color.FromArgb(255, 200, 10, 20),
                Message = Encoding.Unicode.GetBytes("你好<pic|0A1B.png/>")
            };
            using (MemoryStream ms = new MemoryStream())
            {
                sent.Serialize(ms, 0u);
                // Deserialize overwrites the version, sequence and command given here; a literal 0
                // converts implicitly to any enum.
                IMRequest read = new IMRequest(0, 0, 0);
                // Reads from a fresh stream over a copy of the bytes, so the result does not
                // depend on where Serialize left ms's position.
                read.Deserialize(new MemoryStream(ms.ToArray()), 0u);
                Assert.Equal(0xaa, read.Command);
                Assert.Equal(1001u, read.SendUserIdentity);
                Assert.Equal(1002u, read.ReceiveUserIdentity);
                Assert.Equal(0xbb, read.SendClientVersion);
                Assert.Equal(sent.SendDateTime, read.SendDateTime);
                Assert.Equal(Encoding.Unicode, read.Encode);
                // Compared with the sent font's Name rather than a literal, because Font.Name
                // reports the family actually created, which can differ if 宋体 is not installed.
                Assert.Equal(sent.FontStyle.Name, read.FontStyle.Name);
                Assert.Equal(14f, read.FontStyle.Size);
                Assert.True(read.FontStyle.Bold && read.FontStyle.Underline && !read.FontStyle.Italic);
                Assert.Equal(sent.FontColor.ToArgb(), read.FontColor.ToArgb());
                Assert.Equal("你好<pic|0A1B.png/>", read.Encode.GetString(read.Message));
            }
        }

        [Fact]
        public void OffsetIsWhereTheRequestStartsForBothMethods()
        {
            // Only Encode, FontStyle and Message are set, because Serialize dereferences them; the
            // other fields keep their defaults.
            IMRequest sent = new IMRequest(Protocols.Version.V_0001, 1, 0x38)
            {
                Encode = Encoding.UTF8,
                FontStyle = new Font("宋体", 9f),
                Message = Encoding.UTF8.GetBytes("抖动")
            };
            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[] { 9, 9, 9 }, 0, 3);
            sent.Serialize(ms, 3u);
            Assert.Equal(new byte[] { 9, 9, 9 }, ms.ToArray().Take(3));
            IMRequest read = new IMRequest(0, 0, 0);
            // After Serialize the stream sits at its end, so this read works only because
            // Deserialize seeks to the offset itself.
            read.Deserialize(ms, 3u);
            Assert.Equal(0x38, read.Command);
            Assert.Equal("抖动", read.Encode.GetString(read.Message));
        }
    }
}
