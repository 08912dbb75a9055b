/*
 * Tests the static Settings reader against real registry values: each check writes a value through
 * RegistryValues, reads a Settings member, and lets disposal restore the key. The checks cover
 * parsing of booleans, enums, sizes, floats, ports and strings with their fallbacks, the switch to
 * a second key, the per-session protocol lookup, pen control, and the ten snapshot slots that
 * remember which display was chosen for a desktop layout.
 */
using System.Drawing;
using System.Reflection;
using Microsoft.Win32;
using SollaRix;
using Xunit;

namespace SigToolESIDeviceGV.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The read runs inside the using block, so it sees the new value before the old one is
        /// restored.
        /// </summary>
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
            // Deleting the value (null) yields true; both 'FALSE' and '0' read as false.
            Assert.True(With<bool>("EnablePreviousNextButtons", null, () => Settings.ESIPrevNextButtons_Enable));
            Assert.False(With<bool>("EnablePreviousNextButtons", "FALSE", () => Settings.ESIPrevNextButtons_Enable));
            Assert.False(With<bool>("EnablePreviousNextButtons", "0", () => Settings.ESIPrevNextButtons_Enable));
            // '2' counts as true, while text that is neither a boolean nor a number falls back to
            // false.
            Assert.True(With<bool>("SignatureImageZoom", "2", () => Settings.ESISignatureImageZoom));
            Assert.False(With<bool>("SignatureImageZoom", "maybe", () => Settings.ESISignatureImageZoom));
        }

        [Fact]
        public void EnumsParseWithoutCaseButAlignmentAndImageFormatNeedTheExactName()
        {
            Assert.Equal(ESIMode.RegularConsoleWindow, With("ESIMode", "regularconsolewindow", () => Settings.ESIMode));
            Assert.Equal(ButtonSize.Default, With("SigningButtonSize", "huge", () => Settings.ESISigningButtonSize));
            Assert.Equal(ContentAlignment.MiddleCenter, With("DisplayContentAlign", "MiddleCenter", () => Settings.ESIDisplayContentAlign));
            // Lower-case 'middlecenter' is not accepted for alignment and gives TopLeft.
            Assert.Equal(ContentAlignment.TopLeft, With("DisplayContentAlign", "middlecenter", () => Settings.ESIDisplayContentAlign));
            // 'JPG' clears the BMP flag, but lower-case 'jpg' is not recognized and leaves it
            // true.
            Assert.False(With("SignatureImageFormat", "JPG", () => Settings.ESISignatureImage_BMP));
            Assert.True(With("SignatureImageFormat", "jpg", () => Settings.ESISignatureImage_BMP));
        }

        [Fact]
        public void NumbersAndSizesFallBackToTheirDefaultsWhenMissingOrOutOfRange()
        {
            Assert.Equal(new Size(640, 200), With("SignViewPreferSize", "640, 200", () => Settings.ESISignViewSize));
            // A zero width discards the whole size, including the valid height, just as unparsable
            // text does, giving 500 by 150.
            Assert.Equal(new Size(500, 150), With("SignViewPreferSize", "0, 200", () => Settings.ESISignViewSize));
            Assert.Equal(new Size(500, 150), With("SignViewPreferSize", "wide", () => Settings.ESISignViewSize));
            Assert.Equal(0.25f, With("SignatureImageBorder", "0.25", () => Settings.ESISignatureImageBorder));
            // 1.5 is out of range and falls back to 0.1.
            Assert.Equal(0.1f, With("SignatureImageBorder", "1.5", () => Settings.ESISignatureImageBorder));
            Assert.Equal(1000, With("HostViewRefreshIntervalMS", null, () => Settings.ImageRefreshInterval));
            Assert.Equal(250, With("HostViewRefreshIntervalMS", "250", () => Settings.ImageRefreshInterval));
            // One RegistryValues is reused so both writes are undone together; '-5' falls back to
            // port 8733.
            using (var reg = new RegistryValues().Set(RegistryValues.DeviceControl, "WCFServerTcpPort", "-5"))
            {
                Assert.Equal(8733, Settings.DeviceServerTcpPort);
                reg.Set(RegistryValues.DeviceControl, "WCFServerTcpPort", "9000");
                Assert.Equal(9000, Settings.DeviceServerTcpPort);
            }
        }

        [Fact]
        public void StringSettingsAreTheRegistryTextElseTheDefaultWhenEmpty()
        {
            using (var reg = new RegistryValues().Set(RegistryValues.DeviceControl, "WCFServerPipeURL", "net.pipe://localhost/Mine"))
            {
                Assert.Equal("net.pipe://localhost/Mine", Settings.DeviceServerPipeURL);
                // An empty string, not only a missing value, makes the address fall back to the
                // built-in one.
                reg.Set(RegistryValues.DeviceControl, "WCFServerPipeURL", "");
                Assert.Equal("net.pipe://localhost/EvrinexService/GemViewDeviceService", Settings.DeviceServerPipeURL);
            }
        }

        [Fact]
        public void HyperDriveKeySwitchesLaterReadsToTheOtherKey()
        {
            // REG_ESI_PATH is private and static, so it is read by reflection and put back
            // afterwards; otherwise later tests would keep reading the second key.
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
                    // Restored in finally so a failed assertion cannot leave the static path
                    // changed.
                    path.SetValue(null, original);
                }
            }
        }

        [Fact]
        public void VMwareProtocolIsReadFromTheSessionKeyThenTheSharedOne()
        {
            // The per-session subkey is named by this process's session id.
            string session = @"Volatile Environment\" + System.Diagnostics.Process.GetCurrentProcess().SessionId;
            using (var reg = new RegistryValues().Set("Volatile Environment", "ViewClient_Protocol", "blast", Registry.CurrentUser))
            {
                Assert.Equal(WinAPIs.WF_PROTOCOL.WFProtocolBlast, Settings.GetVMwareViewClientProtocol());
                // A session value wins over the shared 'blast'. Names match regardless of case
                // ('PcoIp', 'Rdp'), and 'ica' gives WFProtocolNone instead of falling through to
                // the shared value.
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
            // AnyTime makes the property true without the device service; SigningOnly has to ask
            // the service, which is not running here, so it reads false.
            using (var reg = new RegistryValues().Set(RegistryValues.DeviceControl, "PenEnableMode", "AnyTime"))
            {
                Assert.True(DeviceControl.GemViewPenEnable4PenControl);
                reg.Set(RegistryValues.DeviceControl, "PenEnableMode", "SigningOnly");
                Assert.False(DeviceControl.GemViewPenEnable4PenControl);
            }
        }

        /// <summary>
        /// Slots are kept per user, under a key named by the user name.
        /// </summary>
        internal static readonly string Snapshots = @"SOFTWARE\Evrinex Systems, Inc.\GemView\DisplaySnapShots\" + System.Environment.UserName;

        /// <summary>
        /// Serializes a DesktopSnapshot with ToString, the form Slot parses back.
        /// </summary>
        internal static string Snapshot(string name, int index, System.DateTime time, params Rectangle[] bounds)
        {
            var snapshot = new DesktopSnapshot { SelectDisplayName = name, SelectBoundIndex = index, Timestamp = time };
            snapshot.DisplayBounds.AddRange(bounds);
            return snapshot.ToString();
        }

        /// <summary>
        /// Deletes the timestamp and all ten slots, recording their old values for disposal.
        /// </summary>
        internal static RegistryValues EmptySlots()
        {
            var reg = new RegistryValues().Set(Snapshots, "DisplayNameTimestamp", null);
            for (int i = 0; i < 10; i++)
                reg.Set(Snapshots, "DisplayName" + i, null);
            return reg;
        }

        private static DesktopSnapshot Slot(int i) =>
            new DesktopSnapshot((string)Registry.LocalMachine.OpenSubKey(Snapshots).GetValue("DisplayName" + i, ""), i);

        [Fact]
        public void GemViewDisplayNameIsStoredWithTheDesktopAndReadBackWhileFresh()
        {
            var desktop = new[] { new Rectangle(0, 0, 1280, 1024), new Rectangle(1280, 0, 1280, 800) };
            var other = new[] { new Rectangle(0, 0, 800, 600), new Rectangle(800, 0, 800, 600) };
            var old = System.DateTime.Now.AddDays(-1);
            using (var reg = EmptySlots())
            {
                reg.Set(Snapshots, "DisplayName0", Snapshot(@"\\.\DISPLAY5", 0, old, other))
                   .Set(Snapshots, "DisplayName1", Snapshot(@"\\.\DISPLAY6", 0, old, desktop));
                // The desktop array is expected to match the screen the tests run on, so the
                // setter writes the name and a fresh timestamp into slot 1 and leaves slot 0, with
                // its other layout, untouched.
                Settings.GemViewDisplayName = @"\\.\DISPLAY2";
                Assert.Equal(@"\\.\DISPLAY2", Slot(1).SelectDisplayName);
                Assert.Equal(desktop, Slot(1).DisplayBounds);
                Assert.Equal(@"\\.\DISPLAY5", Slot(0).SelectDisplayName);
                Assert.True(Slot(1).Timestamp > old);

                reg.Set(Snapshots, "DisplayName1", Snapshot(@"\\.\DISPLAY2", 1, old, desktop));
                // With a stored index of 1 the getter returns 'Display 1' rather than the device
                // name.
                Assert.Equal("Display 1", Settings.GemViewDisplayName);
                reg.Set(Snapshots, "DisplayNameTimestamp", old.ToString());
                // A day-old DisplayNameTimestamp makes the stored name stale, so the getter
                // returns an empty string.
                Assert.Equal("", Settings.GemViewDisplayName);
            }
        }

        [Fact]
        public void ANewDesktopTakesAnIdleSlotElseTheOldest()
        {
            var other = new[] { new Rectangle(0, 0, 800, 600), new Rectangle(800, 0, 800, 600) };
            var now = System.DateTime.Now;
            using (var reg = EmptySlots())
            {
                // Fills every slot but 3, slot i dated i minutes back, with slot 6 pushed 100
                // minutes further so it is the oldest.
                for (int i = 0; i < 10; i++)
                    if (i != 3)
                        reg.Set(Snapshots, "DisplayName" + i, Snapshot(@"\\.\DISPLAY" + i, 0, now.AddMinutes(-i - (i == 6 ? 100 : 0)), other));
                Settings.GemViewDisplayName = @"\\.\DISPLAY7";
                // No slot matches the desktop, so the name goes to the empty slot 3.
                Assert.Equal(@"\\.\DISPLAY7", Slot(3).SelectDisplayName);

                reg.Set(Snapshots, "DisplayName3", Snapshot(@"\\.\DISPLAY3", 0, now, other));
                // With all ten slots filled, the oldest, slot 6 at 106 minutes back, is
                // overwritten.
                Settings.GemViewDisplayName = @"\\.\DISPLAY8";
                Assert.Equal(@"\\.\DISPLAY8", Slot(6).SelectDisplayName);
            }
        }
    }
}
