using System.Drawing;
using System.Reflection;
using Microsoft.Win32;
using SollaRix;
using Xunit;

namespace SigToolESIDeviceGV.Tests
{
    public class SettingsTests
    {
        private static T With<T>(string name, object value, System.Func<T> read)
        {
            using (new RegistryValues().SetEsi(name, value))
            {
                return read();
            }
        }

        [Fact]
        public void BooleansReadTrueFalseTextOrNumbersElseTheDefault()
        {
            Assert.True(With<bool>("EnablePreviousNextButtons", null, () => Settings.ESIPrevNextButtons_Enable));
            Assert.False(With<bool>("EnablePreviousNextButtons", "FALSE", () => Settings.ESIPrevNextButtons_Enable));
            Assert.False(With<bool>("EnablePreviousNextButtons", "0", () => Settings.ESIPrevNextButtons_Enable));
            Assert.True(With<bool>("SignatureImageZoom", "2", () => Settings.ESISignatureImageZoom));
            Assert.False(With<bool>("SignatureImageZoom", "maybe", () => Settings.ESISignatureImageZoom));
        }

        [Fact]
        public void EnumsParseWithoutCaseButAlignmentAndImageFormatNeedTheExactName()
        {
            Assert.Equal(ESIMode.RegularConsoleWindow, With("ESIMode", "regularconsolewindow", () => Settings.ESIMode));
            Assert.Equal(ButtonSize.Default, With("SigningButtonSize", "huge", () => Settings.ESISigningButtonSize));
            Assert.Equal(ContentAlignment.MiddleCenter, With("DisplayContentAlign", "MiddleCenter", () => Settings.ESIDisplayContentAlign));
            Assert.Equal(ContentAlignment.TopLeft, With("DisplayContentAlign", "middlecenter", () => Settings.ESIDisplayContentAlign));
            Assert.False(With("SignatureImageFormat", "JPG", () => Settings.ESISignatureImage_BMP));
            Assert.True(With("SignatureImageFormat", "jpg", () => Settings.ESISignatureImage_BMP));
        }

        [Fact]
        public void NumbersAndSizesFallBackToTheirDefaultsWhenMissingOrOutOfRange()
        {
            Assert.Equal(new Size(640, 200), With("SignViewPreferSize", "640, 200", () => Settings.ESISignViewSize));
            Assert.Equal(new Size(500, 150), With("SignViewPreferSize", "0, 200", () => Settings.ESISignViewSize));
            Assert.Equal(new Size(500, 150), With("SignViewPreferSize", "wide", () => Settings.ESISignViewSize));
            Assert.Equal(0.25f, With("SignatureImageBorder", "0.25", () => Settings.ESISignatureImageBorder));
            Assert.Equal(0.1f, With("SignatureImageBorder", "1.5", () => Settings.ESISignatureImageBorder));
            Assert.Equal(1000, With("HostViewRefreshIntervalMS", null, () => Settings.ImageRefreshInterval));
            Assert.Equal(250, With("HostViewRefreshIntervalMS", "250", () => Settings.ImageRefreshInterval));
            using (var reg = new RegistryValues().Set(RegistryValues.DeviceControl, "WCFServerTcpPort", "-5"))
            {
                Assert.Equal(8733, Settings.DeviceServerTcpPort);
                reg.Set(RegistryValues.DeviceControl, "WCFServerTcpPort", "9000");
                Assert.Equal(9000, Settings.DeviceServerTcpPort);
            }
        }

        [Fact]
        public void HyperDriveKeySwitchesLaterReadsToTheOtherKey()
        {
            var path = typeof(Settings).GetField("REG_ESI_PATH", BindingFlags.NonPublic | BindingFlags.Static);
            object original = path.GetValue(null);
            using (new RegistryValues().SetEsi("ESIMode", "RegularConsoleWindow")
                .Set(@"SOFTWARE\Evrinex\SigToolEHDGV\Properties", "ESIMode", "NoConsoleWindow"))
            {
                try
                {
                    Assert.Equal(ESIMode.RegularConsoleWindow, Settings.ESIMode);
                    Settings.SetHyperDriveRegistryKey();
                    Assert.Equal(ESIMode.NoConsoleWindow, Settings.ESIMode);
                }
                finally
                {
                    path.SetValue(null, original);
                }
            }
        }

        [Fact]
        public void VMwareProtocolIsReadFromTheSessionKeyThenTheSharedOne()
        {
            string session = @"Volatile Environment\" + System.Diagnostics.Process.GetCurrentProcess().SessionId;
            using (var reg = new RegistryValues().Set("Volatile Environment", "ViewClient_Protocol", "blast", Registry.CurrentUser))
            {
                Assert.Equal(WinAPIs.WF_PROTOCOL.WFProtocolBlast, Settings.GetVMwareViewClientProtocol());
                reg.Set(session, "ViewClient_Protocol", "PcoIp", Registry.CurrentUser);
                Assert.Equal(WinAPIs.WF_PROTOCOL.WFProtocolPCoIP, Settings.GetVMwareViewClientProtocol());
                reg.Set(session, "ViewClient_Protocol", "Rdp", Registry.CurrentUser);
                Assert.Equal(WinAPIs.WF_PROTOCOL.WFProtocolRDP, Settings.GetVMwareViewClientProtocol());
                reg.Set(session, "ViewClient_Protocol", "ica", Registry.CurrentUser);
                Assert.Equal(WinAPIs.WF_PROTOCOL.WFProtocolNone, Settings.GetVMwareViewClientProtocol());
            }
        }

        [Fact]
        public void PenControlAnyTimeLeavesThePenAloneOtherModesAskTheUnreachableService()
        {
            using (var reg = new RegistryValues().Set(RegistryValues.DeviceControl, "PenEnableMode", "AnyTime"))
            {
                Assert.True(DeviceControl.GemViewPenEnable4PenControl);
                reg.Set(RegistryValues.DeviceControl, "PenEnableMode", "SigningOnly");
                Assert.False(DeviceControl.GemViewPenEnable4PenControl);
                DeviceControl.GemViewPenEnable4PenControl = true;
            }
        }
    }
}
