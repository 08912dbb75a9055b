/*
 * Runs the GemView signing plug-in end to end in Windows Forms. A RecordingHost subclass plays the
 * host application for each contract and logs every call the device makes into it. Tests set
 * registry values and the SIGTOOL_HID_DEVICES variable, start an ESI device, ink through the
 * SigPlus control with UiDriver's Stroke and Pump, and reach private buttons, fields and the
 * console by reflection. Start runs Initialize, DetectDevice and Display in that order, and
 * Terminate waits for the console to be disposed. xUnit builds a new instance for each test, so
 * the constructor and Dispose surround every test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxSIGPLUSLib;
using Xunit;
using static SigToolESIDeviceGV.Tests.UiDriver;

namespace SigToolESIDeviceGV.Tests
{
    /// <summary>Plays the host application: records every call the device makes into it.</summary>
    public class RecordingHost
    {
        /// <summary>
        /// Calls are kept in the order they arrive, and tests compare them with exact sequences.
        /// </summary>
        private readonly List<string> _calls = new List<string>();
        /// <summary>A snapshot: the redraw threads record calls while a test reads them.</summary>
        public string[] Calls { get { lock (_calls) return _calls.ToArray(); } }
        /// <summary>
        /// Tests flip these to change what NextEnabled and PreviousEnabled report. The defaults,
        /// next on and previous off, are what a freshly started view shows on its buttons.
        /// </summary>
        public bool Next = true, Prev = false;
        /// <summary>
        /// The lime colour and the 400 by 300 size are what the host-view tests find in the
        /// captured image: the pixel at (5, 5) and the capture's size against ClientSize.
        /// </summary>
        public readonly Form Window = new Form { Text = "host document", BackColor = Color.Lime, StartPosition = FormStartPosition.Manual, Location = new Point(50, 50), Size = new Size(400, 300) };
        private readonly int _handle;

        public RecordingHost()
        {
            Window.Show();
            // The window is shown first so that it has a handle to read. The handle is narrowed to
            // int because the contracts declare BaseESignatureWindowHandle as int.
            _handle = Window.Handle.ToInt32();
        }

        /// <summary>
        /// Each read is logged as "Handle". One test waits for a second read, and another filters
        /// these entries out before comparing.
        /// </summary>
        public int BaseESignatureWindowHandle { get { Record("Handle"); return _handle; } }
        private void Record(string call) { lock (_calls) _calls.Add(call); }
        public bool NextEnabled => Next;
        public bool PreviousEnabled => Prev;
        public void ClosingDisplay(bool saveData) => Record("ClosingDisplay");
        public void NewDataNotification() => Record("NewDataNotification");
        public void PreviousSignature() => Record("PreviousSignature");
        public void NextSignature() => Record("NextSignature");
        public void ClearCurrent() => Record("ClearCurrent");

        public object DoCommand(string functionName, object attachment1, object attachment2, object attachment3)
        {
            Record(functionName);
            // SUPPORTSSCROLLING and every command starting with SCROLL get true; all other
            // commands get null. The name is logged before answering, so SUPPORTSSCROLLING shows
            // up in Calls ahead of the scroll commands.
            return functionName == "SUPPORTSSCROLLING" || functionName.StartsWith("SCROLL") ? (object)true : null;
        }
    }

    /// <summary>
    /// RecordingHost's public members match the contract members by name and signature, so each
    /// class implements its interface with an empty body. Each class pairs with one contract
    /// version.
    /// </summary>
    public class Host2018 : RecordingHost, EESigInterfaces.ISigHost { }
    public class Host2014 : RecordingHost, EEESigInterfaces81.IESigHost { }
    public class Host2015 : RecordingHost, EEESigInterfaces82.IESigHost { }
    public class Host2017 : RecordingHost, EEESigInterfaces83.IESigHost { }

    public class PlugInJobTests : IDisposable
    {
        /// <summary>
        /// Put into SIGTOOL_HID_DEVICES so that DetectDevice finds a GemView; a different path
        /// makes it answer false.
        /// </summary>
        internal const string GemView10 = @"\\?\hid#vid_0543&pid_e602#7&2b3c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        private readonly RegistryValues _registry = new RegistryValues();
        private readonly List<IDisposable> _cleanup = new List<IDisposable>();

        public PlugInJobTests()
        {
            Environment.SetEnvironmentVariable("SIGTOOL_HID_DEVICES", GemView10);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SIGTOOL_HID_DEVICES", null);
            // Host windows and other disposables from each test are closed here, before the
            // registry values are disposed.
            _cleanup.ForEach(d => d.Dispose());
            _registry.Dispose();
        }

        /// <summary>
        /// GetField gives null for a name it does not find, so a wrong field name fails here with
        /// NullReferenceException.
        /// </summary>
        private static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).GetValue(o);

        /// <summary>
        /// The field is looked up on typeof(ESIBase) and not on the device's own type, because
        /// reflection on a derived type does not return a base class's private fields.
        /// </summary>
        private static SigningConsole ConsoleOf(ESIBase device) => (SigningConsole)typeof(ESIBase).GetField("mConsoleForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);

        /// <summary>
        /// PerformClick raises Click only when the button can be selected, that is, when it and its
        /// parents are visible and enabled. A click on a disabled button therefore records nothing,
        /// and several tests depend on that.
        /// </summary>
        private static void Click(object form, string button) => Field<Button>(form, button).PerformClick();

        private (ESI2018 device, Host2018 host, GemViewTopView view) Start()
        {
            var host = new Host2018();
            _cleanup.Add(host.Window);
            var device = new ESI2018();
            Assert.True(device.Initialize(host));
            Assert.True(device.DetectDevice());
            Assert.True(device.Display());
            // The signing view is the console's _GvForm; there is one view for each device.
            GemViewTopView view = ConsoleOf(device)._GvForm;
            // The condition never holds, so Pump runs for its full 300 ms and lets the new windows
            // show and lay out.
            Pump(() => false, 300);
            return (device, host, view);
        }

        private static void Sign(GemViewTopView view, ESIBase device)
        {
            AxSigPlus ax = view.GetSigPlus();
            // Three points in view pixels make one stroke. The wait ends once the console counts
            // any points, so the device has taken up the ink.
            Stroke(ax, () => ConsoleOf(device).GetPointNum() > 0, new Point(20, 20), new Point(90, 50), new Point(160, 30));
        }

        private static void Terminate(ESIBase device)
        {
            // The console is held before Terminate so that its disposal can still be checked
            // afterwards; the device is given up to 8 s.
            SigningConsole console = ConsoleOf(device);
            device.Terminate();
            Pump(() => console.IsDisposed, 8000);
            Assert.True(console.IsDisposed);
        }

        [Fact]
        public void InitializePlacesTheSigningViewOnTheGemViewAndShowsTheConsoleOnlyInRegularMode()
        {
            _registry.SetEsi("ESIMode", "NoConsoleWindow");
            var (device, host, view) = Start();
            // The test expects at least two screens, the second named "Display 1", and the view
            // placed wholly on it.
            Assert.Equal("Display 1", Screen.FromControl(view).DeviceName);
            Assert.True(Screen.AllScreens[1].Bounds.Contains(view.Bounds));
            Assert.False(ConsoleOf(device).Visible);
            // "Handle" in the log shows that the device read the host window handle while
            // starting.
            Assert.Contains("Handle", host.Calls);
            Terminate(device);

            // The same test starts a second device under the other mode, reusing the tuple
            // variables.
            _registry.SetEsi("ESIMode", "RegularConsoleWindow");
            (device, host, view) = Start();
            Assert.True(ConsoleOf(device).Visible);
            Terminate(device);
        }

        [Fact]
        public void TheBackgroundIsTheImageFileOrAPlainColourForNone()
        {
            string file = Path.GetTempFileName();
            try
            {
                using (var blue = new Bitmap(10, 10))
                {
                    using (Graphics g = Graphics.FromImage(blue))
                        g.Clear(Color.Blue);
                    blue.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                _registry.SetEsi("BackgroundImageFile", file);
                var (device, host, view) = Start();
                Sign(view, device);
                // GetImage gives the path of an image file at the requested size, and that file is
                // opened to sample a corner.
                using (var image = (Bitmap)Image.FromFile(device.GetImage(200, 80)))
                {
                    Color corner = image.GetPixel(198, 2);
                    // Blue must exceed red and green by more than 60. A scaled or blended blue
                    // still passes, while white or yellow fails.
                    Assert.True(corner.B > corner.R + 60 && corner.B > corner.G + 60, corner.ToString());
                }
                Terminate(device);

                // SetEsi returns the RegistryValues, which allows the chaining. The value "none"
                // turns the image file off, so BackgroundColor decides the control's back colour.
                _registry.SetEsi("BackgroundImageFile", "none").SetEsi("BackgroundColor", "Yellow");
                (device, host, view) = Start();
                Assert.Equal(Color.Yellow.ToArgb(), view.GetSigPlus().BackColor.ToArgb());
                Terminate(device);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DetectDeviceFindsAListedGemViewAndRepeatsTheLastAnswerWhileBusy()
        {
            var device = new ESI2018();
            // No Initialize or Display here: detection works on a bare device.
            Assert.True(device.DetectDevice());
            Environment.SetEnvironmentVariable("SIGTOOL_HID_DEVICES", @"\\?\hid#vid_046d&pid_c077#1&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            Assert.False(device.DetectDevice());
            Environment.SetEnvironmentVariable("SIGTOOL_HID_DEVICES", GemView10);
            // Another thread takes the device's drawing lock for 1.5 s, and the 200 ms sleep lets
            // it take the lock first. The listed path was reset to the GemView before the call, so
            // a fresh check would answer true. The false answer shows the device repeating its
            // last answer, from the unlisted path, while the lock is held.
            object drawingLock = typeof(ESIBase).GetField("m_DrawingLockObj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
            var holder = new System.Threading.Thread(() => { lock (drawingLock) System.Threading.Thread.Sleep(1500); });
            holder.Start();
            System.Threading.Thread.Sleep(200);
            Assert.False(device.DetectDevice());
            holder.Join();
            // Once the lock is free, DetectDevice checks again and finds the GemView.
            Assert.True(device.DetectDevice());
            Terminate(device);
        }

        [Fact]
        public void SigningThenAcceptReachesTheHostAndTheDataComesOutInEveryForm()
        {
            _registry.SetEsi("SignatureImageFormat", "JPG");
            var (device, host, view) = Start();
            Assert.True(view.Visible);
            Assert.True(view.InkEnabled);
            // Before any ink, GetImage gives "" and Accept stays disabled.
            Assert.Equal("", device.GetImage(200, 80));
            Assert.False(Field<Button>(view, "bt_accept").Enabled);

            Sign(view, device);
            // The pen is up once Sign returns, so the device is no longer actively signing.
            Assert.False(device.ActivelySigning);
            Assert.True(device.NewDataCheck());
            // NewDataCheck reports new data once; the second call, with no ink in between, answers
            // false.
            Assert.False(device.NewDataCheck());
            Assert.True(Field<Button>(view, "bt_accept").Enabled);

            var raw = EESigInterfaces.EDSigDataTypeEnum.RawSigData;
            var key = EESigInterfaces.EDSigDataTypeEnum.ShortKey;
            var image = EESigInterfaces.EDSigDataTypeEnum.RawSigImage;
            var unknown = (EESigInterfaces.EDSigDataTypeEnum)42;
            // Each data kind is asked for in turn: raw data must be non-empty and the short key
            // hexadecimal. The image comes back as Base64 at the requested 300 by 100, and an
            // undefined kind (42) gives "".
            Assert.NotEqual("", device.GetSigData(ref raw, 0, 0));
            Assert.Matches("^[0-9A-Fa-f]+$", device.GetSigData(ref key, 0, 0));
            using (var bmp = Image.FromStream(new MemoryStream(Convert.FromBase64String(device.GetSigData(ref image, 300, 100)))))
                Assert.Equal(new Size(300, 100), bmp.Size);
            Assert.Equal("", device.GetSigData(ref unknown, 0, 0));
            string jpg = device.GetImage(200, 80);
            Assert.EndsWith(".jpg", jpg);
            using (var img = Image.FromFile(jpg))
                Assert.Equal(new Size(200, 80), img.Size);

            // Accept notifies the host and leaves the console with no points.
            Click(view, "bt_accept");
            Assert.Contains("NewDataNotification", host.Calls);
            Assert.Equal(0, ConsoleOf(device).GetPointNum());

            // The format is read again for later images, so the next one is a .bmp even though
            // GetImage is given 0 by 0.
            _registry.SetEsi("SignatureImageFormat", "BMP");
            Sign(view, device);
            string bmpFile = device.GetImage(0, 0);
            Assert.EndsWith(".bmp", bmpFile);
            Terminate(device);
            // Both image files are expected to be deleted within 5 s of Terminate.
            Pump(() => !File.Exists(jpg) && !File.Exists(bmpFile), 5000);
            Assert.False(File.Exists(jpg) || File.Exists(bmpFile));
        }

        [Fact]
        public void SetSigDataAndSaveSigDataRoundTripOnlyUnderTheSameDocumentHash()
        {
            var (device, host, view) = Start();
            Sign(view, device);
            var raw = EESigInterfaces.EDSigDataTypeEnum.RawSigData;
            string data = device.GetSigData(ref raw, 0, 0);
            int points = view.GetSigPlus().NumberOfTabletPoints();
            string file = Path.GetTempFileName();
            try
            {
                // The hash passed with SetSigData must match the one given to SaveSigData and
                // later loads for the round trip to work.
                Assert.True(device.SetSigData(EESigInterfaces.EDSigDataTypeEnum.RawSigData, data, "hash-1"));
                Assert.True(device.SaveSigData(file, "hash-1"));
                device.ClearPadDisplay();
                Assert.Equal(0, view.GetSigPlus().NumberOfTabletPoints());

                // Loading the saved file under the same hash restores the signed point count.
                Assert.True(device.SetSigData(EESigInterfaces.EDSigDataTypeEnum.SigDataLocation, file, "hash-1"));
                Assert.Equal(points, view.GetSigPlus().NumberOfTabletPoints());
                // The return value is not checked: under another hash, only the empty tablet is
                // asserted.
                device.SetSigData(EESigInterfaces.EDSigDataTypeEnum.SigDataLocation, file, "hash-2");
                Assert.Equal(0, view.GetSigPlus().NumberOfTabletPoints());
            }
            finally
            {
                File.Delete(file);
                Terminate(device);
            }
        }

        [Fact]
        public void ButtonsOfBothViewsCallTheHostAndFollowItsPreviousNext()
        {
            _registry.SetEsi("ESIMode", "RegularConsoleWindow");
            var (device, host, view) = Start();
            SigningConsole console = ConsoleOf(device);
            Assert.True(Field<Button>(view, "bt_next").Enabled);
            // These follow the host's defaults: next enabled, previous disabled.
            Assert.False(Field<Button>(view, "bt_prev").Enabled);

            host.Prev = true;
            host.Next = false;
            Click(view, "bt_next");
            // Clicking next makes the device read the host's new answers, which enables the
            // console's btn_prev; without that, PerformClick would skip this click and
            // PreviousSignature would be missing from the log.
            Click(console, "btn_prev");
            Assert.False(Field<Button>(console, "btn_next").Enabled);
            Assert.True(Field<Button>(view, "bt_prev").Enabled);
            // Ink comes first so that Clear, and later Accept, are enabled; PerformClick does
            // nothing on a disabled button.
            Sign(view, device);
            Click(view, "bt_clear");
            Assert.Equal(0, console.GetPointNum());
            Sign(view, device);
            Click(console, "btn_accept");
            Click(view, "bt_cancel");
            Assert.False(view.InkEnabled);
            // The filter drops scroll commands, which all start with S, and the Handle reads,
            // leaving the five button calls in click order.
            Assert.Equal(new[] { "NextSignature", "PreviousSignature", "ClearCurrent", "NewDataNotification", "ClosingDisplay" },
                host.Calls.Where(c => !c.StartsWith("S") && c != "Handle"));
            Terminate(device);
        }

        [Fact]
        public void DisplayContentAnnotationTimeStampThenDisableCaptureAndHide()
        {
            var (device, host, view) = Start();
            // This is a verbatim string, so Text holds a backslash followed by n. The view shows
            // those two characters as a CRLF line break.
            var content = new EESigInterfaces.ESignatureDisplayContent { Text = @"Sign here\nplease" };
            device.set_DisplayContent(ref content);
            Assert.Equal("Sign here\r\nplease", Field<TextBox>(view, "Lab_DisplayContent").Text);
            device.Annotation = "contract 7";
            device.TimeStamp = "2026-12-14 10:00";
            // Annotation and TimeStamp pass through to the view's SigPlus; the dummy SigPlus has
            // image annotation switched on.
            Assert.Equal("contract 7", view.GetSigPlus().Annotate);
            Assert.Equal("2026-12-14 10:00", view.GetSigPlus().TimeStamp);
            Assert.True(view.GetDumySigPlus().ImageAnnotate);

            device.DisableCapture();
            Assert.False(view.InkEnabled);
            device.Hide();
            Assert.True(view.Visible);
            // Under the default idle appearance, Hide keeps the view showing.
            Assert.Equal(SigToolESIDeviceGV.GemViewDisplayIdleAppearance.Default, view.IdleAppearance);
            Assert.True(device.Display());
            // DisplayAppearance is set after the device has started, so the test expects Hide to
            // read it at call time and then hide both the view and the console.
            _registry.Set(RegistryValues.DeviceControl, "DisplayAppearance", "Regular");
            device.Hide();
            Assert.False(view.Visible || ConsoleOf(device).Visible);
            Terminate(device);
        }

        [Fact]
        public void HostViewShowsTheHostWindowScrollsThroughTheHostAndAnswersHwnd()
        {
            _registry.SetEsi("HostViewRefreshIntervalMS", "200");
            var (device, host, view) = Start();
            PictureBox pb = Field<PictureBox>(view, "pb");
            // With a 200 ms refresh interval, the top pane gets a capture of the host window's
            // client area. A later capture is a new Image object, not the first one redrawn.
            Pump(() => pb.Image != null, 5000);
            Assert.Equal(host.Window.ClientSize, pb.Image.Size);
            Assert.Equal(Color.Lime.ToArgb(), ((Bitmap)pb.Image).GetPixel(5, 5).ToArgb());
            Image first = pb.Image;
            Pump(() => pb.Image != first, 3000);
            Assert.NotSame(first, pb.Image);

            Assert.True(Field<Button>(view, "btn_ScrollUp").Visible);
            Click(view, "btn_ScrollUp");
            Click(view, "btn_ScrollDown");
            // The host is asked whether it scrolls before either scroll command is sent.
            Assert.Equal(new[] { "SUPPORTSSCROLLING", "SCROLLUP", "SCROLLDOWN" }, host.Calls.Where(c => c.StartsWith("S")));
            // "hwnd" answers the console's window handle, and an unknown command answers null.
            Assert.Equal(ConsoleOf(device).Handle, device.DoCommand("hwnd", null, null, null));
            Assert.Null(device.DoCommand("OTHER", null, null, null));
            Terminate(device);
        }

        [Fact]
        public void TheExampleHostScrollsItsDocumentTenLinesEachWayUnderTheViewsButtons()
        {
            _registry.SetEsi("HostViewRefreshIntervalMS", "200");
            var host = new ExampleHost.HostWindow();
            _cleanup.Add(host);
            // Show comes from UiDriver; the example host then starts its own device, which the
            // test reaches through host.Device.
            Show(host, null);
            Assert.True(host.Start());
            var device = (ESIBase)host.Device;
            GemViewTopView view = ConsoleOf(device)._GvForm;
            PictureBox pb = Field<PictureBox>(view, "pb");
            // The top pane's capture after each button, once the refresh timer has taken a new one.
            Func<string, string> top = button =>
            {
                if (button != null)
                    Click(view, button);
                // The test waits for two new captures after the click. The first new capture may
                // have been taken before the click was handled, but the second one is taken after
                // it.
                for (int i = 0; i < 2; i++)
                {
                    Image last = pb.Image;
                    Pump(() => pb.Image != null && pb.Image != last, 3000);
                }
                using (var png = new MemoryStream())
                {
                    pb.Image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    // Each capture becomes Base64 PNG text so that captures can be compared by
                    // value.
                    return Convert.ToBase64String(png.ToArray());
                }
            };
            string line1 = top(null), line11 = top("btn_ScrollDown"), line21 = top("btn_ScrollDown"), back = top("btn_ScrollUp");
            // The three scroll positions must give three different captures, and scrolling up
            // again must give back the middle one exactly.
            Assert.Equal(3, new[] { line1, line11, line21 }.Distinct().Count());
            Assert.Equal(line11, back);
            Terminate(device);
        }

        [Fact]
        public void ViewSettingsOfTheRegistryAreApplied()
        {
            _registry.SetEsi("SigningButtonSize", "Large").SetEsi("EnablePreviousNextButtons", "false")
                .SetEsi("DisplayContentAlign", "TopRight").SetEsi("DisplayContentForeColor", "Red").SetEsi("SignViewResizable", "0");
            var (device, host, view) = Start();
            // Each registry value set above is checked on its control: large buttons carry
            // 48-pixel images, the next button is hidden, the alignment maps to Right, the text is
            // red and the splitter is fixed.
            Assert.Equal(48, Field<Button>(view, "bt_accept").Image.Width);
            Assert.False(Field<Button>(view, "bt_next").Visible);
            var text = Field<TextBox>(view, "Lab_DisplayContent");
            Assert.Equal(HorizontalAlignment.Right, text.TextAlign);
            Assert.Equal(Color.Red.ToArgb(), text.ForeColor.ToArgb());
            Assert.True(Field<SplitContainer>(view, "spl_Container").IsSplitterFixed);
            Terminate(device);
        }

        [Fact]
        public void OlderContractsReachTheHostThroughTheirOwnInterface()
        {
            foreach (var (device, host) in new (ESIBase, RecordingHost)[] { (new ESI2014(), new Host2014()), (new ESI2015(), new Host2015()), (new ESI2017(), new Host2017()) })
            {
                _cleanup.Add(host.Window);
                // Only Initialize runs here: no detection and no Display.
                Assert.True(device.Initialize(host));
                // Previous is off by default, so with Next also off both answers must be false.
                host.Next = false;
                Assert.False(device.GetHostNextEnabled());
                Assert.False(device.GetHostPrevEnabled());
                foreach (ButtonID id in new[] { ButtonID.Accept, ButtonID.Previous, ButtonID.Next, ButtonID.Clear, ButtonID.Quit })
                    typeof(ESIBase).GetMethod("ProcessSigningConsoleEvents", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device, new object[] { this, id });
                // The test waits up to 3 s until the host handle has been read more than once
                // before comparing the log.
                Pump(() => host.Calls.Count(c => c == "Handle") > 1, 3000);
                Assert.Equal(new[] { "NewDataNotification", "PreviousSignature", "NextSignature", "ClearCurrent", "ClosingDisplay" }, host.Calls.Where(c => c != "Handle"));
                // These contracts' host interface declares no DoCommand, so the device gets null
                // even though RecordingHost has the method.
                Assert.Null(device.CallHostDoCommand("SUPPORTSSCROLLING"));
                Terminate(device);
            }
        }

        [Fact]
        public void InfoButtonShowsTheVersions()
        {
            var (device, host, view) = Start();
            string shown = null;
            // The info box is modal and Click does not return while it is open. A WinForms timer
            // still ticks in the modal loop, finds the box by its title, copies its private string
            // fields and closes it.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Version Info");
                if (box == null) return;
                timer.Stop();
                shown = string.Join("|", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                box.Close();
            };
            timer.Start();
            Click(view, "btn_Info");
            Assert.Contains("SigToolESIDeviceGV Version: ", shown);
            Assert.Contains("SigPlus Version: " + view.GetSigPlus().GetSigPlusVersionString(), shown);
            Terminate(device);
        }

        [Fact]
        public void TheSigningViewServesAnotherProgramOnItsOwn()
        {
            FieldInfo esiPath = typeof(SollaRix.Settings).GetField("REG_ESI_PATH", BindingFlags.NonPublic | BindingFlags.Static);
            // This static path is saved here and put back in finally, so later tests see the
            // registry path it held before.
            object original = esiPath.GetValue(null);
            var other = new RecordingHost();
            _cleanup.Add(other.Window);
            var view = new GemViewTopView(true);
            _cleanup.Add(view);
            // Reading Handle creates the window before any HyperDrive call.
            Assert.NotEqual(IntPtr.Zero, view.Handle);
            try
            {
                var clicked = new List<ButtonID>();
                var packets = new List<int>();
                view.ButtonClickedEvent += (s, id) => clicked.Add(id);
                view.Packet += (s, x, y, p) => packets.Add(x);
                Assert.True(view.HyperDrive_Setup());
                Assert.StartsWith("SigPlus: ", view.HyperDrive_GetVersionInfo());
                view.HyperDrive_SetUpSignatureFiledInfo(true, false, 400, 120);
                // These bounds are the second screen's, and the view is expected on "Display 1"
                // with the capture sized to the other host's window.
                view.HyperDrive_SetDesktopBounds(new Rectangle(1280, 0, 1280, 800));
                view.HyperDrive_UpdateLayout(other.BaseESignatureWindowHandle, false);
                Pump(() => false, 300);
                PictureBox pb = Field<PictureBox>(view, "pb");
                Assert.True(view.Visible);
                Assert.Equal("Display 1", Screen.FromControl(view).DeviceName);
                Assert.Equal(other.Window.ClientSize, pb.Image.Size);

                view.HyperDrive_UpdateButton(false);
                // With no ink allowed, only previous stays enabled; true turns on Accept and Clear
                // as well.
                Assert.Equal(new[] { true, false, false, false }, new[] { "bt_prev", "bt_next", "bt_accept", "bt_clear" }.Select(b => Field<Button>(view, b).Enabled));
                view.HyperDrive_UpdateButton(true);
                Assert.True(Field<Button>(view, "bt_accept").Enabled && Field<Button>(view, "bt_clear").Enabled);

                view.HyperDrive_UpdateHost_Display("Display 0");
                // Switching to "Display 0" captures that whole screen, expected here to be 1280 by
                // 1024; None then clears the capture.
                Assert.Equal(new Size(1280, 1024), pb.Image.Size);
                view.HyperDrive_UpdateHost_Focus();
                view.HyperDrive_UpdateHost_None();
                Assert.Null(pb.Image);

                view.InkEnabled = true;
                // The wait ends on a packet whose x is -1. The test expects that packet to come
                // last, after at least two points.
                Stroke(view.GetSigPlus(), () => packets.Contains(-1), new Point(20, 20), new Point(80, 40));
                Assert.Equal(-1, packets.Last());
                Assert.True(packets.Count > 2);
                foreach (var button in new[] { "btn_ScrollUp", "btn_ScrollDown", "bt_accept", "bt_cancel" })
                    Click(view, button);
                // bt_cancel reports Quit. Accept fires only because UpdateButton(true) enabled it
                // earlier.
                Assert.Equal(new[] { ButtonID.PageScrollUp, ButtonID.PageScrollDown, ButtonID.Accept, ButtonID.Quit }, clicked.ToArray());

                // A zero handle with true hides the view.
                view.HyperDrive_UpdateLayout(0, true);
                Assert.False(view.Visible);
            }
            finally
            {
                esiPath.SetValue(null, original);
            }
        }
    }
}
