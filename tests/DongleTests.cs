using System;
using System.Collections.Generic;
using Xunit;

namespace GarreRa.Tests
{
    public class DongleTests
    {
        /// <summary>
        /// The control returns the row list serialized and then encrypted; this reverses both
        /// steps.
        /// </summary>
        private static List<string[]> Detect(UiHost host)
        {
            string enc = host.Run(c => c.DetectDeviceStr());
            return DataTranslate.Deserialize<List<string[]>>(DataTranslate.Decrypt(enc));
        }

        [Fact]
        public void DetectReadsTheModuleAndItsSettings()
        {
            using (DongleStandIn dongle = new DongleStandIn())
            using (UiHost host = new UiHost())
            {
                List<string[]> data = Detect(host);
                Assert.Equal(new[] { "1", "Detect Device and Get Setting Success!" }, data[0]);
                Assert.Equal(new[] { "10C4", "89A8" }, new[] { data[1][0], data[1][1] });
                Assert.Equal("RL0001", data[1][2], StringComparer.OrdinalIgnoreCase);
                Assert.Equal(new[] { "1.3" }, data[2]);
                // The module ID and serial are hex, followed by firmware major.minor from the boot
                // frame: major 2 and minor 5 give 2.5.
                Assert.Equal(new[] { "4E4C3030313233", "00010203", "2.5" }, data[3]);
                // Each setting byte becomes two nibbles, low first: 0x12 gives "2 1" and 0x0F
                // gives "F 0".
                Assert.Equal("2 1 4 3 6 5 8 7 A 9 C B E D 0 F F 0".Split(' '), data[4]);
                Assert.Equal("1 A 2 B 3 C 4 D 5 E 6 F 7 0 8 1 9 2 A 3 B 4 C 5".Split(' '), data[5]);
                Assert.Equal(new[] { "5" }, data[6]);
                Assert.Equal("1.3", host.Run(c => host.Find<System.Windows.Forms.Label>("lblBLVer").Text));
                // This is the empty get-settings request. Its checksum FD makes 02+01+00+FD equal
                // 0x100, which is 0 in the low byte.
                Assert.Contains("in  5B 02 01 00 FD 2A", dongle.Log);
            }
        }

        [Fact]
        public void DetectWithoutDongleOrWithBlankFirmwareSaysSo()
        {
            using (UiHost host = new UiHost())
            {
                Assert.Equal(new[] { "0", "Connect to RenbetixLink dongle Fail." }, Detect(host)[0]);
                // Unlike the detect result, the save result is plain "code,message" text.
                Assert.Equal("0,Connect to RenbetixLink dongle Fail.", host.Run(c => c.SaveDeviceSetting("")));
            }
            using (new DongleStandIn("--blank"))
            using (UiHost host = new UiHost())
            {
                List<string[]> data = Detect(host);
                Assert.Equal(new[] { "2", "Firmware is not completed." }, data[0]);
                // With blank firmware only four rows come back, and the settings rows are missing.
                Assert.Equal(4, data.Count);
            }
        }

        [Fact]
        public void SavedSettingsAreReadBackByTheNextDetect()
        {
            using (new DongleStandIn())
            using (UiHost host = new UiHost())
            {
                List<string[]> data = Detect(host);
                // The rows are edited in the decoded list and then re-encoded with the same
                // serialize-then-encrypt steps.
                data[4] = "0 1 2 3 4 5 6 7 8 9 A B C D E F 1 2".Split(' ');
                data[5] = "F E D C B A 9 8 7 6 5 4 3 2 1 0 F E D C B A 9 8".Split(' ');
                data[6] = new[] { "7F" };
                string enc = DataTranslate.Encrypt(DataTranslate.Serialize(data));

                Assert.Equal("1,Save Device Setting Success.", host.Run(c => c.SaveDeviceSetting(enc)));
                List<string[]> back = Detect(host);
                Assert.Equal("1", back[0][0]);
                Assert.Equal(data[4], back[4]);
                Assert.Equal(data[5], back[5]);
                Assert.Equal(data[6], back[6]);
            }
        }

        [Fact]
        public void DongleOnANamedPortConnectsAndAnswers()
        {
            string port = Environment.GetEnvironmentVariable("GARRERA_PORT");
            using (new DongleStandIn())
            using (RenbetixLinkCOM com = new RenbetixLinkCOM(port))
            {
                Assert.True(com.Connect(port));
                Assert.True(com.EnterFactoryMode());
                Assert.Equal("4E4C3030313233", com.moduleID);
                Assert.True(com.GetBootloaderVer());
                Assert.Equal("1.3", com.moduleBLV);
            }
            // For a path that does not exist, Connect must return false rather than throw.
            using (RenbetixLinkCOM com = new RenbetixLinkCOM("/nonexistent/ttyRL9"))
            {
                Assert.False(com.Connect("/nonexistent/ttyRL9"));
            }
        }
    }
}
