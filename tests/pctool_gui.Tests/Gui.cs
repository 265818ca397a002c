using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CamIf;
using pctool_gui;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pctool_gui.Tests
{
    /// <summary>
    /// Creates Form1 as Program does, on the stand-in, and drives its controls as a user would.
    /// </summary>
    public abstract class Gui : IDisposable
    {
        protected Form1 form;

        protected Gui()
        {
            Camif.DongleShare = false;
            Camif.I2CAddress = 0x70;
            Start();
        }

        /// <summary>
        /// Starts the program's main window again, as Program does.
        /// </summary>
        protected void Start()
        {
            form?.Dispose();
            form = new Form1();
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        protected T Get<T>(string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Brings the control's tab page to the front, as a user would before using it.
        /// </summary>
        protected T Show<T>(string name) where T : Control
        {
            T control = Get<T>(name);
            if (control.Parent is TabPage page)
                ((TabControl)page.Parent).SelectedTab = page;
            return control;
        }

        protected void Click(string name)
        {
            Show<Button>(name).PerformClick();
        }

        protected void Scroll(string name, int value)
        {
            TrackBar bar = Show<TrackBar>(name);
            bar.Value = value;
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { EventArgs.Empty });
        }

        protected void Select(string name, int index)
        {
            Show<ComboBox>(name).SelectedIndex = index;
        }

        protected void Tick(string name, bool state)
        {
            Show<CheckBox>(name).Checked = state;
        }

        protected void Type(string name, string text)
        {
            Show<TextBox>(name).Text = text;
        }

        protected static byte Reg(int address)
        {
            return Camif.ReadReg((byte)address);
        }

        protected static void SetReg(int address, int value)
        {
            Camif.WriteReg((byte)address, (byte)value);
        }

        /// <summary>
        /// Writes bytes into a page of the camera's NVM with the frame the NVM write sends.
        /// </summary>
        protected static void SetNvm(int page, int offset, params byte[] data)
        {
            Assert.True(Camif.WriteBuf((byte)(3 + data.Length), new byte[] { 80, (byte)page, (byte)offset }.Concat(data).ToArray()));
        }

        /// <summary>
        /// A file in the temporary folder with these lines, or none with no lines (a file to save).
        /// </summary>
        protected static string TempFile(string name, params string[] lines)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pctool_gui_tests_" + name);
            System.IO.File.Delete(path);
            if (lines.Length > 0)
                System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE, the checksum the camera computes over flash.
        /// </summary>
        protected static ushort Crc16(IEnumerable<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        protected static string Hex(IEnumerable<byte> data)
        {
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Runs the action while answering, in order, each message box (its button: "OK", "Yes",
        /// "No") and each file dialog (the full path, or "Cancel") that it opens; gives the message
        /// texts.
        /// </summary>
        protected static List<string> Answering(Action action, params string[] answers)
        {
            var texts = new List<string>();
            var queue = new Queue<string>(answers);
            var answered = new HashSet<Form>();
            var timer = new Timer { Interval = 30 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    string kind = open.GetType().Name;
                    if (answered.Contains(open) || (kind != "MessageBoxForm" && kind != "DialogForm"))
                        continue;
                    answered.Add(open);
                    string answer = queue.Count > 0 ? queue.Dequeue() : "OK";
                    if (kind == "MessageBoxForm")
                        texts.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
                    else
                        All(open).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                    Button button = All(open).OfType<Button>().FirstOrDefault(b => b.Text == answer || (kind == "DialogForm" && answer != "Cancel" && (b.Text == "Open" || b.Text == "Save")));
                    if (button == null)
                    {
                        texts.Add("no button for the answer " + answer);
                        open.Close();
                    }
                    else
                        button.PerformClick();
                    return;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Empty(queue);
            return texts;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                    yield return grandchild;
            }
        }
    }
}
