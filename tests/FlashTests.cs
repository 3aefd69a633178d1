using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarreRa.Tests
{
    public class FlashTests
    {
        /// <summary>
        /// A file written to this folder is expected to be fetched at the URL with the file name
        /// appended, so the URL must end with a slash.
        /// </summary>
        private static readonly string served = Environment.GetEnvironmentVariable("GARRERA_FIRMWARE_DIR");
        private static readonly string server = Environment.GetEnvironmentVariable("GARRERA_FIRMWARE_URL");

        // A .nlf image: 20-byte header (tag, header size, format version, information, data size), then data.
        private static byte[] ServeImage(string name, int dataLength)
        {
            List<byte> image = new List<byte>(Encoding.ASCII.GetBytes("NLF1"));
            image.AddRange(new byte[] { 0x00, 0x14, 0x01, 0x00 });
            image.AddRange(Encoding.ASCII.GetBytes("TESTFW01"));
            // The data size is four bytes, but only the last one is set, so dataLength must stay
            // below 256.
            image.AddRange(new byte[] { 0x00, 0x00, 0x00, (byte)dataLength });
            // Because 7 is odd, i*7+3 gives distinct bytes for up to 256 positions, so a moved or
            // dropped byte shows up.
            for (int i = 0; i < dataLength; i++) image.Add((byte)(i * 7 + 3));
            File.WriteAllBytes(Path.Combine(served, name), image.ToArray());
            return image.ToArray();
        }

        private static byte[] Flashed(byte[] image)
        {
            // The data is rounded up to whole 20-byte lines: 130 bytes give 140, so 10 zero bytes
            // are appended.
            int padded = (image.Length - 20 + 19) / 20 * 20;
            return image.Skip(20).Concat(new byte[padded - (image.Length - 20)]).ToArray();
        }

        [Fact]
        public void FlashWritesTheImageAfterItsHeaderAndCompletesTheFirmware()
        {
            byte[] image = ServeImage("fw.nlf", 130);
            string md5 = RenbetixLinkUtil.GetMD5(image).ToLower();
            string written = Path.GetTempFileName();
            // Blank firmware makes the later detect prove the flash completed: the status goes
            // from 2 to 1.
            using (new DongleStandIn("--blank --firmware-out " + written))
            using (UiHost host = new UiHost())
            {
                Assert.StartsWith("1,Flash Firmware Success! (", host.Run(c => c.FlashFirmwareStr(server + "fw.nlf", md5)));
                Assert.Equal(Flashed(image), File.ReadAllBytes(written));
                Assert.Equal("100", host.Run(c => c.GetFlashProgress()));
                string detected = host.Run(c => c.DetectDeviceStr());
                Assert.Equal("1", DataTranslate.Deserialize<List<string[]>>(DataTranslate.Decrypt(detected))[0][0]);
            }
            File.Delete(written);
        }

        [Fact]
        public void FlashStopsOnAWrongMd5OrAMissingFile()
        {
            ServeImage("fw.nlf", 40);
            using (UiHost host = new UiHost())
            {
                // The space after "0," is part of the expected text.
                Assert.StartsWith("0, Download Firmware File Invalid!(", host.Run(c => c.FlashFirmwareStr(server + "fw.nlf", "00112233445566778899AABBCCDDEEFF")));
                // A fixed model URL reaches the firmware server through http_proxy, which has no vendor files.
                Assert.StartsWith("0,Download Firmware File Fail!(", host.Run(c => c.FlashFirmwareStr("http://203.0.113.10/FILES/156c4e5bf96abcfb2cf33e84485100b3.nlf", "156c4e5bf96abcfb2cf33e84485100b3")));
                // A failed flash must leave the running flag cleared.
                Assert.Equal("0", host.Run(c => c.GetIsFlashRunning()));
            }
        }

        [Fact]
        public void FlashInTheBackgroundReportsProgressToTheUi()
        {
            byte[] image = ServeImage("fw.nlf", 200);
            using (new DongleStandIn())
            using (UiHost host = new UiHost())
            {
                host.Run(c => { c.FlashFirmwareAsync(server + "fw.nlf", RenbetixLinkUtil.GetMD5(image)); return 0; });
                List<string> states = new List<string>();
                DateTime end = DateTime.Now.AddSeconds(60);
                string running;
                // At least five samples are taken even when the first reads not running, so a
                // flash that has not yet raised the flag is not missed. Sampling is bounded at 60
                // seconds.
                do
                {
                    Thread.Sleep(50);
                    running = host.Run(c => c.GetIsFlashRunning());
                    states.Add(running + "/" + host.Run(c => c.GetFlashProgress()));
                } while ((running == "1" || states.Count < 5) && DateTime.Now < end);

                // At least one sample must catch the flash part-way. 200 data bytes make ten
                // 20-byte lines to report between 0 and 100.
                Assert.Contains(states, s => s.StartsWith("1/") && s != "1/0" && s != "1/100");
                Assert.Equal("0/100", states.Last());
                Assert.StartsWith("1,Flash Firmware Success! (", host.Run(c => c.GetFlashResult()));
                Assert.Equal(100, host.Run(c => host.Find<ProgressBar>("progressBar1").Value));
                Assert.Equal("100%", host.Run(c => host.Find<Label>("lblPercent").Text));
                Assert.Contains("FinishFlashFirmware procedure.", host.LogText);
            }
        }

        [Fact]
        public void WebFilesAreFetchedWithTheirBytes()
        {
            byte[] image = ServeImage("web.nlf", 60);
            string copy = Path.GetTempFileName();
            try
            {
                // ReadWebFile1 also writes the download to the given path, which is read back
                // below.
                Assert.Equal(RenbetixLinkUtil.GetMD5(image), RenbetixLinkUtil.GetMD5(RenbetixLinkUtil.ReadWebFile1(server + "web.nlf", copy)));
                Assert.Equal(image, RenbetixLinkUtil.ReadLocalFile(copy));
                Assert.Equal(image, RenbetixLinkUtil.ReadWebFile2(server + "web.nlf"));
                Assert.Equal(image, RenbetixLinkUtil.ReadWebFile3(server + "web.nlf"));
                // A missing file gives a single zero byte, not null or an exception.
                Assert.Equal(new byte[] { 0 }, RenbetixLinkUtil.ReadWebFile3(server + "missing.nlf"));
            }
            finally
            {
                File.Delete(copy);
            }
        }
    }
}
