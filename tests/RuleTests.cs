using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GarreRa.Tests
{
    public class RuleTests
    {
        [Fact]
        public void SettingsListSurvivesTheCodecAndOtherTextGivesNull()
        {
            List<string[]> list = new List<string[]> { new[] { "1", "ok" }, new[] { "10C4", "89A8", "SN" } };
            string enc = DataTranslate.Encrypt(DataTranslate.Serialize(list));
            List<string[]> back = DataTranslate.Deserialize<List<string[]>>(DataTranslate.Decrypt(enc));
            Assert.Equal(list, back);
            // Text that is not the serialized form gives null rather than an exception.
            Assert.Null(DataTranslate.Deserialize<List<string[]>>("not the settings XML"));
        }

        [Fact]
        public void DataFileIsReadCheckedAndTurnedIntoAnArray()
        {
            // The count 10 hex is sixteen bytes, matching the 32 hex digits of data.
            string good = ":100000" + "01" + "00112233445566778899AABBCCDDEEFF" + "5A";
            // "ZZ" is not hex, so this line must fail the file check.
            string badData = ":100000" + "01" + "00112233ZZ556677889AABBCCDDEEFF0" + "5A";
            string path = Path.GetTempFileName();
            // The good line must come back trimmed, and the short ":0400000100" line must be
            // dropped.
            File.WriteAllLines(path, new[] { "  " + good + "  ", ":0400000100", badData });
            try
            {
                System.Collections.Specialized.StringCollection lines = RenbetixLinkUtil.ReadTextFile2StringCollection(path);
                Assert.Equal(new[] { good, badData }, RenbetixLinkUtil.StringCollection2StringArray(lines));
                Assert.False(RenbetixLinkUtil.IsValidEncDataFile(lines));
                lines.Remove(badData);
                Assert.True(RenbetixLinkUtil.IsValidEncDataFile(lines));
                // Changing the two characters after ":100000" from 01 to 00 must make the line
                // invalid.
                Assert.False(RenbetixLinkUtil.IsValidDataLine(good.Substring(0, 7) + "00" + good.Substring(9)));
                // An empty collection gives null, not an empty array.
                Assert.Null(RenbetixLinkUtil.StringCollection2StringArray(new System.Collections.Specialized.StringCollection()));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FrameCheckAcceptsCalCheckSumFramesOnly()
        {
            // The frame is start 5B, group 1, command 2, length 2, two payload bytes, a checksum
            // slot and end 2A.
            byte[] frame = { 0x5B, 0x01, 0x02, 0x02, 0x37, 0x42, 0x00, 0x2A };
            frame[6] = RenbetixLinkUtil.CalCheckSum(frame);
            Assert.True(RenbetixLinkUtil.IsValidDataFormat(frame));

            byte[] badTail = (byte[])frame.Clone();
            badTail[7] = 0x2B;
            byte[] badSum = (byte[])frame.Clone();
            badSum[6]++;
            byte[] badLength = (byte[])frame.Clone();
            badLength[3] = 0x03;
            // Lowering the checksum by one offsets the raised length byte, so the only fault is a
            // length that does not match the frame size.
            badLength[6]--;
            Assert.False(RenbetixLinkUtil.IsValidDataFormat(badTail));
            Assert.False(RenbetixLinkUtil.IsValidDataFormat(badSum));
            Assert.False(RenbetixLinkUtil.IsValidDataFormat(badLength));
        }

        [Fact]
        public void SettingBytesSurviveTheSettingListAndTheSetCommand()
        {
            // This is a 28-byte answer frame: four header bytes, 22 setting bytes at 4 to 25, then
            // the checksum and end byte.
            byte[] answer = new byte[28];
            for (int i = 4; i <= 25; i++) answer[i] = (byte)(i * 23);
            // The rows take the shape of the detect result's first four rows, and the call fills
            // the list in by reference.
            List<string[]> list = new List<string[]> { new[] { "1" }, new string[3], new string[1], new string[3] };
            RenbetixLinkUtil.GenFeatureSettingList("1.3", answer, ref list);

            byte[] command = new RenbetixLinkCOM("").GetSetDeviceSettingCmd(list);
            Assert.True(RenbetixLinkUtil.IsValidDataFormat(command));
            // 0x16 is 22, the length of the settings payload.
            Assert.Equal(new byte[] { 0x5B, 0x02, 0x02, 0x16 }, command.Take(4));
            Assert.Equal(answer.Skip(4).Take(22), command.Skip(4).Take(22));
        }

        [Fact]
        public void FlashLinesSkipTheHeaderAndPadTheLastLine()
        {
            // 45 data bytes after the 20-byte header make three 20-byte lines, and the last is
            // padded with 15 zeros.
            byte[] image = new byte[20 + 45];
            for (int i = 0; i < image.Length; i++) image[i] = (byte)(i + 1);
            List<byte[]> lines = new RenbetixLinkCOM("").GetFlashFirmwareCmd(image);

            Assert.Equal(3, lines.Count);
            List<byte> sent = new List<byte>();
            foreach (byte[] line in lines)
            {
                Assert.True(RenbetixLinkUtil.IsValidDataFormat(line));
                Assert.Equal(new byte[] { 0x5B, 0x03, 0x03, 0x14 }, line.Take(4));
                sent.AddRange(line.Skip(4).Take(20));
            }
            Assert.Equal(image.Skip(20).Concat(new byte[15]), sent);
        }
    }
}
