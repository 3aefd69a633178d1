using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace GarreRa.Tests
{
    public class ControlTests
    {
        [Fact]
        public void HostedControlShowsItsModelsVersionAndSafetyOptions()
        {
            using (UiHost host = new UiHost())
            {
                ComboBox models = host.Find<ComboBox>("cboxModule");
                Assert.Equal(new[] { "APS57E", "APS901E", "RS-X70-EDP" }, host.Run(c => models.Items.Cast<string>().ToArray()));
                Assert.Equal(0, host.Run(c => models.SelectedIndex));
                Assert.Equal("AxVer:1.2.3", host.Run(c => host.Find<Label>("lblVersion").Text));
                Assert.Equal("Engineering Mode", host.Run(c => host.Find<Label>("lblEngLabel").Text));
                // The log text is matched verbatim, spelling included.
                Assert.Contains("AvtiveX Version:1.2.3", host.LogText);

                int supported, enabled;
                ((IObjectSafety)host.Control).GetInterfaceSafetyOptions(0, out supported, out enabled);
                // The control must report both flags, and as both supported and enabled.
                int both = IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER | IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA;
                Assert.Equal(both, supported);
                Assert.Equal(both, enabled);
            }
        }

        [Fact]
        public void ActiveXVersionIsTheDllFileVersion()
        {
            using (UiHost host = new UiHost())
            {
                // The file version has four parts, while the label and the log above show three.
                Assert.Equal("1.2.3.0", host.Run(c => c.GetActiveXVersion()));
            }
        }

        [Fact]
        public void ClearButtonEmptiesTheLogThenLogsTheVersion()
        {
            using (UiHost host = new UiHost())
            {
                host.Run(c => { host.Find<Button>("btnClearLog").PerformClick(); return 0; });
                Assert.Matches(new Regex(@"^\[\d\d:\d\d:\d\d\.\d{3}\] 1\.2\.3\.0\r?\n$"), host.LogText);
            }
        }
    }
}
