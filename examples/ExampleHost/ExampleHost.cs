/*
 * A Windows Forms window stands in for a document with three signature fields and plays the host
 * side of the signature-device interfaces, printing to the console the calls it makes and the
 * callbacks it serves. Start loads an assembly by name and creates the device class whose ProgId
 * attribute matches. It hands that device display text, an annotation and a time stamp,
 * initializes it with this window as host, and displays it only when a device is detected. The
 * device then calls back. NewDataNotification reads the current field's signature, keeps it in
 * _signatures and saves it to a temporary file. PreviousSignature and NextSignature move _current
 * and send back any kept signature, and ClosingDisplay ends the session. Main calls Start once the
 * window is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EESigInterfaces;

namespace ExampleHost
{
    /// <summary>
    /// A document window with a few signature fields. It plays the host's part of the contract:
    /// it creates the signature device by its ProgId, drives it, and answers its callbacks.
    /// Every call made and received is printed.
    /// </summary>
    public class HostWindow : Form, ISigHost
    {
        /// <summary>
        /// Passed as the hash argument to every SetSigData and SaveSigData call, the same for all
        /// three fields.
        /// </summary>
        private const string DocumentHash = "example-document-hash";
        private readonly string[] _fields = { "Buyer", "Seller", "Witness" };
        /// <summary>
        /// Runs parallel to _fields, so its fixed length of 3 must match that array; null means the
        /// field has no captured signature or was cleared.
        /// </summary>
        private readonly string[] _signatures = new string[3];
        private readonly TextBox _document;
        /// <summary>
        /// Index into both arrays, starting at 0 ("Buyer"); MoveTo keeps it between 0 and
        /// _fields.Length - 1.
        /// </summary>
        private int _current;
        /// <summary>
        /// Document line that DoCommand last scrolled to the top, clamped to the text's line range.
        /// </summary>
        private int _topLine;

        /// <summary>
        /// Null until Start runs; the callbacks dereference it, so they rely on Initialize having
        /// been called from Start.
        /// </summary>
        public ISigDevice Device { get; private set; }

        public HostWindow()
        {
            Text = "Example document";
            Width = 640;
            Height = 480;
            _document = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            // Eighty lines give the scroll commands room to move in steps of ten.
            _document.Text = string.Join(Environment.NewLine, Enumerable.Range(1, 80).Select(i => $"Line {i} of the agreement between the parties."));
            Controls.Add(_document);
        }

        private static void Say(string text) => Console.WriteLine(text);

        /// <summary>Creates the device class whose ProgId is given, as a host creates the COM class.</summary>
        public static ISigDevice CreateDevice(string progId)
        {
            // First throws InvalidOperationException when no type carries the ProgId; a type
            // without the attribute yields null through ?. and never equals a non-null progId.
            var type = Assembly.Load("SigToolESIDeviceGV").GetTypes()
                .First(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId);
            // Needs a public parameterless constructor, and the cast throws if the type does not
            // implement ISigDevice.
            return (ISigDevice)Activator.CreateInstance(type);
        }

        /// <summary>Sets the display content, annotation and time stamp, initializes and shows the device.</summary>
        public bool Start()
        {
            _document.Select(0, 0);
            Device = CreateDevice("SigToolESI.SigToolESIDeviceGV");
            // Being a verbatim string, \n stays a backslash followed by n rather than a line
            // break.
            var content = new ESignatureDisplayContent { Text = @"Please sign for the field 'Buyer'.\nThank you." };
            Say("-> set_DisplayContent: " + content.Text);
            Device.set_DisplayContent(ref content);
            Say("-> Annotation, TimeStamp");
            Device.Annotation = "Example document";
            Device.TimeStamp = DateTime.Now.ToString();
            // Passing this gives the device the ISigHost whose members below it calls back.
            Say("-> Initialize: " + Device.Initialize(this));
            bool found = Device.DetectDevice();
            Say("-> DetectDevice: " + found);
            // Display is called only for a detected device; Main's Shown handler discards the
            // returned flag.
            if (found)
            {
                Say("-> Display: " + Device.Display());
            }
            else
            {
                Say("No signature device found: nothing is displayed.");
            }
            return found;
        }

        /// <summary>
        /// Reading Handle creates the window handle if it does not exist yet.
        /// </summary>
        public int BaseESignatureWindowHandle { get { Say("<- BaseESignatureWindowHandle"); return Handle.ToInt32(); } }

        /// <summary>
        /// With three fields this is true at 0 and 1 and false at 2.
        /// </summary>
        public bool NextEnabled { get { Say("<- NextEnabled"); return _current < _fields.Length - 1; } }

        public bool PreviousEnabled { get { Say("<- PreviousEnabled"); return _current > 0; } }

        public void NewDataNotification()
        {
            Say($"<- NewDataNotification (field {_fields[_current]})");
            var raw = EDSigDataTypeEnum.RawSigData;
            var key = EDSigDataTypeEnum.ShortKey;
            // The enum goes by ref because the interface takes it so, which is why each type sits
            // in its own local.
            string data = Device.GetSigData(ref raw, 0, 0);
            Say($"-> GetSigData(RawSigData): {data.Length} characters");
            Say("-> GetSigData(ShortKey): " + Device.GetSigData(ref key, 0, 0));
            Say("-> GetImage(400, 150): " + Device.GetImage(400, 150));
            // Kept under the current field so that MoveTo can hand it back when the user returns
            // here.
            _signatures[_current] = data;
            // For example "example-Buyer.sig" in the temp folder; a new signature for the same
            // field overwrites it.
            string file = Path.Combine(Path.GetTempPath(), $"example-{_fields[_current]}.sig");
            Say("-> SetSigData(RawSigData): " + Device.SetSigData(EDSigDataTypeEnum.RawSigData, data, DocumentHash));
            Say($"-> SaveSigData({file}): " + Device.SaveSigData(file, DocumentHash));
        }

        public void PreviousSignature()
        {
            Say("<- PreviousSignature");
            MoveTo(_current - 1);
        }

        public void NextSignature()
        {
            Say("<- NextSignature");
            MoveTo(_current + 1);
        }

        private void MoveTo(int field)
        {
            // Clamping absorbs moves past either end: NextSignature at index 2 asks for 3 and
            // stays at 2, and PreviousSignature at 0 asks for -1 and stays at 0.
            _current = Math.Max(0, Math.Min(_fields.Length - 1, field));
            Say("   current field: " + _fields[_current]);
            // A field never signed, or cleared, sends nothing to the device.
            if (_signatures[_current] != null)
            {
                Say("-> SetSigData(RawSigData): " + Device.SetSigData(EDSigDataTypeEnum.RawSigData, _signatures[_current], DocumentHash));
            }
        }

        public void ClearCurrent()
        {
            Say($"<- ClearCurrent (field {_fields[_current]})");
            // Only the host's copy is dropped; the device is not called here.
            _signatures[_current] = null;
        }

        public void ClosingDisplay(bool saveData)
        {
            // saveData is only printed; the kept signatures are not touched.
            Say($"<- ClosingDisplay({saveData})");
            // After the device's button handler has returned: hide, terminate, end.
            BeginInvoke(new MethodInvoker(() =>
            {
                Device.Hide();
                Device.Terminate();
                Say("-> Hide, Terminate");
                // Closing the main form ends Application.Run in Main.
                Close();
            }));
        }

        public object DoCommand(string functionName, object attachment1, object attachment2, object attachment3)
        {
            Say("<- DoCommand " + functionName);
            switch (functionName)
            {
                // Answering true tells the device it may send the two scroll commands; any other
                // unknown name falls through to null.
                case "SUPPORTSSCROLLING":
                    return true;
                case "SCROLLUP":
                case "SCROLLDOWN":
                    // The caret goes to the last line, then back to the new top line, which the
                    // text box then shows at its top.
                    _topLine = Math.Max(0, Math.Min(_document.Lines.Length - 1, _topLine + (functionName == "SCROLLUP" ? -10 : 10)));
                    // Example: with 80 lines and _topLine 75, SCROLLDOWN asks for 85 and clamps to
                    // 79; SCROLLUP from 5 asks for -5 and clamps to 0.
                    foreach (int line in new[] { _document.Lines.Length - 1, _topLine })
                    {
                        _document.SelectionStart = _document.GetFirstCharIndexFromLine(line);
                        _document.ScrollToCaret();
                    }
                    return true;
            }
            return null;
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            var host = new HostWindow();
            // Start waits for Shown so the window and its handle exist before the device asks for
            // them.
            host.Shown += (s, e) => host.Start();
            Application.Run(host);
        }
    }
}
