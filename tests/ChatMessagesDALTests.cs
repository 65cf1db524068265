/*
 * Checks that ChatMessagesDAL pages one account's messages from newest to oldest, still reads them
 * after reopening the same database file, and keeps other accounts' rows out of both the pages and
 * the counts.
 */
using System;
using System.IO;
using System.Linq;
using Solredex.CC.ChatModel;
using Xunit;

namespace Solredex.CC.Tests
{
    public class ChatMessagesDALTests
    {
        [Fact]
        public void PagesRunBackFromTheNewestMessagesOfOneAccount()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            ChatMessagesDAL dal = new ChatMessagesDAL(file);
            DateTime start = new DateTime(2026, 12, 1, 9, 0, 0);
            // Adds 65 messages for account 1002, one minute apart with payload byte i, and one
            // message for 1003 at each i = 0, 10, ..., 60, seven in all.
            for (int i = 0; i < 65; i++)
            {
                dal.Add(new ChatMessageModel { Account = 1002, SendTime = start.AddMinutes(i), Message = new[] { (byte)i } });
                if (i % 10 == 0)
                {
                    dal.Add(new ChatMessageModel { Account = 1003, SendTime = start, Message = new byte[] { 200 } });
                }
            }
            // 再次打开同一个文件：表已存在
            dal = new ChatMessagesDAL(file);

            var newest = dal.GetMesCountPage(0, 30, 1002);
            // Page 0 of size 30 holds bytes 64 down to 35; page 1 holds 34 to 5, page 2 holds the
            // five left, and page 3 is empty.
            Assert.Equal(Enumerable.Range(35, 30).Reverse().Select(i => (byte)i), newest.Select(m => m.Message[0]));
            Assert.All(newest, m => Assert.Equal(65, m.SumCount));
            Assert.Equal(start.AddMinutes(64), newest[0].SendTime);
            Assert.Equal(Enumerable.Range(5, 30).Reverse().Select(i => (byte)i), dal.GetMesCountPage(1, 30, 1002).Select(m => m.Message[0]));
            Assert.Equal(new byte[] { 4, 3, 2, 1, 0 }, dal.GetMesCountPage(2, 30, 1002).Select(m => m.Message[0]));
            Assert.Empty(dal.GetMesCountPage(3, 30, 1002));
            var other = dal.GetMesCountPage(0, 30, 1003);
            Assert.Equal(7, other.Count);
            Assert.All(other, m => Assert.Equal(7, m.SumCount));
        }
    }
}
