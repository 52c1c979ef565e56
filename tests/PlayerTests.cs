/*
 * xUnit tests of the player window, each building its own Player around a fresh Form1: the idle
 * window, opening by menu and by drop, decoding and counting, closed and unclosed recordings, a
 * wrong format, pause, fast and slow pacing, seeking, stepping, full screen, closing a file, the
 * about box, the window boxes and the error log. The last two tests call sdk_ffmpeg directly:
 * colour conversion and the decode wrapper. Files are written to the current directory, and images
 * are recognised by their top-left pixel against the named resources. Playback timing decides
 * several waits, so limits are generous and some actions are retried.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

namespace PlayerTests
{
    public class PlayerTests
    {
        /// <summary>
        /// Compares pixel (0,0) of an image with that of the named resource.
        /// </summary>
        static bool Showing(Image image, string resource) => Player.ColourOf(image) == Player.ResourceColour(resource);

        [Fact]
        public void StartShowsTheIdleWindow()
        {
            using (var p = new Player())
            {
                // No system frame: the form draws its own close, maximise and minimise boxes.
                Assert.Equal(FormBorderStyle.None, p.Form.FormBorderStyle);
                Assert.Equal(new[] { "文件", "播放", "帮助" }, p.Get<MenuStrip>("menuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(Color.Black, p.Video.BackColor);
                Assert.True(p.Label("label4").Visible && Showing(p.Label("label4").Image, "bigplay1"));
                Assert.True(Showing(p.Label("label3").Image, "slow") && Showing(p.Label("label6").Image, "playon") && Showing(p.Label("label5_5").Image, "fast"));
                // The seek bar sits right below the video.
                Assert.Equal(p.Video.Bottom, p.Bar.Top);
                // Idle time reads elapsed over total as hours:minutes:seconds, without zero
                // padding.
                Assert.Equal("0:0:0/0:0:0", p.Label("label5").Text);
                Assert.Equal("0/0", p.Counter);
            }
        }

        [Fact]
        public void OpenByMenuListsH264AndPlaysTheChosenFile()
        {
            using (var p = new Player())
            {
                string filter = null;
                // A WinForms timer ticks on the UI thread while the open dialog's modal loop runs,
                // so it can find and fill the dialog.
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // The dialog is found among the open forms as a visible one holding combo
                    // boxes.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && All(f).OfType<ComboBox>().Any());
                    if (dialog == null)
                        return;
                    timer.Stop();
                    var boxes = All(dialog).OfType<ComboBox>().ToList();
                    // Every item of every combo box, joined, so the filter list can be searched
                    // for the extension.
                    filter = string.Join("|", boxes.SelectMany(b => b.Items.Cast<object>()).Select(o => o.ToString()));
                    boxes.First(b => b.DropDownStyle != ComboBoxStyle.DropDownList).Text = Player.Clip;
                    // The mnemonic marker is removed before the text is compared.
                    All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                };
                timer.Start();
                // Blocks until the dialog is closed, so filter is set when the next line reads it.
                p.Menu("打开文件");
                Assert.Contains("*.h264", filter);
                Assert.True(Player.WaitFor(() => p.Played > 0));
            }
        }

        /// <summary>
        /// Depth first, each control before its own children.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void DroppingOnTheWindowPlaysTheFile()
        {
            using (var p = new Player())
            {
                // The form itself takes drops as the picture box does.
                p.Drop(p.Form, Player.Clip);
                Assert.True(Player.WaitFor(() => p.Played > 0));
            }
            // a drop while the last file's frames are still counted: the new file keeps its own total
            using (var p = new Player())
            {
                p.Click("label3");  // slow, so the clip outlasts the big file's count
                p.Play(Player.Big);
                // While the frames are still counted there is no total, and the bar's maximum is
                // 1.
                Assert.Equal(1, p.Bar.MaxValue);
                p.Play(Player.Clip);
                Assert.True(Player.WaitFor(() => p.Counter.EndsWith("/" + Player.ClipFrames)));
                // For 1.5 s the total must stay 40: the big file's late count may not overwrite
                // the new file's total.
                Assert.False(Player.WaitFor(() => !p.Counter.EndsWith("/" + Player.ClipFrames), 1500), p.Counter);
                Assert.Equal(Player.ClipFrames, p.Bar.MaxValue);
            }
        }

        [Fact]
        public void PlainStreamIsDecodedDrawnCountedAndEndsIdle()
        {
            using (var p = new Player())
            {
                p.Play(Player.Clip);
                // Ten frames shown, well before the end of the 40.
                Assert.True(Player.WaitFor(() => p.Played >= 10));
                Assert.Equal(Player.ClipFrames, p.Bar.MaxValue);
                Assert.EndsWith("/" + Player.ClipFrames, p.Counter);
                Assert.True(p.Bar.Value > 0);
                // Middle column, a quarter down; any colour other than black means a frame was
                // drawn.
                Color frame = p.Screen(p.Video, p.Video.Width / 2, p.Video.Height / 4);
                Assert.NotEqual(Color.Black.ToArgb(), frame.ToArgb());
                int last = 0;
                // The highest count seen while playing, as the counter falls back to 0/0 when
                // playback ends.
                Assert.True(Player.WaitFor(() => { if (p.Playing) last = Math.Max(last, p.Played); return !p.Playing; }));
                // Ten frames of slack, since polls 20 ms apart can miss the last counts.
                Assert.True(last >= Player.ClipFrames - 10, "counter reached " + last);
                // Lets the reset at the end reach the labels.
                Player.Pump(100);
                Assert.Equal("0/0", p.Counter);
                Assert.Equal(0, p.Bar.Value);
                Assert.True(p.Label("label4").Visible);
                // the clip's first eight NAL units: the I frame is more than a tenth of the file
                string shortStream = Path.GetFullPath("short.h264");
                // Eight units hold five frames, as the last test shows.
                File.WriteAllBytes(shortStream, Recording.Nals(File.ReadAllBytes(Player.Clip)).Take(8).SelectMany(n => n).ToArray());
                p.Play(shortStream);
                Assert.True(p.WaitForEnd());
                Player.Pump(100);
                Assert.Equal("0/0", p.Counter);
            }
        }

        [Fact]
        public void ClosedRecordingPlaysByItsMapWithTheRecordingsTime()
        {
            using (var p = new Player())
            {
                p.Play(Recording.Write("closed.h264", true));
                // A closed recording is counted by its map, one step per record, not per frame.
                Assert.Equal(Recording.Records, p.Bar.MaxValue);
                // Total is 4 s: 40 frames at 100 ms, from the header's start and end stamps.
                Assert.True(Player.WaitFor(() => p.Label("label5").Text == "0:0:1/0:0:4"));
                Assert.True(p.Bar.Value > 0);
                Assert.True(p.WaitForEnd());
                Assert.Equal("0:0:0/0:0:0", p.Label("label5").Text);
            }
        }

        [Fact]
        public void UnclosedRecordingPlaysRecordByRecord()
        {
            using (var p = new Player())
            {
                p.Play(Recording.Write("open.h264", false));
                // Record by record the total is 40 frames, so the counter ends in "/40".
                Assert.True(Player.WaitFor(() => p.Label("label5").Text == "0:0:2/0:0:4"));
                Assert.EndsWith("/" + Player.ClipFrames, p.Counter);
                Assert.True(p.WaitForEnd());
            }
        }

        [Fact]
        public void OtherFormatShowsTheMessageAndPlaysNothing()
        {
            string path = Path.GetFullPath("wrong.h264");
            File.WriteAllBytes(path, new byte[] { 0x47, 0x40, 0, 0x10, 1, 2, 3, 4, 5, 6, 7, 8 });
            using (var p = new Player())
            {
                p.Drop(p.Video, path);
                Form box = null;
                // The message box is any open form other than the player's.
                Assert.True(Player.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != p.Form)) != null, 5000));
                Assert.Contains("文件格式错误！！！", Texts(box));
                Assert.Equal("0/0", p.Counter);
                // Invoke closes it on its own thread, after which playback must end within 5 s.
                box.Invoke(new MethodInvoker(box.Close));
                Assert.True(p.WaitForEnd(5000));
            }
        }

        /// <summary>
        /// The control's text, every private string field of its type, where a message box can keep
        /// its text, and the text of all descendants.
        /// </summary>
        static string Texts(Control c) =>
            c.Text + string.Concat(c.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(c))) + string.Concat(All(c).Select(x => x.Text));

        [Fact]
        public void PauseAndResumeByButtonSpaceVideoClickAndMenu()
        {
            using (var p = new Player())
            {
                p.Play(Player.Clip);
                p.Click("label6");
                // Paused, the button shows the play image.
                Assert.True(p.Paused && Showing(p.Label("label6").Image, "playon"));
                int at = p.Played;
                Player.Pump(400);
                // The count stays still for 400 ms while paused.
                Assert.Equal(at, p.Played);
                p.Key(Keys.Space);
                // Space resumes, and the button shows the pause image.
                Assert.True(!p.Paused && Showing(p.Label("label6").Image, "pauseon"));
                Assert.True(Player.WaitFor(() => p.Played > at));
                p.Menu("暂停");
                Assert.True(p.Paused);
                Player.Raise(p.Video, "OnClick", EventArgs.Empty);
                // A click on the video resumes within 1 s.
                Assert.True(Player.WaitFor(() => !p.Paused, 1000));
            }
        }

        // From the drop to the end of playback, of the clip unless a file is given. The clip's 40 frames
        // are paced 50 ms apart, 100 ms when slow; a recording's by their stamps.
        static long PlayTime(Action<Player> speed, string file = null)
        {
            using (var p = new Player())
            {
                // Speed is set before the drop, so the whole run is timed at that speed.
                speed(p);
                var watch = Stopwatch.StartNew();
                p.Drop(p.Video, file ?? Player.Clip);
                Assert.True(p.WaitForEnd());
                return watch.ElapsedMilliseconds;
            }
        }

        [Fact]
        public void FastPlaysWithoutPacing()
        {
            // paced, this recording takes 40 x 500 ms; a frame's own work (here up to 60 ms at times)
            // can outlast the plain stream's 50 ms pacing, so that one can't show the difference
            long fast = PlayTime(p =>
            {
                // The fast button turns on and shows its lit image.
                p.Click("label5_5");
                Assert.True(Showing(p.Label("label5_5").Image, "faston"));
            }, Recording.Write("fast-timed.h264", true, frameMs: 500));
            // 10 s is half the recording's paced time.
            Assert.True(fast < 10000, "fast took " + fast);
            // long enough for the playback thread's label updates to meet the window's own paints
            foreach (bool closed in new[] { true, false })
                using (var p = new Player())
                {
                    // Four hundred frames in both file kinds, so updates from the playback thread
                    // overlap the window's paints.
                    p.Menu("快进");
                    p.Play(Recording.Write(closed ? "fast-closed.h264" : "fast-open.h264", closed, repeat: 10));
                    Assert.True(p.WaitForEnd(30000));
                    Player.Pump(100);
                    // After the end both labels are back at zero.
                    Assert.Equal("0/0", p.Counter);
                    Assert.Equal("0:0:0/0:0:0", p.Label("label5").Text);
                }
            using (var p = new Player())
            {
                p.Menu("快进");
                p.Menu("快进");
                // A second click turns fast off again.
                Assert.True(Showing(p.Label("label5_5").Image, "fast"));
            }
        }

        [Fact]
        public void SlowStretchesThePacing()
        {
            long slow = PlayTime(p =>
            {
                p.Menu("慢放");
                Assert.True(Showing(p.Label("label3").Image, "slowon"));
            });
            // 40 frames at 100 ms is 4000 ms; 3800 leaves slack for the timer.
            Assert.True(slow > 3800, "slow took " + slow);
            using (var p = new Player())
            {
                p.Menu("快进");
                p.Click("label3");
                // Slow turns fast off: the two never stay on together.
                Assert.True(Showing(p.Label("label5_5").Image, "fast") && Showing(p.Label("label3").Image, "slowon"));
                p.Click("label3");
                // A second click turns slow off.
                Assert.True(Showing(p.Label("label3").Image, "slow"));
            }
        }

        static void SeekJumpsToTheNextIFrame(string path, int total)
        {
            using (var p = new Player())
            {
                p.Click("label3");  // slow, to leave time for the seek
                p.Play(path);
                // Waits for the total, as a seek needs it.
                Assert.True(Player.WaitFor(() => p.Counter.EndsWith("/" + total)));
                // Still early in the file when the seek comes.
                Assert.True(p.Played < 10);
                // Form1 checks for a seek, then writes its own count into the bar: a click that lands
                // between the two is overwritten, as a user would see; click again then
                bool SeekUntil(double share, Func<bool> done)
                {
                    // Up to three clicks, each given 1 s.
                    for (int i = 0; i < 3; i++)
                    {
                        p.Seek(share);
                        if (Player.WaitFor(done, 1000))
                            return true;
                    }
                    return false;
                }
                Assert.True(SeekUntil(0.52, () => p.Played >= 21) && p.Played < 35, p.Counter);
                Assert.True(p.Bar.Value >= 21);
                // past the last I frame (31st): no I frame to go on from, playback ends idle
                SeekUntil(0.9, () => !p.Playing);
                Player.Pump(100);
                Assert.Equal("0/0", p.Counter);
            }
        }

        [Fact]
        public void SeekInAPlainStream()
        {
            SeekJumpsToTheNextIFrame(Player.Clip, Player.ClipFrames);
            // before the background count ends there is no total to seek by: the click is dropped
            using (var p = new Player())
            {
                p.Play(Player.Big);
                Assert.True(Player.WaitFor(() => p.Played >= 6));
                // While the big file is still counted the bar's maximum stays 1.
                Assert.Equal(1, p.Bar.MaxValue);
                int at = p.Played;
                p.Seek(0.02);
                // For 500 ms the count must not fall back to the start of the file.
                Assert.False(Player.WaitFor(() => p.Played < at, 500), p.Counter);
            }
        }

        [Fact]
        public void SeekInAClosedRecording() => SeekJumpsToTheNextIFrame(Recording.Write("seek-closed.h264", true), Recording.Records);

        [Fact]
        public void SeekInAnUnclosedRecording()
        {
            SeekJumpsToTheNextIFrame(Recording.Write("seek-open.h264", false), Player.ClipFrames);
            // a drag while the frames are still counted is dropped: record after record plays on, its time shown
            using (var p = new Player())
            {
                // Three thousand repeats, so counting goes on long after playback starts.
                p.Play(Recording.Write("seek-open-long.h264", false, repeat: 3000));
                Assert.Equal(1, p.Bar.MaxValue);
                p.Seek(0.5);
                // Waits until the time shows 1 s or the count ends, whichever comes first.
                Assert.True(Player.WaitFor(() => p.Label("label5").Text.StartsWith("0:0:1/") || p.Bar.MaxValue != 1), p.Counter);
                // The maximum is still 1, so 1 s was reached while counting, without a jump.
                Assert.Equal(1, p.Bar.MaxValue);
            }
        }

        [Fact]
        public void RightArrowStepsWhilePaused()
        {
            using (var p = new Player())
            {
                p.Play(Player.Clip);
                p.Click("label6");
                Assert.True(Player.WaitFor(() => p.Paused, 1000));
                int at = p.Played;
                for (int i = 0; i < 3; i++)
                    p.Key(Keys.Right);  // 40 ms each, against 50 ms a frame
                // The steps move the count while the thread stays paused.
                Assert.True(Player.WaitFor(() => p.Played > at, 1000), p.Counter);
                Assert.True(p.Paused);
                int stepped = p.Played;
                Player.Pump(300);
                // No frame plays on its own after stepping.
                Assert.Equal(stepped, p.Played);
                // stepped on to the file's end, nothing is left paused: full screen still switches
                Assert.True(Player.WaitFor(() => { p.Key(Keys.Right); return !p.Playing; }));
                // Two double-clicks must switch full screen in and out with nothing left paused.
                Player.Raise(p.Video, "OnDoubleClick", EventArgs.Empty);
                Player.Raise(p.Video, "OnDoubleClick", EventArgs.Empty);
            }
        }

        [Fact]
        public void DoubleClickTogglesFullScreen()
        {
            using (var p = new Player())
            {
                p.Play(Player.Clip);
                Size normal = p.Form.Size;
                Player.Raise(p.Video, "OnDoubleClick", EventArgs.Empty);
                // In full screen the video fills the form.
                Assert.Equal(DockStyle.Fill, p.Video.Dock);
                Assert.True(Player.WaitFor(() => p.Form.WindowState == FormWindowState.Maximized && p.Form.Size != normal, 2000), "full screen");
                // A lower child index is higher in z-order, so the bar is drawn over the video.
                Assert.True(p.Form.Controls.GetChildIndex(p.Bar) < p.Form.Controls.GetChildIndex(p.Video));
                Player.Raise(p.Video, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal(DockStyle.None, p.Video.Dock);
                // screen_flag is static and reads 1 once full screen is left.
                Assert.Equal(1, Form1.screen_flag);
                Assert.True(Player.WaitFor(() => p.Form.Size == normal, 2000), "left full screen at " + p.Form.Size);
            }
        }

        [Fact]
        public void CloseFileResetsAndPaintsTheBackground()
        {
            // ErrorDialog.txt in the working directory is removed, so only this run's entries are
            // read.
            string log = Path.Combine(Directory.GetCurrentDirectory(), "ErrorDialog.txt");
            File.Delete(log);
            using (var p = new Player())
            {
                p.Play(Player.Clip);
                Assert.True(Player.WaitFor(() => p.Played > 3));
                p.Menu("关闭文件");
                Assert.True(p.WaitForEnd(2000));
                Assert.Equal("0/0", p.Counter);
                Assert.Equal("0:0:0/0:0:0", p.Label("label5").Text);
                Assert.Equal(0, p.Bar.Value);
                Assert.True(p.Label("label4").Visible);
                // After closing, the video shows the background resource at (10, 10).
                Assert.Equal(Player.ResourceColour("background"), p.Screen(p.Video, 10, 10).ToArgb());
                // closes during fast play, whose abort can land in a frame's drawing; fast starts once a frame shows,
                // as the test's DoEvents can keep busy until a fast file's end. The test host drops exceptions of
                // finalizers (legacyUnhandledExceptionPolicy), so a Graphics left holding its DC kills only the program
                string plain = Path.GetFullPath("close-plain.h264");
                // Five copies of the clip as a plain stream, with two recordings of five repeats
                // each.
                File.WriteAllBytes(plain, Enumerable.Repeat(File.ReadAllBytes(Player.Clip), 5).SelectMany(b => b).ToArray());
                string[] files = { plain, Recording.Write("close-closed.h264", true, repeat: 5), Recording.Write("close-open.h264", false, repeat: 5) };
                for (int i = 0; i < 9; i++)
                {
                    // Nine rounds, three per file kind.
                    p.Play(files[i % 3]);
                    // Fast starts only after Play saw a frame.
                    p.Menu("快进");
                    Player.Pump(200);
                    p.Menu("关闭文件");
                    Assert.True(p.WaitForEnd(2000));
                    Assert.Equal("0/0", p.Counter);
                }
                // Runs pending finalizers now, so a Graphics left by an aborted frame goes while
                // the form still exists.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                p.Play(Player.Clip);
                // After all that a clip must still play to its end.
                Assert.True(p.WaitForEnd());
                Player.Pump(100);
                Assert.Equal("0/0", p.Counter);
                // closed while paused: the next file pauses by Space, and full screen still switches
                p.Play(Player.Clip);
                p.Click("label6");
                p.Menu("关闭文件");
                Assert.True(p.WaitForEnd(2000));
                // After a close while paused, full screen must still switch both ways.
                Player.Raise(p.Video, "OnDoubleClick", EventArgs.Empty);
                Player.Raise(p.Video, "OnDoubleClick", EventArgs.Empty);
                p.Play(Player.Clip);
                // The next file pauses by Space.
                p.Key(Keys.Space);
                Assert.True(p.Paused);
            }
            // Abort lands where it lands: Form1's catch blocks log a ThreadAbortException, nothing else may be there
            string logged = File.Exists(log) ? File.ReadAllText(log) : "";
            // Every logged exception type must be ThreadAbortException: both match counts are
            // equal.
            Assert.True(Regex.Matches(logged, "【异常类型】").Count == Regex.Matches(logged, "【异常类型】：ThreadAbortException").Count, logged);
        }

        [Fact]
        public void AboutOpensTheAboutWindow()
        {
            using (var p = new Player())
            {
                p.Menu("关于");
                // Exactly one About form is open.
                var about = Application.OpenForms.OfType<About>().Single();
                Assert.Contains("时刻播放器 V2.0", Texts(about));
                about.Close();
            }
        }

        [Fact]
        public void WindowBoxesHoverAndDrag()
        {
            using (var p = new Player())
            {
                // A move with no button at (5, 5) gives the hover images.
                var move = new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0);
                Player.Raise(p.Label("closeBox"), "OnMouseMove", move);
                Assert.True(Showing(p.Label("closeBox").Image, "close_press"));
                Player.Raise(p.Label("closeBox"), "OnMouseLeave", EventArgs.Empty);
                Assert.True(Showing(p.Label("closeBox").Image, "close_normal"));
                Player.Raise(p.Label("maxBox"), "OnMouseMove", move);
                Assert.True(Showing(p.Label("maxBox").Image, "max_highlight"));


                // The cursor is placed at (300, 20) on screen, and the press gives that point
                // relative to the form.
                Cursor.Position = new Point(300, 20);
                Player.Raise(p.Form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 300 - p.Form.Left, 20 - p.Form.Top, 0));
                // The cursor moves 40 right and 50 down before the move event.
                Cursor.Position = new Point(340, 70);
                Player.Pump(100);
                Player.Raise(p.Form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                Player.Raise(p.Form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                // The window must end at (40, 50), within 2 pixels.
                Assert.True(Player.WaitFor(() => Math.Abs(p.Form.Left - 40) <= 2 && Math.Abs(p.Form.Top - 50) <= 2, 2000), p.Form.Location.ToString());

                Size normal = p.Form.Size;
                p.Click("maxBox");
                // maxBox maximises, and a second click restores the old size.
                Assert.True(Player.WaitFor(() => p.Form.WindowState == FormWindowState.Maximized && p.Form.Size != normal, 2000), "maximised");
                p.Click("maxBox");
                Assert.True(Player.WaitFor(() => p.Form.WindowState == FormWindowState.Normal && p.Form.Size == normal, 2000), "restored at " + p.Form.Size);
                p.Click("miniBox");
                // miniBox minimises.
                Assert.True(Player.WaitFor(() => p.Form.WindowState == FormWindowState.Minimized, 2000), "Minimized");
                p.Click("closeBox");
                // closeBox leaves the form hidden or disposed.
                Assert.True(p.Form.IsDisposed || !p.Form.Visible);
            }
        }

        [Fact]
        public void RecordRunningPastTheEndIsLoggedAndStopsPlayback()
        {
            string log = Path.Combine(Directory.GetCurrentDirectory(), "ErrorDialog.txt");
            File.Delete(log);
            using (var p = new Player())
            {
                // The thirteenth record claims 2^30 bytes; unclosed, the file is read record by
                // record.
                p.Drop(p.Video, Recording.Write("broken.h264", false, 12));
                Assert.True(p.WaitForEnd());
                Assert.Equal("0/0", p.Counter);
            }
            // The record running past the end is logged as an InvalidDataException.
            Assert.Contains("InvalidDataException", File.ReadAllText(log));
        }

        [Fact]
        public void ColourConversionKeepsRedGreenAndBlue()
        {
            // 4:2:0 frame in limited-range BT.601: left half red, right half blue, bottom rows green luma
            int w = 16, h = 8;
            // 16x8 gives 128 bytes of Y and two 32-byte chroma planes, 192 in all.
            byte[] yuv = new byte[w * h * 3 / 2];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    yuv[y * w + x] = (byte)(x < w / 2 ? 81 : 41);
            for (int y = 0; y < h / 2; y++)
                for (int x = 0; x < w / 2; x++)
                {
                    // U starts at w * h, 128, and V at w * h * 5 / 4, 160.
                    yuv[w * h + y * w / 2 + x] = (byte)(x < w / 4 ? 90 : 240);
                    yuv[w * h * 5 / 4 + y * w / 2 + x] = (byte)(x < w / 4 ? 240 : 110);
                }
            byte[] bgr = new byte[w * h * 3];
            Assert.True(sdk_ffmpeg.YV12ToBGR24_FFmpeg(yuv, bgr, w, h));
            // Output is in B, G, R order, so red is the third byte of the first pixel.
            Assert.True(bgr[2] > 240 && bgr[0] < 15 && bgr[1] < 15, "red " + string.Join(",", bgr.Take(3)));
            // (16 - 1) * 3 = 45: the first row's rightmost pixel.
            int right = (w - 1) * 3;
            Assert.True(bgr[right] > 240 && bgr[right + 1] < 15 && bgr[right + 2] < 15, "blue " + string.Join(",", bgr.Skip(right).Take(3)));
        }

        [Fact]
        public void DecodeKeepsTheOldContract()
        {
            long handle = sdk_ffmpeg.X264Decoder_Init();
            // A nonzero address means the decoder opened.
            Assert.True(handle > 0);
            // h is a managed copy; only its context and frame pointers are used.
            var h = (sdk_ffmpeg.X264_Decoder_Handle)Marshal.PtrToStructure((IntPtr)handle, typeof(sdk_ffmpeg.X264_Decoder_Handle));
            int frames = 0, numbers = 0;
            foreach (byte[] nal in Recording.Nals(File.ReadAllBytes(Player.Clip)).Take(8))
            {
                IntPtr data = Marshal.AllocHGlobal(nal.Length);
                Marshal.Copy(nal, 0, data, nal.Length);
                // The packet is filled in the copy, then marshalled into its own buffer for the
                // wrapper.
                sdk_ffmpeg.av_init_packet(ref h.avpkt);
                h.avpkt.data = data;
                h.avpkt.size = (uint)nal.Length;
                IntPtr packet = Marshal.AllocHGlobal(Marshal.SizeOf(h.avpkt));
                Marshal.StructureToPtr(h.avpkt, packet, false);
                int got = 0;
                int used = sdk_ffmpeg.avcodec_decode_video2(h.c, h.picture, ref got, packet);
                int type = nal[4] & 0x1f;
                if (type == 1 || type == 5)
                {
                    // Each slice is consumed whole and gives a 160x96 frame at once, numbered from
                    // 0 in order.
                    Assert.Equal(nal.Length, used);
                    Assert.NotEqual(0, got);
                    var frame = (sdk_ffmpeg.AVFrame)Marshal.PtrToStructure(h.picture, typeof(sdk_ffmpeg.AVFrame));
                    Assert.Equal(new[] { 160, 96 }, new[] { frame.width, frame.height });
                    Assert.Equal(frames++, frame.coded_picture_number);
                    numbers++;
                }
                else
                    Assert.Equal(0, got);
                Marshal.FreeHGlobal(packet);
                Marshal.FreeHGlobal(data);
            }
            // The first eight units of the clip hold five slices.
            Assert.Equal(5, numbers);
        }
    }
}
