/*
 * Drives FileTransferManager without a network: blocks from the sender's Read pass through
 * TransferInfo's bytes to the receiver's Write, and the saved file must match the original. Other
 * tests check that empty or missing files yield no offer, and that after Stop the next Read
 * returns null without queueing a block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Solredex.CC.TransferHelper;
using Xunit;

namespace Solredex.CC.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// Fills a temp file with random bytes seeded by the size, so equal sizes give equal
        /// content; size 0 gives an empty file.
        /// </summary>
        private static string TempFile(int size)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            File.WriteAllBytes(file, data);
            return file;
        }

        [Fact]
        public void OfferedFileIsSavedByteForByte()
        {
            string path = TempFile(200000);
            FileTransferManager sender = new FileTransferManager(path);
            // The offer goes through ToArray and Parse, as it would on the wire.
            FileTransferModel offer = FileTransferModel.Parse(sender.m_FileTransferModel.ToArray());
            Assert.Equal(sender.m_FileTransferModel.ID, offer.ID);
            Assert.Equal(Path.GetFileName(path), offer.FileName);
            Assert.Equal(".bin", offer.FileSuffix);
            Assert.Equal(200000, offer.FileSize);

            FileTransferManager receiver = new FileTransferManager(offer);
            string saved = path + ".saved";
            // The receiver never opens its own file, so the test assigns m_FileStream before any
            // Write.
            receiver.m_FileStream = new FileStream(saved, FileMode.Create, FileAccess.Write);
            List<long> progress = new List<long>();
            receiver.Progress += progress.Add;
            using (FileStream stream = File.OpenRead(path))
            {
                TransferInfo block;
                while ((block = sender.Read(stream)) != null)
                {
                    TransferInfo arrived = TransferInfo.Parse(block.ToArray());
                    Assert.Equal(offer.ID, arrived.Transfer.Id);
                    receiver.Write(arrived);
                }
            }
            receiver.m_FileStream.Close();
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(saved));
            // Three full 65536-byte blocks and a 3392-byte tail give these running totals.
            Assert.Equal(new long[] { 65536, 131072, 196608, 200000 }, progress);
        }

        [Fact]
        public void EmptyOrMissingFileCannotBeSent()
        {
            Assert.Null(new FileTransferManager(TempFile(0)).m_FileTransferModel);
            // Appending a suffix to a fresh temp file's path gives a path with no file behind it.
            Assert.Null(new FileTransferManager(TempFile(0) + ".missing").m_FileTransferModel);
        }

        [Fact]
        public void StopEndsReadingAtOnce()
        {
            string path = TempFile(200000);
            FileTransferManager sender = new FileTransferManager(path);
            using (FileStream stream = File.OpenRead(path))
            {
                Assert.NotNull(sender.Read(stream));
                Assert.Single(sender.m_TransferInfoList);
                sender.Stop();
                Assert.Null(sender.Read(stream));
                Assert.Single(sender.m_TransferInfoList);
            }
        }
    }
}
