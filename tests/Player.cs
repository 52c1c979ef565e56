/*
 * Drives a real Form1 from a test: creates and shows it, reaches its private controls and its
 * static playback thread by reflection, and acts through the handlers the program wires, by
 * raising protected On methods, clicking menu items, calling ProcessCmdKey and simulating drag and
 * drop. Pump runs the message loop with DoEvents, and WaitFor polls a condition while pumping, so
 * every action and check runs on the calling thread as UI thread. Recording writes recorder files
 * from the same H.264 clip, with records per NAL unit and an optional map.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PlayBarEX;
using WindowsFormsApplication1;

namespace PlayerTests
{
    // Drives a shown Form1 through its own controls and handlers, as the program wires them.
    sealed class Player : IDisposable
    {
        /// <summary>
        /// Static is included so the static setimage field can be read with a null target.
        /// </summary>
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Resolved against the current directory when the type is first used.
        /// </summary>
        public static readonly string Clip = Path.GetFullPath("data/clip.h264");
        /// <summary>
        /// Frame count of the clip; tests expect it as the counter's total.
        /// </summary>
        public const int ClipFrames = 40;
        /// <summary>
        /// A field initializer, so the form exists before the constructor stops a leftover thread.
        /// </summary>
        public readonly Form1 Form = new Form1();

        // 3000 copies of the clip (100 MB): Form1's background count of its frames takes a second or more
        public static string Big
        {
            get
            {
                string path = Path.GetFullPath("big.h264");
                // Built once and reused while the file exists; it holds 3000 back-to-back copies
                // of the clip.
                if (!File.Exists(path))
                    using (var file = File.Create(path))
                    {
                        byte[] clip = File.ReadAllBytes(Clip);
                        for (int i = 0; i < 3000; i++)
                            file.Write(clip, 0, clip.Length);
                    }
                return path;
            }
        }

        public Player()
        {
            // setimage is static, so a thread from an earlier Form1 can still be running.
            Thread left = Playback;     // a failed test may leave its playback behind
            if (left != null && left.IsAlive)
            {
                // Resume throws ThreadStateException when the thread is not suspended, which is
                // ignored; the join waits at most 2 s.
                try { left.Resume(); } catch (ThreadStateException) { }
                left.Abort();
                left.Join(2000);
            }
            Form.Show();
            // Gives the form 300 ms of message handling to show and paint.
            Pump(300);
        }

        /// <summary>
        /// GetField gives null for an unknown name, so a wrong name ends in a
        /// NullReferenceException.
        /// </summary>
        public T Get<T>(string field) => (T)typeof(Form1).GetField(field, All).GetValue(Form);
        public Label Label(string name) => Get<Label>(name);
        public MusicBar Bar => Get<MusicBar>("musicBar1");
        public PictureBox Video => Get<PictureBox>("pictureBox1");
        /// <summary>
        /// Text of the form "played/total", e.g. "12/40"; Played takes the part before the slash,
        /// 12; idle shows "0/0".
        /// </summary>
        public string Counter => Label("label7").Text;
        public int Played => int.Parse(Counter.Split('/')[0]);
        public static Thread Playback => (Thread)typeof(Form1).GetField("setimage", All).GetValue(null);
        public bool Playing => Playback != null && Playback.IsAlive;
        /// <summary>
        /// SuspendRequested counts too, as a suspend may not have taken effect when this is read.
        /// </summary>
        public bool Paused => Playing && (Playback.ThreadState & (System.Threading.ThreadState.Suspended | System.Threading.ThreadState.SuspendRequested)) != 0;

        /// <summary>
        /// Processes messages for at least ms milliseconds, 5 ms sleeps apart; with 0 it returns at
        /// once.
        /// </summary>
        public static void Pump(int ms)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Returns true at once when done already holds, false once ms has passed; polls in 20 ms
        /// pumps, 8 s by default.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int ms = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                Pump(20);
            }
            return true;
        }

        // Calls a control's protected On<Event>, which raises the event the designer wired.
        public static void Raise(Control control, string on, EventArgs e)
        {
            // The overload is chosen by the runtime type of e, e.g. MouseEventArgs for
            // OnMouseDown; the pump then lets posted work such as BeginInvoke calls run.
            control.GetType().GetMethod(on, All, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
            Pump(50);
        }

        public void Click(string label) => Raise(Label(label), "OnClick", EventArgs.Empty);

        public void Menu(string item)
        {
            // Menu item fields are named by text plus "ToolStripMenuItem", e.g.
            // "暂停ToolStripMenuItem".
            Get<ToolStripMenuItem>(item + "ToolStripMenuItem").PerformClick();
            Pump(50);
        }

        public void Key(Keys key)
        {
            var msg = new Message();
            // An empty message is enough, as only the key is looked at by these tests.
            typeof(Form1).GetMethod("ProcessCmdKey", All).Invoke(Form, new object[] { msg, key });
            Pump(50);
        }

        public void Drop(Control target, string path)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { path });
            var enter = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(target, "OnDragEnter", enter);
            // The drag-enter handler must offer Link, or the drop is not made.
            if (enter.Effect != DragDropEffects.Link)
                throw new InvalidOperationException("drag refused");
            Raise(target, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Link));
        }

        public void Play(string path)
        {
            Drop(Video, path);
            // Play returns only after the first frame is counted, within 8 s.
            if (!WaitFor(() => Played > 0))
                throw new TimeoutException("nothing played");
        }

        public bool WaitForEnd(int ms = 15000) => WaitFor(() => !Playing, ms);

        // A click on the seek bar at a share of its length.
        public void Seek(double share)
        {
            // x = half the knob plus the track share; MusicBar subtracts half the knob again, e.g.
            // width 500, knob 14, share 0.5: x = 7 + 243 = 250, and (250 - 7) / 486 = 0.5.
            int x = Bar.PlayButton.Width / 2 + (int)((Bar.Width - Bar.PlayButton.Width) * share);
            Raise(Bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, Bar.Height / 2, 0));
        }

        /// <summary>
        /// Images are told apart by their top-left pixel alone.
        /// </summary>
        public static int ColourOf(Image image) => ((Bitmap)image).GetPixel(0, 0).ToArgb();

        /// <summary>
        /// Reads a Properties.Resources image by property name.
        /// </summary>
        public static int ResourceColour(string name) =>
            ColourOf((Image)typeof(Form1).Assembly.GetType("WindowsFormsApplication1.Properties.Resources").GetProperty(name, All).GetValue(null));

        /// <summary>
        /// Reads one pixel from the screen, so the window must be shown and not covered.
        /// </summary>
        public Color Screen(Control control, int x, int y)
        {
            using (var shot = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(shot))
            {
                g.CopyFromScreen(control.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                return shot.GetPixel(0, 0);
            }
        }

        public void Dispose()
        {
            // A suspended thread is resumed by the play button first, so closing the file can stop
            // it.
            if (Paused)
                Click("label6");
            if (Playing)
                Menu("关闭文件");
            // Waits at most 3 s for playback to stop.
            WaitFor(() => !Playing, 3000);
            // Form1 leaves Graphics of its windows to the finalizer (full screen, aborted frames):
            // let them go while the windows are still there
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Form.Close();
            Form.Dispose();
            Pump(50);
        }
    }

    // Recorder files built from the test clip, played once or repeated: a header, one record per
    // NAL unit (its sector, then the unit), and for a closed recording the map of all sectors at the end.
    static class Recording
    {
        /// <summary>
        /// Millisecond stamp of the first frame and of the header's start.
        /// </summary>
        public const ulong Start = 1700000000000;
        public const int FrameMs = 100;
        /// <summary>
        /// One record per NAL unit, so this counts parameter sets as well as frames.
        /// </summary>
        public static readonly int Records = Nals(File.ReadAllBytes(Player.Clip)).Count();

        public static string Write(string name, bool closed, int brokenRecord = -1, int repeat = 1, int frameMs = FrameMs)
        {
            int headerSize = Marshal.SizeOf(typeof(sdk_ffmpeg.st_save_file_header));
            int sectorSize = Marshal.SizeOf(typeof(sdk_ffmpeg.st_fsav_av_map_sector));
            var body = new MemoryStream();
            var map = new MemoryStream();
            int frame = 0, index = 0;
            // The clip's units repeat times in order, each run splitting the same bytes again.
            foreach (byte[] nal in Enumerable.Repeat(Nals(File.ReadAllBytes(Player.Clip)), repeat).SelectMany(n => n))
            {
                var sector = new sdk_ffmpeg.st_fsav_av_map_sector
                {
                    m_av_flag = 176,
                    m_av_size = (uint)(sectorSize + nal.Length),
                    m_av_position = (uint)(headerSize + body.Length),
                    m_av_time_stamp = Start + (ulong)(frame * frameMs),
                    m_av_rtp_time_stamp = (uint)(frame * frameMs * 90),
                };
                // index is zero-based, and the default -1 never matches.
                if (index++ == brokenRecord)
                    sector.m_av_size = 1 << 30;
                byte[] bytes = Bytes(sector);
                body.Write(bytes, 0, bytes.Length);
                body.Write(nal, 0, nal.Length);
                map.Write(bytes, 0, bytes.Length);
                // nal[4] is the first byte after the four-byte start code; its low five bits are
                // the H.264 unit type, where 1 and 5 are coded slices, one per frame.
                int type = nal[4] & 0x1f;
                if (type == 1 || type == 5)
                    frame++;
            }
            var header = new sdk_ffmpeg.st_save_file_header
            {
                m_magic = 0x12345678,
                m_on_ok = closed ? 1u : 0u,
                m_av_map_all_szie = closed ? (uint)map.Length : 0,
                m_av_map_seek_idx = closed ? (uint)(headerSize + body.Length) : 0,
                m_start_timestp = Start,
                m_end_timestp = Start + (ulong)(frame * frameMs),
            };
            string path = Path.GetFullPath(name);
            using (var file = File.Create(path))
            {
                // headerSize bytes, 32, then the records.
                file.Write(Bytes(header), 0, headerSize);
                body.WriteTo(file);
                if (closed)
                    map.WriteTo(file);
            }
            return path;
        }

        /// <summary>
        /// Marshals a struct into a new byte array through a pinned handle; the array's length is
        /// the struct's marshalled size.
        /// </summary>
        static byte[] Bytes(object value)
        {
            var bytes = new byte[Marshal.SizeOf(value)];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }

        // The NAL units of an Annex-B stream, each with its 00 00 00 01.
        public static System.Collections.Generic.IEnumerable<byte[]> Nals(byte[] stream)
        {
            // Splits only at 00 00 00 01 and assumes the stream starts with one, so the search
            // begins at 4; e.g. 00 00 00 01 A B 00 00 00 01 C gives 6 bytes, then 5.
            int start = 0;
            for (int i = 4; i <= stream.Length; i++)
            {
                if (i < stream.Length - 3 && !(stream[i] == 0 && stream[i + 1] == 0 && stream[i + 2] == 0 && stream[i + 3] == 1))
                    continue;
                // The last unit runs to the end of the stream; a stream under 4 bytes yields
                // nothing.
                var nal = new byte[(i < stream.Length - 3 ? i : stream.Length) - start];
                Array.Copy(stream, start, nal, 0, nal.Length);
                yield return nal;
                if (i >= stream.Length - 3)
                    yield break;
                start = i;
            }
        }
    }
}
