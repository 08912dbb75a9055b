/*
 * Tests the plug-in's Windows API jobs against a desktop of two monitors: choosing, enabling and
 * switching the 1280x800 monitor, the display-changed signal, tablet detection from a listed set
 * of HID paths, remote-session detection from an environment variable and a registry value, screen
 * and window captures, DPI and friendly names, and pen samples turned into pointer presses. Shared
 * helpers set an environment variable for one body only, pump the message loop for about 300 ms,
 * and show plain coloured forms at exact bounds. Most tests undo what they change in finally
 * blocks or using scopes, because displays, environment and registry are shared by the whole
 * process.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SollaRix;
using Xunit;

namespace SigToolESIDeviceGV.Tests
{
    /// <summary>
    /// The jobs that rest on the Windows API, which stubs/native/winapi.c answers from the X server
    /// of stubs/start-display.sh ("Display 0" 1280x1024 primary, "Display 1" the 1280x800 GemView to
    /// its right) and from the environment variables SIGTOOL_HID_DEVICES and SIGTOOL_CLIENT_ADDRESS.
    /// </summary>
    public class WindowsApiJobTests
    {
        /// <summary>
        /// HID device path whose vid/pid part is 0543/e602, the pair
        /// AListedVidPidIsFoundAndAnotherIsNot expects to be found; other tests derive variants by
        /// replacing the "e602" text.
        /// </summary>
        const string GemView10 = @"\\?\hid#vid_0543&pid_e602#7&2b3c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        /// <summary>
        /// The second monitor lies to the right of the 1280-wide primary, so its left edge is x =
        /// 1280 and its size is 1280x800.
        /// </summary>
        static readonly Rectangle GemViewBounds = new Rectangle(1280, 0, 1280, 800);

        /// <summary>
        /// Single throws when no screen, or more than one, carries the name "Display i", so a test
        /// fails at once if the monitor layout differs.
        /// </summary>
        static Screen Screen(int i) => System.Windows.Forms.Screen.AllScreens.Single(s => s.DeviceName == "Display " + i);

        /// <summary>
        /// The finally puts the earlier value back even when an assertion throws; passing null as
        /// the value removes the variable for the body, and a null earlier value removes it again
        /// afterwards.
        /// </summary>
        static void WithEnv(string name, string value, Action body)
        {
            string old = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
            try { body(); } finally { Environment.SetEnvironmentVariable(name, old); }
        }

        /// <summary>
        /// Thirty rounds of 10 ms give shown forms about 300 ms to be painted and receive events
        /// before the test reads the screen or the cursor.
        /// </summary>
        static void Pump()
        {
            for (int i = 0; i < 30; i++) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>
        /// StartPosition Manual keeps the Bounds set next instead of letting Windows Forms place
        /// the form; the caller disposes the returned form.
        /// </summary>
        static Form ShowForm(Rectangle bounds, Color color, FormBorderStyle border = FormBorderStyle.None)
        {
            var form = new Form { FormBorderStyle = border, StartPosition = FormStartPosition.Manual, BackColor = color, ShowInTaskbar = false };
            form.Bounds = bounds;
            form.Show();
            Pump();
            return form;
        }

        [Fact]
        public void GemViewDisplayPicksThe1280x800MonitorAndReportsItsGeometry()
        {
            var display = new GemViewDisplay();

            Assert.Equal("Display 1", display.Name);
            Assert.Equal(GemViewBounds, display.Bounds);
            Assert.Equal(GemViewBounds, display.WorkingArea);
            Assert.Equal(new Size(1280, 800), display.Resolution);
            Assert.Equal(SollaRix.DisplayOrientation.Landscape, display.Orientation);
            Assert.Equal(DisplayState.AttachedToDesktop, display.State);
            Assert.Equal("Evrinex GemView Tablet Display", display.Description);
            Assert.True(display.Enable);
            // An unknown display name yields Size.Empty rather than an exception.
            Assert.Equal(new Size(1280, 800), GemViewDisplay.GetDisplaySize("Display 1"));
            Assert.Equal(Size.Empty, GemViewDisplay.GetDisplaySize("Display 9"));
            Assert.Equal(new[] { new Rectangle(0, 0, 1280, 1024), GemViewBounds }, GemViewDisplay.CurrentDesktopDisplayBounds);
            Assert.Equal(new Size(1280, 1024), new Size(GemViewDisplay.PrimaryDisplayWidth, GemViewDisplay.PrimaryDisplayHeight));
        }

        [Fact]
        public void DisablingTheGemViewDetachesItUntilItIsEnabledAgain()
        {
            var display = new GemViewDisplay();
            try
            {
                // After disabling, the monitor is still listed under "Display 1", but its size
                // lookup is empty and it has no friendly name.
                display.Enable = false;

                Assert.False(display.Enable);
                Assert.Equal(Size.Empty, GemViewDisplay.GetDisplaySize("Display 1"));
                Assert.Null(Screen(1).DeviceFriendlyName());
            }
            finally
            {
                // Re-enabled in finally so later tests still find the monitor even when an
                // assertion above failed.
                display.Enable = true;
            }
            Assert.True(display.Enable);
            Assert.Equal(new Size(1280, 800), GemViewDisplay.GetDisplaySize("Display 1"));
        }

        [Fact]
        public void TheDisplayChangedEventAppliesTheSelectedAdapterAndAFailedLookupKeepsTheDisplay()
        {
            var display = new GemViewDisplay();
            // Setting this named manual-reset event is what leads the display to raise
            // GemViewDisplayChangedEvent below.
            using (var signal = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\EvrinexTabletDisplayChanged"))
            using (var raised = new AutoResetEvent(false))
            {
                // An AutoResetEvent lets each WaitOne consume one raise, so the second wait needs
                // a new one.
                display.GemViewDisplayChangedEvent += (sender, name) => raised.Set();
                // The worker must be started before the signal is set, or the raise never comes.
                Assert.True(display.StartDisplayChangingEvent());
                try
                {
                    // The worker does not keep the process alive when nobody stops it.
                    Assert.True(((Thread)typeof(GemViewDisplay).GetField("_ThreadTargetDisplayChanged",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(display)).IsBackground);
                    signal.Set();
                    Assert.True(raised.WaitOne(5000));
                    // No display is configured: the empty name is not found and the GemView stays.
                    Assert.Equal("Display 1", display.Name);
                    Assert.Equal(GemViewBounds, display.Bounds);

                    // The primary is selected next, as soon as the first signal has been handled.
                    var desktop = new[] { new Rectangle(0, 0, 1280, 1024), GemViewBounds };
                    // Registry slots hold a timestamp and snapshot 0 naming \\.\DISPLAY1 with the
                    // two-monitor desktop; the snapshot resolves to "Display 0" with bounds
                    // 0,0,1280,1024 as primary. The using scope removes the slots again.
                    using (SettingsTests.EmptySlots().Set(SettingsTests.Snapshots, "DisplayNameTimestamp", DateTime.Now.ToString())
                        .Set(SettingsTests.Snapshots, "DisplayName0", SettingsTests.Snapshot(@"\\.\DISPLAY1", 0, DateTime.Now, desktop)))
                    {
                        signal.Set();
                        Assert.True(raised.WaitOne(5000));
                    }
                }
                finally
                {
                    // Stopping in finally ends the worker even when a wait timed out; the
                    // assertions after it check the display it left behind.
                    display.StopDisplayChangingEvent();
                }
            }
            Assert.Equal("Display 0", display.Name);
            Assert.Equal(new Rectangle(0, 0, 1280, 1024), display.Bounds);
            Assert.Equal(DisplayState.AttachedToDesktop | DisplayState.PrimaryDevice, display.State);
        }

        [Fact]
        public void DeviceAccessIsPresentAndNamesTheModelOnlyWithAListedTablet()
        {
            // The same instance answers differently inside each WithEnv, so Present and
            // ProductModelInfo follow the variable at the moment they are read.
            using (var access = new GemViewDeviceAccess())
            {
                WithEnv("SIGTOOL_HID_DEVICES", null, () =>
                {
                    Assert.False(access.Present);
                    Assert.Equal("N/A", access.ProductModelInfo);
                });
                WithEnv("SIGTOOL_HID_DEVICES", GemView10, () =>
                {
                    Assert.True(access.Present);
                    Assert.Equal("EvrinexGV10", access.ProductModelInfo);
                });
            }
        }

        [Fact]
        public void ARemoteSessionWithoutDisplayCheckingAsksTheUnreachableServiceAndFindsNoDevice()
        {
            // RegistryValues writes DisplayCheck "false" and ViewClient_Protocol "rdp" under the
            // current user's Volatile Environment key; disposing it undoes both.
            using (new RegistryValues().SetEsi("DisplayCheck", "false")
                .Set("Volatile Environment", "ViewClient_Protocol", "rdp", Registry.CurrentUser))
            using (var access = new GemViewDeviceAccess())
            {
                WithEnv("SIGTOOL_CLIENT_ADDRESS", "127.0.0.1", () =>
                {
                    // The "rdp" protocol value is what makes this session remote, unlike
                    // ALocalSessionIsNotRemoteAndHasNoClientAddressOrUser, which sets only the
                    // address.
                    Assert.True(WTSSessionInfo.IsWTSSession);
                    Assert.False(access.Present);
                    Assert.False(new ESI2018().DetectDevice());
                });
            }
        }

        [Fact]
        public void DeviceAccessReportsTheGemViewMonitorAndBlanksIt()
        {
            using (var access = new GemViewDeviceAccess())
            {
                Assert.Equal("Display 1", access.DisplayName);
                Assert.Equal(GemViewBounds, access.DisplayBounds);
                Assert.Equal(GemViewBounds, access.DisplayWorkingArea);
                Assert.Equal(SollaRix.DisplayOrientation.Landscape, access.DisplayOrientation);

                // Blanking opens a black form over the monitor bounds; Single requires exactly one
                // open black form, so forms from other tests must be closed by now.
                access.DisplayBlank = true;
                Pump();
                Form black = Application.OpenForms.Cast<Form>().Single(f => f.BackColor == Color.Black);
                Assert.True(access.DisplayBlank);
                Assert.True(black.Visible);
                Assert.Equal(GemViewBounds, black.Bounds);

                // Unblanking disposes the black form at once, checked without pumping.
                access.DisplayBlank = false;
                Assert.False(access.DisplayBlank);
                Assert.True(black.IsDisposed);
            }
        }

        [Fact]
        public void AListedVidPidIsFoundAndAnotherIsNot()
        {
            // Entries are separated by ';' and the matching path is upper-cased, so matching
            // ignores case and another device listed first does not hide it.
            WithEnv("SIGTOOL_HID_DEVICES", @"\\?\HID#VID_046D&PID_C077#1;" + GemView10.ToUpperInvariant(), () =>
            {
                Assert.True(USBDevice.IsHidDevicePresented(0x0543, 0xE602));
                Assert.False(USBDevice.IsHidDevicePresented(0x0543, 0xE601));
            });
        }

        [Fact]
        public void WithSeveralTabletsTheEarliestModelRowWins()
        {
            // Two tablets are listed, pids e603 then e609; the expected model and its 155x87
            // writable area come from the model row named in the test title.
            WithEnv("SIGTOOL_HID_DEVICES", GemView10.Replace("e602", "e603") + ";" + GemView10.Replace("e602", "e609"), () =>
            {
                GemViewModel model = USBDevice.GetGemViewModel();
                Assert.Equal("EvrinexGV7", model.ModelName);
                Assert.Equal(new Size(155, 87), model.WritableArea);
            });
        }

        [Fact]
        public void TheScreenImageOfTheGemViewHasItsSizeAndItsPixels()
        {
            Color green = Color.FromArgb(255, 32, 160, 64);
            // The form spans x 1380 to 1580 and y 50 to 170 on screen, which is 100 to 300 by 50
            // to 170 in the monitor image; pixel (250, 150) lies inside, (350, 150) to its right
            // outside.
            using (ShowForm(new Rectangle(1280 + 100, 50, 200, 120), green))
            using (var image = (Bitmap)ImageHelper.GetScreenImage("Display 1"))
            {
                Assert.Equal(new Size(1280, 800), image.Size);
                Assert.Equal(green.ToArgb(), image.GetPixel(100 + 150, 50 + 100).ToArgb());
                Assert.NotEqual(green.ToArgb(), image.GetPixel(100 + 250, 50 + 100).ToArgb());
            }
            Assert.Null(ImageHelper.GetScreenImage("Display 9"));
        }

        [Fact]
        public void AWindowCaptureIsTheFormsClientArea()
        {
            Color red = Color.FromArgb(255, 200, 40, 90);
            // A sizable border makes the client area smaller than the bounds, so an image of
            // ClientSize with a red bottom-right pixel shows the border is left out.
            using (Form form = ShowForm(new Rectangle(200, 150, 240, 160), red, FormBorderStyle.Sizable))
            using (var image = (Bitmap)ImageHelper.CaptureWindowView(form.Handle.ToInt32(), true))
            {
                Assert.Equal(form.ClientSize, image.Size);
                Assert.Equal(red.ToArgb(), image.GetPixel(image.Width - 1, image.Height - 1).ToArgb());
            }
            // For this handle value CaptureWindowView returns null rather than an image.
            Assert.Null(ImageHelper.CaptureWindowView(0x7ffffff0, false));
        }

        [Fact]
        public void TheGemViewScreenHasItsFriendlyNameDpiAndBounds()
        {
            Screen gemView = Screen(1);
            uint x, y;

            // Raw DPI is read from the 1280x800 monitor, effective DPI from the primary.
            Assert.Equal("GEMVIEW", gemView.DeviceFriendlyName());
            gemView.GetRawDpi(out x, out y);
            Assert.Equal((150u, 149u), (x, y));
            Screen(0).GetEffectiveDpi(out x, out y);
            Assert.Equal((96u, 96u), (x, y));
            Assert.Equal(GemViewBounds, gemView.GetConfigurationBounds());
        }

        [Fact]
        public void PenSamplesPressOnceDragAndReleaseOnceAtTheScaledPosition()
        {
            // Builds a sample with only pressure and position set and no pen button.
            PenData Pen(int x, int y, int pressure) => new PenData(0, 0, pressure, 0, x, y, SollaRix.Components.Tablet.ButtonState.NoButton);
            int downs = 0, ups = 0;
            using (Form form = ShowForm(new Rectangle(100, 100, 400, 300), Color.White))
            {
                // With a threshold of 10, pressures 50 and 60 count as pen down and 5 as pen up.
                MouseActivities.PressureThreshold = 10;
                // Pressure 0 only moves the pointer; the handlers are attached afterwards so this
                // move cannot be counted.
                Assert.True(MouseActivities.MoveMouseCursor(Pen(150, 150, 0)));   // no pen down before
                Pump();
                form.MouseDown += (s, e) => downs++;
                form.MouseUp += (s, e) => ups++;

                bool released = false;
                try
                {
                    // The cursor lands exactly on (301, 211), so in this setup sample coordinates
                    // map one to one onto screen points.
                    Assert.True(MouseActivities.MoveMouseCursor(Pen(301, 211, 50)));
                    Pump();
                    Assert.Equal(new Point(301, 211), Cursor.Position);
                    // A second down sample drags without a second press: downs stays 1.
                    Assert.True(MouseActivities.MoveMouseCursor(Pen(333, 222, 60)));
                    Pump();
                    Assert.Equal(new Point(333, 222), Cursor.Position);
                    Assert.Equal((1, 0), (downs, ups));
                }
                finally
                {
                    // Pressure 5 falls below the threshold and releases, bringing ups to 1.
                    released = MouseActivities.MoveMouseCursor(Pen(340, 230, 5));   // never leaves the button down
                    Pump();
                }
                Assert.True(released);
                Assert.Equal((1, 1), (downs, ups));
            }
        }

        [Fact]
        public void ALocalSessionIsNotRemoteAndHasNoClientAddressOrUser()
        {
            WithEnv("SIGTOOL_CLIENT_ADDRESS", "127.0.0.1", () =>
            {
                Assert.False(WTSSessionInfo.IsWTSSession);
                Assert.Equal("", WTSSessionInfo.GetCurrentSessionClientAddress());
                Assert.Equal("", WTSSessionInfo.GetCurrentSessionUserName());
            });
        }

        [Fact]
        public void AVMwareRdpSessionIsRemoteWithTheClientAddressAndUser()
        {
            const string path = "Volatile Environment", name = "ViewClient_Protocol";
            // Remembered so cleanup deletes the key only when this test created it.
            bool existed = Registry.CurrentUser.OpenSubKey(path) != null;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                // The earlier value is kept to be written back afterwards.
                object old = key.GetValue(name);
                key.SetValue(name, "rdp");
                try
                {
                    WithEnv("SIGTOOL_CLIENT_ADDRESS", "127.0.0.2", () =>
                    {
                        Assert.True(WTSSessionInfo.IsWTSSession);
                        Assert.Equal("127.0.0.2", WTSSessionInfo.GetCurrentSessionClientAddress());
                        Assert.Equal(Environment.UserName, WTSSessionInfo.GetCurrentSessionUserName());
                    });
                    // Without the variable the client address is an empty string, not null.
                    WithEnv("SIGTOOL_CLIENT_ADDRESS", null, () => Assert.Equal("", WTSSessionInfo.GetCurrentSessionClientAddress()));
                }
                finally
                {
                    // Deletes the value when there was none before, otherwise restores it.
                    if (old == null) key.DeleteValue(name, false); else key.SetValue(name, old);
                }
            }
            if (!existed)
                Registry.CurrentUser.DeleteSubKey(path, false);
        }
    }
}
