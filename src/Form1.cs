/*
 * Plays raw H.264 files in a borderless window. A background thread (setimage) reads the file,
 * cuts it into frames, decodes each through the sdk_ffmpeg wrapper and blits the converted bitmap
 * straight onto pictureBox1, pacing frames by speed_flag. The first four bytes of the file choose
 * between two layouts: a plain byte stream scanned for 00 00 00 01 start codes, and a container
 * with a header struct and a map of per-frame records. A second thread (getallframes) counts
 * frames over its own stream, fs_count, and progress-bar drags are discarded until it sets
 * total_frames_flag. The UI steers the player through shared fields (move_flag, speed_flag,
 * state_flag) and by suspending, resuming or aborting its thread, while label updates from the
 * player go through InvokeOnUiThread.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using GDIPlusDemo;
using System.Text;
using System.Windows.Forms;
using System.IO;
using PlayBarEX;
using System.Threading;


namespace WindowsFormsApplication1
{
    public partial class Form1 : Form,IMessageFilter
    {
        /// <summary>
        /// Builds the designer controls, then registers the form with Application.AddMessageFilter,
        /// so PreFilterMessage sees every message posted to this thread's message loop before any
        /// control does.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            Application.AddMessageFilter(this);
        }
        /// <summary>
        /// GetTickCount gives milliseconds since system start as a uint; Delay measures its waits
        /// with it.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetTickCount();
        /// <summary>
        /// Becomes 1 once gettotal_frames has finished counting and total_frames is final. Both
        /// players refuse progress-bar seeks while it is 0, because the seek arithmetic divides by
        /// total_frames.
        /// </summary>
        private int total_frames_flag = 0;  //原版标志
        /// <summary>
        /// 1 for the windowed layout, 0 while fullscreen() has the video filling the form. The
        /// players read it to decide whether label5 sits flush right or 20 px in from the edge.
        /// </summary>
        public static int screen_flag = 1;     //全屏标志
        /// <summary>
        /// Negated cursor position inside the form at the moment the left button went down, e.g.
        /// (-100, -10) for a press at (100, 10).
        /// </summary>
        private Point mouseOff;
        private bool leftFlag;
        /// <summary>
        /// MaximumSize as captured at load. fullscreen() puts it back before maximizing, because
        /// maxBox_Click overwrites MaximumSize with the working-area size.
        /// </summary>
        private Size maxsize;
        /// <summary>
        /// Where musicBar1 sat before going fullscreen, so that leaving fullscreen can put it back.
        /// </summary>
        private Point bar_location;
        /// <summary>
        /// Frame total used as the divisor for seeking and shown in label7. It is written by the
        /// counting thread or, for container files, derived from the frame map.
        /// </summary>
        int total_frames = 0;
        private int time_flag = 1;//关闭定时器标志
        /// <summary>
        /// The single playback thread. OpenFile replaces it, and the UI pauses it with Suspend,
        /// resumes it, or stops it with Abort followed by Join.
        /// </summary>
        private static Thread setimage = null;//开启主线程
        /// <summary>
        /// Background thread running gettotal_frames; CloseStreams aborts it before closing
        /// fs_count.
        /// </summary>
        private Thread getallframes = null;//统计总帧数的线程
        /// <summary>
        /// Stream read by the playback thread. fs_count is a second handle on the same file, so the
        /// counting thread can read without moving this stream's position.
        /// </summary>
        public FileStream fs = null;
        private FileStream fs_count = null;
        /// <summary>
        /// Seek request shared with the player. musicBar1_ValueChanged sets it to 0, and the
        /// playback loop treats 0 as "jump to musicBar1.Value" and then sets it back to 1.
        /// </summary>
        public int move_flag = 1;
        /// <summary>
        /// Length of the video data. It equals fs.Length for plain streams; gettotal_frames
        /// subtracts one map-record size per counted frame from it.
        /// </summary>
        public long file_length = 0;
  

        private void Form1_Load(object sender, EventArgs e)
        {
            // Lets the playback and counting threads set musicBar1.Value and MaxValue directly;
            // label text still goes through InvokeOnUiThread.
            Control.CheckForIllegalCrossThreadCalls = false;
            // The designer starts the form maximized. Switching to Normal first makes SetPosition
            // lay the controls out for the normal window size.
            this.WindowState = FormWindowState.Normal;
            maxsize = this.MaximumSize;
            SetPosition();
        }
        /// <summary>
        /// Returning true removes a message before it is dispatched to any control; returning false
        /// lets it through unchanged.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public bool PreFilterMessage(ref Message MyMessage)
        {
            // 0x204 and 0x205 are WM_RBUTTONDOWN and WM_RBUTTONUP, so right clicks anywhere in the
            // application are swallowed.
            if (MyMessage.Msg >= 0x204 && MyMessage.Msg <= 0x205)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lays out a vertical chain starting from the picture box width. Example: width 1024 gives
        /// a 16:9 height of 576; with the picture at Y 55 the bar lands at 631, a 48 px bar puts
        /// the buttons at 682, and the form height becomes 74 + 682 + 20 = 776.
        /// </summary>
        private void SetPosition()
        {
            pictureBox1.Height = (int)(pictureBox1.Width * (9.0 / 16.0));
            this.musicBar1.Location = new Point(musicBar1.Location.X, pictureBox1.Location.Y + pictureBox1.Height);
            this.label3.Location = new Point(label3.Location.X, this.musicBar1.Location.Y + this.musicBar1.Height + 3);
            this.label5_5.Location = new Point(label5_5.Location.X, this.musicBar1.Location.Y + this.musicBar1.Height + 3);
            this.label6.Location = new Point(label6.Location.X, this.musicBar1.Location.Y + this.musicBar1.Height + 3);
            // label5 is right-aligned 20 px from the form edge and centred on the button row;
            // label7 takes the same Y at X 20.
            this.label5.Location = new Point(this.Width - label5.Width - 20, label3.Location.Y + (label3.Height - label5.Height) / 2);
            this.label7.Location = new Point(20, label5.Location.Y);
            this.Height = label3.Height + label3.Location.Y + 20;
            // Anchors are set only after the positions are computed, so the edge distances they
            // hold are those of the finished layout. The picture then stretches with the form
            // while the three buttons stay with the bottom edge.
            this.pictureBox1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.label3.Anchor = (AnchorStyles.Left | AnchorStyles.Bottom);
            this.label6.Anchor = (AnchorStyles.Left | AnchorStyles.Right) | AnchorStyles.Bottom;
            this.label5_5.Anchor = (AnchorStyles.Right | AnchorStyles.Bottom);
        }
        /// <summary>
        /// Recomputes what the anchors do not keep. The bar spans the whole form and stays directly
        /// under the picture, label4 is centred on the picture, the bar's play button is centred
        /// vertically, and label8 sits 50 px to the right of label7.
        /// </summary>
        private void Form_Resize(object sender, EventArgs e)
        {
            this.musicBar1.Width = this.Width;
            this.musicBar1.Location = new Point(musicBar1.Location.X, pictureBox1.Location.Y + pictureBox1.Height);
            this.label4.Location = new Point((pictureBox1.Width - label4.Width) / 2, pictureBox1.Location.Y + (pictureBox1.Height - label4.Height) / 2);
            this.label5.Location = new Point(this.Width - label5.Width - 20, label3.Location.Y + (label3.Height - label5.Height) / 2);
            this.musicBar1.PlayButton.Location = new Point(musicBar1.PlayButton.Location.X, (musicBar1.Height - musicBar1.PlayButton.Height) / 2);
            this.label7.Location = new Point(20, label5.Location.Y);
            this.label8.Location = new Point(label7.Location.X + label7.Width + 50, label7.Location.Y);
        }

        /// <summary>
        /// Keeps label4 centred on the picture box; e.g. width 1024 and label width 188 give X =
        /// (1024 - 188) / 2 = 418.
        /// </summary>
        private void pictureBox1_Resize(object sender, EventArgs e)
        {
            this.label4.Location = new Point((pictureBox1.Width - label4.Width) / 2, pictureBox1.Location.Y + (pictureBox1.Height - label4.Height) / 2);
            this.label7.Location = new Point(20, label5.Location.Y);
        }
        /// <summary>
        /// Right arrow while paused steps the player forward, Space toggles play and pause like a
        /// click, and other keys go to the base handler. Returning true marks the key as handled,
        /// so the focused control does not also get it.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Right && state_flag == PlayerState.Stop)
            {

                try
                {
                    // If setimage is null or has already ended, Resume throws and the catch below
                    // runs. Otherwise the player runs for about 40 ms before being suspended
                    // again.
                    setimage.Resume();
                    // Delay keeps pumping messages. A plain Sleep would block the UI thread while
                    // the player waits in InvokeOnUiThread for it, so the player could not use its
                    // 40 ms.
                    Form1.Delay(40);
                    setimage.Suspend();
                }
                catch (Exception)
                {
                    state_flag = PlayerState.Play;//这一步播到了文件末尾，播放线程已结束，不再是暂停
                }


            }
            else if(keyData==Keys.Space)
            {
                pictureBox_Click();
            }
            else
                return base.ProcessCmdKey(ref msg, keyData);
            return true;
        }
        /// <summary>
        /// Busy-waits while pumping the UI message loop. The unsigned subtraction stays correct
        /// when GetTickCount wraps after about 49.7 days: start 4294967290 and now 10 give a
        /// difference of 16.
        /// </summary>
        public static void Delay(int milliSecond)
        {
            uint start = GetTickCount();
            while (GetTickCount() - start < milliSecond)
            {
                Application.DoEvents();
            }
        }
        //Mono 不把播放线程对控件的修改交给界面线程，这里用 Invoke 交过去；被中止的播放线程交来的修改丢弃，窗口已关闭时不交
        private void InvokeOnUiThread(MethodInvoker update)
        {
            // The calling thread is captured here, before Invoke, because inside the delegate
            // Thread.CurrentThread would be the UI thread, and the check below must test the
            // player.
            Thread player = Thread.CurrentThread;
            try
            {
                // Invoke blocks the player until the delegate has run on the UI thread, so updates
                // take effect in the order the player issues them.
                this.Invoke((MethodInvoker)delegate
                {
                    if (player.IsAlive && (player.ThreadState & System.Threading.ThreadState.AbortRequested) == 0)
                        update();
                });
            }
            catch (InvalidOperationException)
            {
                // Invoke throws InvalidOperationException when the form has no window handle. That
                // case is treated as a closed window and ignored; the same exception with a live
                // handle is rethrown.
                if (IsHandleCreated)
                    throw;
            }
        }
        /// <summary>
        /// Only file drops get the Link effect; with None, DragDrop is not raised. The form
        /// registers the same pair of handlers as the picture box.
        /// </summary>
        private void pictureBox1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Link; else e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Only the first of several dropped files is opened, and no extension check is made here,
        /// unlike the open-file dialog.
        /// </summary>
        private void pictureBox1_DragDrop(object sender, DragEventArgs e)
        {
            String fileName = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
            OpenFile(fileName);
        }
        /// <summary>
        /// Draws nothing; instead it rebuilds the window's rounded clipping Region on each paint.
        /// The radius is 2 px when maximized and 20 px otherwise, and the bottom-right arc uses
        /// half the radius, so in the windowed state that corner is 10 px across.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            GraphicsPath path = new GraphicsPath();
            int x = 0, y = 0, width = this.Width, height = this.Height, radius;
            if (WindowState == FormWindowState.Maximized)
            {
                radius = 2;
            }
            else
            {
                radius = 20;
            }
            Graphics g = this.CreateGraphics();


            // Arcs run clockwise: top-left (180° to 270°), top-right (270° to 360°), bottom-right
            // (0° to 90°), then bottom-left (90° to 180°). CloseAllFigures joins them with
            // straight edges.
            path.AddArc(x, y, radius, radius, 180, 90);
            path.AddArc(width - radius, y, radius, radius, 270, 90);
            path.AddArc(width - radius / 2, height - radius / 2, radius / 2, radius / 2, 0, 90);
            path.AddArc(x, height - radius, radius, radius, 90, 90);
            path.CloseAllFigures();
            this.Region = new Region(path);

            g.Dispose();
            path.Dispose();
        }
        //移动虚拟窗体
        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag, and leftFlag stays set until MouseUp.
            if (e.Button == MouseButtons.Left)
            {
                this.mouseOff = new Point(-e.X, -e.Y); //得到变量的值  
                leftFlag = true; //点击左键按下时标注为true;  
            }
        }

        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                // The screen cursor plus the negated press offset gives the new top-left corner,
                // so the grabbed point stays under the cursor. A press at (100, 10) with the
                // cursor at (600, 300) moves the form to (500, 290).
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y); //设置移动后的位置  
                Location = mouseSet;
            }
        }

        private void Form1_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;//释放鼠标后标注为false; 
            }
        }
        //关闭定时器
        private void mmTimer1_Tick(object sender, EventArgs e)
        {
            time_flag = 0;
        }

        #region 按键功能区

        /// <summary>
        /// The pressed image is set on every mouse move over the label, and the normal one is
        /// restored on MouseLeave; maxBox and miniBox follow the same pattern.
        /// </summary>
        private void closeBox_Move(object sender, MouseEventArgs e)
        {
            this.closeBox.Image = WindowsFormsApplication1.Properties.Resources.close_press;
        }

        private void closeBox_Leave(object sender, EventArgs e)
        {
            this.closeBox.Image = WindowsFormsApplication1.Properties.Resources.close_normal;
        }

        private void closeBox_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void maxBox_Move(object sender, MouseEventArgs e)
        {
            this.maxBox.Image = WindowsFormsApplication1.Properties.Resources.max_highlight;
        }

        private void maxBox_Leave(object sender, EventArgs e)
        {
            this.maxBox.Image = WindowsFormsApplication1.Properties.Resources.max_normal;
        }

        /// <summary>
        /// MaximumSize is capped at the primary screen's working area before toggling, so
        /// maximizing here stops at the working area. fullscreen() instead restores the load-time
        /// limit.
        /// </summary>
        private void maxBox_Click(object sender, EventArgs e)
        {
            this.MaximumSize = new Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);

            if (this.WindowState != FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Maximized;
            }
            else
            {
                this.WindowState = FormWindowState.Normal;
            }
        }

        private void miniBox_Move(object sender, MouseEventArgs e)
        {
            this.miniBox.Image = WindowsFormsApplication1.Properties.Resources.min_highlight;
        }

        private void miniBox_Leave(object sender, EventArgs e)
        {
            this.miniBox.Image = WindowsFormsApplication1.Properties.Resources.min_normal;
        }

        private void miniBox_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }
        #endregion

        #region 文件解析
        //查找h264文件中帧的数量要用到的字符串查找函数
        //大概率0x00 0x00 0x00 0x01 后紧跟 1：p帧 5：I帧
        public void CountFrames(byte[] s, byte[] pattern, ref int count)
        {
            // Counts H.264 slice NAL units. After each match of pattern it masks the next byte
            // with 0x1F to get the NAL unit type, and counts types 1 (non-IDR slice) and 5 (IDR
            // slice). So 00 00 00 01 65 counts (0x65 & 0x1F = 5) while 00 00 00 01 67 does not
            // (type 7). count is passed by ref, so calls over successive chunks add into one
            // total.
            int len = s.Length;
            int patternLen = pattern.Length;
            // The bound len - patternLen keeps s[i + patternLen] inside the array, so a match in
            // the last four bytes is not examined.
            for (int i = 0; i < len - patternLen; i++)
            {
                int j = 0;
                for (; j < patternLen; j++)
                {
                    if (s[i + j] != pattern[j])
                    {
                        break;
                    }
                }
                if (j < patternLen)
                    continue;
                if ((s[i+patternLen]&0x01f)==1|| (s[i + patternLen] & 0x01f) == 5)
                    count++;
            }
        }
        /// <summary>
        /// Runs on getallframes over fs_count, counting frames chunk by chunk while the player
        /// reads fs. A 50 MB file takes four full 10 MB passes with a 100 ms sleep after each, then
        /// one final 10 MB pass.
        /// </summary>
        private void gettotal_frames()
        {
            //取出帧的总数
            total_frames = 0;
            byte[] pattern = { 0x00, 0x00, 0x00, 0x01 };
            BinaryReader br = new BinaryReader(fs_count);
            // 10485760 is 10 × 1024 × 1024 bytes.
            int ReadChunkSize = 10485760;
            byte[] temp= new byte[ReadChunkSize];
            long len = fs_count.Length;
            while (len > ReadChunkSize)
            {
                try
                {
                    br.Read(temp, 0, ReadChunkSize);
                }
                catch (Exception ex)
                {
                    // On a read failure the method returns before total_frames_flag is set, so
                    // seeking stays disabled for this file.
                    WriteLog(ex);
                    return;
                }
                this.CountFrames(temp, pattern, ref total_frames);
                len = len - ReadChunkSize;
                Thread.Sleep(100);
            }
            // After the loop len is at most one chunk, so this branch reads the remainder; a file
            // of exactly 20 MB gets its second full 10 MB chunk here.
            if (len <= ReadChunkSize)
            {
                temp = new byte[len];
                try
                {
                    br.Read(temp, 0, (int)len);
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    return;
                }
                this.CountFrames(temp, pattern, ref total_frames);
            }
            br.Close();
            fs_count.Close();
            temp = null;
            GC.Collect();
            //区分file_length和fs.length，file中有video map，length中含有，计算文件播放时间用file_length
            musicBar1.MaxValue = total_frames;
            // Removes one map-record size per counted frame: with 100 frames and a 32-byte record,
            // a 1,000,000-byte file gives 996,800.
            file_length = fs.Length - total_frames * Marshal.SizeOf(typeof(sdk_ffmpeg.st_fsav_av_map_sector));
            // The flag is set last, so a seek can only start after total_frames and MaxValue hold
            // their final values.
            total_frames_flag = 1;

        }
        //判断h264文件是否规范

        //开启线程，打开h264文件，用setimage事件
        private void setImage()
        {
            // Entry point of the playback thread. It reads the first four bytes to pick the file
            // layout, then seeks back four so the chosen player starts at offset 0.
            byte[] file_head = new byte[8];
            BinaryReader br = new BinaryReader(fs);
            br.Read(file_head, 0, 4);
            // This four-byte signature marks the container layout with a header and a frame map,
            // which notstandard_h264 plays.
            if (file_head[0] == 0x78 && file_head[1] == 0x56 && file_head[2] == 0x34 && file_head[3] == 0x12)
            {
                fs.Seek(-4, SeekOrigin.Current);
                notstandard_h264(fs);
            }
            else if(file_head[0] == 0x00 && file_head[1] == 0x00 && file_head[2] == 0x00 && file_head[3] == 0x01)
            {
                fs.Seek(-4, SeekOrigin.Current);
                musicBar1.MaxValue = 1;
                total_frames_flag = 0;
                getallframes = new Thread(gettotal_frames);
                getallframes.IsBackground = true;
                getallframes.Start();
                file_length = fs.Length;
                standard_h264(fs);
            }
            else
			{
				// Any other first four bytes end the thread after this message, and nothing is
				// played.
				MessageBox.Show("文件格式错误！！！");
			}
        }
        //规范的h264文件播放函数
        public int standard_h264(FileStream fs)
        {
            // Plays a plain stream. Bytes accumulate in nal until the next 00 00 00 01 appears;
            // everything before it goes to the decoder as one unit, and the stream is rewound so
            // that start code opens the next unit. Returns 1 at the end of the file and 0 if the
            // frame-count update fails.
            int k = 0;
            // The buffer starts at a tenth of the file and doubles plus four when a unit outgrows
            // it. A 1,000,000-byte file starts at 100,000 bytes and grows to 200,004; the +4 lets
            // a zero-length buffer from a file under 10 bytes grow too.
            byte[] nal = new byte[fs.Length / 10];
            BinaryReader br = new BinaryReader(fs);
            Int64 X264_Decoder_Handle = sdk_ffmpeg.X264Decoder_Init();
            int nWidth = 0;
            int nHeight = 0;
            Int32 all_frames = 0;
            // label8 shows -1 for a plain stream, whereas the container path shows the header's
            // on_ok value.
            InvokeOnUiThread(delegate
            {
                label8.Text = "-1";
                label5.Text = "0:0:0/0:0:0";
            });
            // 开始播放
            while (fs.Position + 4 < fs.Length)
            {
                if (k + 4 > nal.Length)//一帧比文件的十分之一还大时加大缓冲
                    Array.Resize(ref nal, nal.Length * 2 + 4);
                nal[k] = br.ReadByte();
                //整个文件后半段全是0，加判断不读
                if (nal[k] == 0&&k>4)
                {
                    // Each nested read stores the next byte in nal. On a mismatch those bytes stay
                    // in the unit and the scan carries on after them.
                    if ((nal[++k] = br.ReadByte()) == 0)
                    {
                        if ((nal[++k] = br.ReadByte()) == 0)
                        {
                            if ((nal[++k] = br.ReadByte()) == 1)//找到一个下一帧的起始位置
                            {
                                // k is at the 01 byte; subtracting 4 puts it on the unit's last
                                // byte, so k + 1 bytes are decoded. Example: zeros at 100–102 and
                                // 01 at 103 give k = 99 and a 100-byte unit. The seek back four
                                // bytes rereads the start code as the next unit's first bytes.
                                k = k - 4;
                                fs.Seek(-4, SeekOrigin.Current);
                                // The decoder takes a pointer, so the unit is copied into
                                // unmanaged memory, which is freed right after decoding.
                                IntPtr pDataIn = Marshal.AllocHGlobal(k + 1);
                                Marshal.Copy(nal, 0, pDataIn, k + 1);
                                Stopwatch watch = new Stopwatch();
                                watch.Start();
                                int frame_number = X264Decoder_Decode(X264_Decoder_Handle, pDataIn, (uint)k + 1, ref nWidth, ref nHeight);
                                // Decode time counts against a per-frame budget of 50 ms at Normal
                                // and 100 ms at Slow, while Fast never sleeps. A 30 ms decode at
                                // Normal is followed by a 20 ms sleep.
                                if (frame_number > 0)
                                {
                                    all_frames++;
                                    watch.Stop();
                                    int time_gap = (int)watch.ElapsedMilliseconds;
                                    if (speed_flag == PlayerSpeed.Slow)
                                    {
                                        if (time_gap < 100)
                                            Thread.Sleep(100 - time_gap);
                                    }
                                    else if (speed_flag == PlayerSpeed.Normal)
                                    {
                                        if (time_gap < 50)
                                            Thread.Sleep(50 - time_gap);
                                    }

                                }
                                else
                                    watch.Stop();
                                Marshal.FreeHGlobal(pDataIn);
                                // While counting is still running total_frames is 0, so this clamp
                                // keeps all_frames and label7 at 0 until the count is known.
                                if (all_frames >= total_frames)
                                    all_frames = total_frames;
                                //更新进度条部分
                                 
                                //等于0代表用户拖动进度条；总帧数统计完之前不能定位，这次拖动作废
                                if (move_flag == 0 && total_frames_flag != 1)
                                    move_flag = 1;
                                // A seek maps the bar value to a byte offset proportionally, then
                                // scans forward to a start code followed by an IDR slice (type 5),
                                // so decoding restarts on a frame that needs no earlier ones. With
                                // 1000 frames in an 8,000,000-byte file, value 250 starts the scan
                                // at byte 2,000,000; all_frames begins at 250 and gains one per
                                // start code passed.
                                if (move_flag == 0)
                                {
                                    move_flag = 1;
                                    k = 0;
                                    fs.Position = (long)(musicBar1.Value * fs.Length / total_frames);
                                    all_frames = (int)musicBar1.Value;
                                    while (true)
                                    {
                                        try
                                        {
                                            // The && chain stops reading at the first mismatch, so
                                            // 00 00 12 consumes three bytes before the next test.
                                            if (br.ReadByte() == 0 && br.ReadByte() == 0 && br.ReadByte() == 0 && br.ReadByte() == 1)
                                            {
                                                all_frames++;
                                                byte flag = br.ReadByte();
                                                if ((flag & 0x01f) == 0x05)
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteLog(ex);
                                            // ReadByte throws at the end of the stream; the
                                            // exception is logged and the scan stops.
                                            break;
                                        }
                                    }
                                    // On a found IDR the position is five bytes past the start of
                                    // the start code (four code bytes plus the NAL header).
                                    // Stepping back five makes the next unit begin at its start
                                    // code.
                                    fs.Seek(-5, SeekOrigin.Current);
                                }
                                // A MaxValue of 1 means the total is still being counted, so the
                                // bar stays at 0 until it is known.
                                if(musicBar1.MaxValue!=1)
                                {
                                    musicBar1.Value = all_frames;
                                }
                                else
                                {
                                    musicBar1.Value = 0;
                                }
                                
                                try
                                {
                                    InvokeOnUiThread(delegate { label7.Text = all_frames + "/" + total_frames; });
                                }
                                catch (Exception ex)
                                {
                                    WriteLog(ex);
                                    return 0;
                                }
                                // Set to -1 so that the k++ below puts the first byte of the next
                                // unit at index 0.
                                k = -1;

                            }
                        }
                    }
                }
                k++;
            }
            // At the end of the file the picture is cleared, the controls and speed are reset, and
            // the big play label is shown again.
            InvokeOnUiThread(delegate
            {
                pictureBox1.Image = null;
                musicBar1.Value = 0;
                LabelInit();
                label4.Visible = true;
                label5.Text = "0:0:0/0:0:0";
                label7.Text = "0/0";
            });
            return 1;


        }


        //所有帧的位置，大小，时间戳存成map
        public void map_gettotalframe()
        {
            // Counts map records. It reads the header from fs_count's current position, seeks to
            // the header's m_av_map_seek_idx, then reads one record length at a time until the
            // end. A trailing partial record is counted too: a map starting at 1000 in a 1100-byte
            // file with 32-byte records gives 4.
            total_frames = 0;
            BinaryReader br = new BinaryReader(fs_count);
            sdk_ffmpeg.st_save_file_header st_file_header = new sdk_ffmpeg.st_save_file_header();
            sdk_ffmpeg.st_fsav_av_map_sector st_av_map_sec = new sdk_ffmpeg.st_fsav_av_map_sector();
            byte[] temp = new byte[Marshal.SizeOf(st_file_header) + 10];
            IntPtr Ptr_fileheader = Marshal.AllocHGlobal(Marshal.SizeOf(st_file_header));
            IntPtr Ptr_mapsector = Marshal.AllocHGlobal(Marshal.SizeOf(st_av_map_sec));
            br.Read(temp, 0, Marshal.SizeOf(st_file_header));
            Marshal.Copy(temp, 0, Ptr_fileheader, Marshal.SizeOf(st_file_header));
            st_file_header = (sdk_ffmpeg.st_save_file_header)Marshal.PtrToStructure(Ptr_fileheader, typeof(sdk_ffmpeg.st_save_file_header));
            uint start_position = st_file_header.m_av_map_seek_idx;
            int length = Marshal.SizeOf(st_av_map_sec);
            fs_count.Seek(start_position, SeekOrigin.Begin);
            while (fs_count.Position < fs_count.Length)
            {
                br.Read(temp, 0, length);
                total_frames++;
            }

        }
        public void notstand_map(FileStream fs_temp)
        {
            // Plays a container whose header declares the full map. The header is read, every map
            // record is loaded into VideoMapSector, then each record's frame is read at its own
            // position, decoded and paced by the RTP timestamps.
            fs_temp.Seek(0, SeekOrigin.Begin);
            BinaryReader br = new BinaryReader(fs_temp);
            sdk_ffmpeg.st_save_file_header st_file_header = new sdk_ffmpeg.st_save_file_header();
            sdk_ffmpeg.st_fsav_av_map_sector st_av_map_sec = new sdk_ffmpeg.st_fsav_av_map_sector();
            byte[] temp = new byte[Marshal.SizeOf(st_file_header) + 10];
            IntPtr Ptr_fileheader = Marshal.AllocHGlobal(Marshal.SizeOf(st_file_header));
            IntPtr Ptr_mapsector = Marshal.AllocHGlobal(Marshal.SizeOf(st_av_map_sec));
            br.Read(temp, 0, Marshal.SizeOf(st_file_header));
            Marshal.Copy(temp, 0, Ptr_fileheader, Marshal.SizeOf(st_file_header));
            st_file_header = (sdk_ffmpeg.st_save_file_header)Marshal.PtrToStructure(Ptr_fileheader, typeof(sdk_ffmpeg.st_save_file_header));
            Marshal.FreeHGlobal(Ptr_fileheader);
            uint start_position = st_file_header.m_av_map_seek_idx;
            int length = Marshal.SizeOf(st_av_map_sec);
            fs_temp.Seek(start_position, SeekOrigin.Begin);
            // The count is capped at the records actually present after the map start, and
            // Math.Min stops a map start past the end of the file from giving a negative count. A
            // 10,000-byte file with the map at 9,000 and 40-byte records holds 25 records, so a
            // header claiming 30 yields 25.
            long map_entries = (fs_temp.Length - Math.Min(start_position, fs_temp.Length)) / length;
            if (total_frames < 0 || total_frames > map_entries)
                total_frames = (int)map_entries;
            sdk_ffmpeg.st_fsav_av_map_sector[] VideoMapSector = new sdk_ffmpeg.st_fsav_av_map_sector[total_frames];
            int video_count = 0;
            // The header timestamps are treated as milliseconds and formatted without padding.
            // 3,725,000 ms is 3725 s, giving 5 s and 62 min, then 1 h 2 min, shown as 1:2:5.
            ulong total_time = (st_file_header.m_end_timestp - st_file_header.m_start_timestp);
            total_time = total_time / 1000;
            int sec_m = (int)(total_time % 60);
            int min = (int)(total_time / 60);
            int hour = min / 60;
            min = min - hour * 60;
            if (min < 0)
                min = 0;
            // Any drag made before playback starts is discarded.
            move_flag = 1;
            string str_totalTime = hour + ":" + min + ":" + sec_m;
            while (video_count < VideoMapSector.Length)
            {
                br.Read(temp, 0, length);
                Marshal.Copy(temp, 0, Ptr_mapsector, length);
                st_av_map_sec = (sdk_ffmpeg.st_fsav_av_map_sector)Marshal.PtrToStructure(Ptr_mapsector, typeof(sdk_ffmpeg.st_fsav_av_map_sector));
                VideoMapSector[video_count] = st_av_map_sec;
                video_count++;
            }
            Marshal.FreeHGlobal(Ptr_mapsector);

            Int64 X264_Decoder_Handle = sdk_ffmpeg.X264Decoder_Init();
            int index = 0;
            musicBar1.MaxValue = total_frames;
            double timespan = 0;     //每一帧的时间差
            while (index < VideoMapSector.Length)
            {
                uint first_time = VideoMapSector[index].m_av_rtp_time_stamp;
                uint second_time = 0;
                // Display time is the RTP gap to the next record divided by 90, the ticks per
                // millisecond of the 90 kHz video clock, so a gap of 3600 gives 40 ms. The last
                // record has both times 0, so its frame is decoded but neither paced nor counted.
                // A next timestamp smaller than this one turns negative after the int cast, with
                // the same result.
                if (index + 1 != VideoMapSector.Length)
                {
                    second_time = VideoMapSector[index + 1].m_av_rtp_time_stamp;
                    
                }
                else
                    first_time = 0;
                int display_time = (int)(second_time - first_time) / 90;
                // DelayTime is this frame's deadline in milliseconds since 1970: now, plus the
                // display time, minus timespan, the amount the previous frame overran its
                // deadline. A 40 ms frame after a 5 ms overrun is due 35 ms from now.
                double DelayTime = System.DateTime.Now.Subtract(System.DateTime.Parse("1970-1-1")).TotalMilliseconds;
                DelayTime = DelayTime + display_time - timespan;
                // Records smaller than one map record or larger than the file are skipped without
                // decoding.
                if (VideoMapSector[index].m_av_size < length || VideoMapSector[index].m_av_size > fs_temp.Length)
                { }
                else
                {
                    // Each frame's bytes begin with a record-sized header at m_av_position.
                    // Skipping length bytes reaches the payload of m_av_size − length bytes.
                    fs_temp.Seek(VideoMapSector[index].m_av_position, SeekOrigin.Begin);
                    fs_temp.Seek(length, SeekOrigin.Current);
                    temp = new byte[VideoMapSector[index].m_av_size];
                    int subsize = (int)(VideoMapSector[index].m_av_size - length);
                    br.Read(temp, 0, subsize);
                    IntPtr pDataIn = Marshal.AllocHGlobal((int)VideoMapSector[index].m_av_size);
                    Marshal.Copy(temp, 0, pDataIn, subsize);
                    //取出当前帧的时间
                    int nWidth = 0;
                    int nHeight = 0;
                    // Playing time is measured from the header's start time and formatted the same
                    // way as the total.
                    ulong play_time = (VideoMapSector[index].m_av_time_stamp - st_file_header.m_start_timestp);
                    play_time = play_time / 1000;
                    int play_sec = (int)(play_time % 60);
                    int play_min = (int)(play_time / 60);
                    int play_hour = play_min / 60;
                    play_min = play_min - play_hour * 60;
                    if (play_min < 0)
                        play_min = 0;
                    string str_playTime = play_hour + ":" + play_min + ":" + play_sec;
                    try
                    {
                        InvokeOnUiThread(delegate
                        {
                            label5.Text = str_playTime + "/" + str_totalTime;
                            // In fullscreen (screen_flag 0) the time sits flush right; otherwise
                            // it sits 20 px in, matching fullscreen() and Form_Resize.
                            if (screen_flag == 0)
                                label5.Location = new Point(this.Width - label5.Width, label5.Location.Y);
                            else
                                label5.Location = new Point(this.Width - label5.Width - 20, label5.Location.Y);
                        });
                    }
                    catch (Win32Exception ex)
                    {
                        WriteLog(ex);
                    }

                    int frame_number = X264Decoder_Decode(X264_Decoder_Handle, pDataIn, (uint)subsize, ref nWidth, ref nHeight);
                    
                    // Frames that failed to decode or have no positive display time are neither
                    // counted nor paced.
                    if (frame_number < 0 || display_time <= 0)
                    {
                        Marshal.FreeHGlobal(pDataIn);
                    }
                    else
                    {
                        try
                        {
                            // label7 shows the zero-based map index of this frame.
                            InvokeOnUiThread(delegate { label7.Text = index + "/" + total_frames; });
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex);
                        }

                        // The bar is moved only when no seek is pending, so the user's drag value
                        // survives until the seek below reads it.
                        if (move_flag == 1)
                            musicBar1.Value = index;


                        Marshal.FreeHGlobal(pDataIn);
                        //延迟80ms解码
                        if (speed_flag == PlayerSpeed.Slow)
                        {
                            Thread.Sleep(80);
                        }
                        else if (speed_flag == PlayerSpeed.Normal)
                        {
                            double current = 0;
                            while (current < DelayTime)
                            {
                                current = System.DateTime.Now.Subtract(System.DateTime.Parse("1970-1-1")).TotalMilliseconds;
                                Thread.Sleep(1);
                            }
                        }
                        //拖动进度条时，判断帧头
                        if (move_flag == 0)
                        {
                            // The bar value is scaled to a map index, so value 300 with MaxValue
                            // 1200 and 600 records gives index 150. From there each record's
                            // payload is checked for a start code with an IDR slice, and any other
                            // record moves the search on to the next one.
                            index = (int)(musicBar1.Value * VideoMapSector.Length / musicBar1.MaxValue);
                            move_flag = 1;
                            try
                            {
                                fs_temp.Seek(VideoMapSector[index].m_av_position, SeekOrigin.Begin);
                                while (true)
                                {
                                    fs_temp.Seek(length, SeekOrigin.Current);
                                    if (br.ReadByte() == 0 && br.ReadByte() == 0 && br.ReadByte() == 0 && br.ReadByte() == 1)
                                    {
                                        if ((br.ReadByte() & 0x01f) == 0x05)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            index++;
                                            fs_temp.Seek(VideoMapSector[index].m_av_position, SeekOrigin.Begin);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog(ex);
                            }
                            // One less than the found record, because the index++ at the bottom of
                            // the loop brings it back; playback thus resumes on the IDR record.
                            index = index - 1;
                        }
                        // The overrun past this frame's deadline, carried into the next deadline.
                        // It is clamped at 0 so that a frame finishing early does not lengthen the
                        // next wait.
                        timespan = System.DateTime.Now.Subtract(System.DateTime.Parse("1970-1-1")).TotalMilliseconds - DelayTime;
                        if (timespan < 0)
                            timespan = 0;
                    }

                }
                index++;
            }
            InvokeOnUiThread(delegate
            {
                pictureBox1.Image = null;
                musicBar1.Value = 0;
                LabelInit();
                label4.Visible = true;
                label5.Text = "0:0:0/0:0:0";
                label7.Text = "0/0";
            });

        }
        public int notstandard_h264(FileStream fs)
        {


            BinaryReader br = new BinaryReader(fs);
            byte[] temp;
            sdk_ffmpeg.st_save_file_header st_file_header = new sdk_ffmpeg.st_save_file_header();
            sdk_ffmpeg.st_fsav_av_map_sector st_av_map_sec = new sdk_ffmpeg.st_fsav_av_map_sector();
            IntPtr Ptr_fileheader = Marshal.AllocHGlobal(Marshal.SizeOf(st_file_header));
            IntPtr Ptr_mapsector = Marshal.AllocHGlobal(Marshal.SizeOf(st_av_map_sec));
            temp = new byte[Marshal.SizeOf(st_file_header) + 10];
            br.Read(temp, 0, Marshal.SizeOf(st_file_header));
            //PX4为64位，32位长度为16，再加10纠错
            Marshal.Copy(temp, 0, Ptr_fileheader, Marshal.SizeOf(st_file_header));
            st_file_header = (sdk_ffmpeg.st_save_file_header)Marshal.PtrToStructure(Ptr_fileheader, typeof(sdk_ffmpeg.st_save_file_header));
            Marshal.FreeHGlobal(Ptr_fileheader);
            uint on_ok = st_file_header.m_on_ok;
            InvokeOnUiThread(delegate { label8.Text = on_ok.ToString(); });
            uint av_all_size = st_file_header.m_av_map_all_szie;
            
            if (on_ok == 1)//文件关闭后有总大小
            {
                int sizeofsec = Marshal.SizeOf(st_av_map_sec);
                // The total comes from the map size, e.g. 4000 bytes of 40-byte records is 100
                // frames; notstand_map then caps it at the records really present.
                total_frames = (int)(av_all_size / sizeofsec);
                // Freed here because notstand_map allocates its own buffers; it also seeks back to
                // offset 0 itself.
                Marshal.FreeHGlobal(Ptr_mapsector);
                notstand_map(fs);
                return 0;

            }
            else
            {
                // Without a usable map, the file is walked in order as pairs of map record and
                // payload, while getallframes counts the frame total in parallel.
                ulong total_time = (st_file_header.m_end_timestp - st_file_header.m_start_timestp);
                total_time = total_time / 1000;
                int sec_m = (int)(total_time % 60);
                int min = (int)(total_time / 60);
                int hour = min / 60;
                min = min - hour * 60;
                if (min < 0)
                    min = 0;
                Int64 X264_Decoder_Handle = sdk_ffmpeg.X264Decoder_Init();
                int nWidth = 0;
                int nHeight = 0;
                int all_frames = 0;
                string str_totalTime = hour+":"+min+":"+sec_m;
                int end_flag = 0;
                total_frames = 0;
                total_frames_flag = 0;
                // MaxValue 1 marks the total as unknown until gettotal_frames replaces it.
                musicBar1.MaxValue = 1;
                getallframes = new Thread(gettotal_frames);
                getallframes.IsBackground = true;
                getallframes.Start();
                int length = Marshal.SizeOf(typeof(sdk_ffmpeg.st_fsav_av_map_sector));
                // The loop stops av_all_size bytes before the end, where the map occupies the
                // file.
                while (fs.Position < fs.Length - av_all_size)
                {
                    Stopwatch watch = new Stopwatch();
                    watch.Start();
                    //总帧数统计完之前或拖到 0 处的拖动不定位（见下面的定位）：作废，记录头照常读
                    if (move_flag == 0 && (total_frames_flag != 1 || musicBar1.Value <= 0))
                        move_flag = 1;
                    try
                    {
                        // With a seek pending the record header is not read here, since the seek
                        // block below moves the position anyway.
                        if (move_flag != 0)
                        {
                            temp = new byte[length + 10];
                            br.Read(temp, 0, length);
                            Marshal.Copy(temp, 0, Ptr_mapsector, length);
                            st_av_map_sec = (sdk_ffmpeg.st_fsav_av_map_sector)Marshal.PtrToStructure(Ptr_mapsector, typeof(sdk_ffmpeg.st_fsav_av_map_sector));
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                        break;
                    }
                    if (end_flag == 0 && move_flag != 0)
                    {
                        //显示时间
                        ulong play_time = (st_av_map_sec.m_av_time_stamp - st_file_header.m_start_timestp);
                        play_time = play_time / 1000;
                        int play_sec = (int)(play_time % 60);
                        int play_min = (int)(play_time / 60);
                        int play_hour = play_min / 60;
                        play_min = play_min - play_hour * 60;
                        if (play_min < 0)
                            play_min = 0;
                        string str_playTime = play_hour + ":" + play_min + ":" + play_sec;
                        try
                        {
                            InvokeOnUiThread(delegate
                            {
                                label5.Text = str_playTime + "/" + str_totalTime;
                                if (screen_flag == 0)
                                    label5.Location = new Point(this.Width - label5.Width, label5.Location.Y);
                                else
                                    label5.Location = new Point(this.Width - label5.Width - 20, label5.Location.Y);
                            });
                        }
                        catch (Win32Exception ex)
                        {
                            WriteLog(ex);
                        }
                        // Play ends when the record's whole-second time equals the header's total:
                        // 3,600,400 ms and 3,600,100 ms both floor to 3600 s and match.
                        if (total_time == play_time)
                        {
                            end_flag = 1;
                            break;
                        }
                    }
                     

                    //176为视频帧
                    if (st_av_map_sec.m_av_flag == 176)
                    {
                        // The payload is the record's m_av_size minus the record header already
                        // read.
                        int subsize = (int)st_av_map_sec.m_av_size - length;
                        try
                        {
                            // The size is checked against what is left of the file before
                            // allocating; a negative or oversized value is logged and ends
                            // playback.
                            if (subsize < 0 || subsize > fs.Length - fs.Position)
                                throw new InvalidDataException("帧大小超出文件范围: " + st_av_map_sec.m_av_size);
                            temp = new byte[subsize + 10];
                            br.Read(temp, 0, subsize);
                        }
                        catch (Exception ex)
                        {
                            WriteLog(ex);
                            break;
                        }
                        IntPtr pDataIn = Marshal.AllocHGlobal(subsize);
                        Marshal.Copy(temp, 0, pDataIn, subsize);
                        if (X264Decoder_Decode(X264_Decoder_Handle, pDataIn, (uint)subsize, ref nWidth, ref nHeight) > 0)
                        {
                            all_frames++;
                            watch.Stop();
                            int time_gap = (int)watch.ElapsedMilliseconds;
                            // This layout is paced at 40 ms per frame at Normal and 80 ms at Slow,
                            // again counting the decode time; Fast does not wait.
                            if (speed_flag == PlayerSpeed.Slow)
                            {
                                if (time_gap < 80)
                                    Thread.Sleep(80 - time_gap);
                            }
                            else if (speed_flag == PlayerSpeed.Normal)
                            {
                                if (time_gap < 40)
                                    Thread.Sleep(40 - time_gap);
                            }

                        }
                        else
                            watch.Stop();
                        Marshal.FreeHGlobal(pDataIn);
                    }
                    if (move_flag == 0&&total_frames_flag==1&&musicBar1.Value>0)
                    {
                        // Uses the same proportional mapping as standard_h264, then scans byte by
                        // byte for 0x01. Each hit is confirmed by rereading the four bytes ending
                        // at it, so a run like 00 00 00 00 01 still matches on its last four
                        // bytes.
                        fs.Position = (long)(musicBar1.Value * fs.Length / total_frames);

                        all_frames = (int)musicBar1.Value;
                        while (true)
                        {
                            try
                            {
                                byte flag = br.ReadByte();
                                if (flag == 0x01)
                                {
                                    // before is just past the 0x01; restoring it after a miss
                                    // resumes the scan at the next byte.
                                    long before = fs.Position;
                                    fs.Seek(-4, SeekOrigin.Current);
                                    if (br.ReadByte() == 0 && br.ReadByte() == 0 && br.ReadByte() == 0 && br.ReadByte() == 1)
                                    {
                                        all_frames++;
                                        byte nal_header = br.ReadByte();
                                        if ((nal_header & 0x01f) == 0x05)
                                            break;
                                    }
                                    fs.Position = before;

                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog(ex);
                                break;
                            }
                        }
                        // Steps back over the NAL header byte, the start code and one record
                        // length. The next pass then reads the record header taken to sit directly
                        // before this IDR payload.
                        fs.Seek(-5-length, SeekOrigin.Current);
                        move_flag = 1;
                    }
                    else
                    {
                        move_flag = 1;//不能定位的拖动作废
                        // As in standard_h264, a MaxValue of 1 means the total is not yet counted,
                        // so the bar stays at 0.
                        if (musicBar1.MaxValue != 1)
                        {
                            musicBar1.Value = all_frames;
                        }
                        else
                        {
                            musicBar1.Value = 0;
                        }
                        //显示帧的数量
                        InvokeOnUiThread(delegate { label7.Text = all_frames + "/" + total_frames; });
                        GC.Collect();
                    }
                }
                InvokeOnUiThread(delegate
                {
                    pictureBox1.Image = null;
                    musicBar1.Value = 0;
                    LabelInit();
                    label4.Visible = true;
                    label5.Text = "0:0:0/0:0:0";
                    label7.Text = "0/0";
                });
                // Ptr_mapsector is freed only after the loop, since every record header passes
                // through it.
                Marshal.FreeHGlobal(Ptr_mapsector);
                return 1;

            }

        }

        #endregion

            #region 界面初始化
            //界面初始化
            private void LabelInit()
        {
            // Restores the three button images and sets the speed back to Normal. It runs at the
            // end of playback, on resume from pause and on closing a file, so resuming cancels
            // fast or slow play.
            label6.Image = WindowsFormsApplication1.Properties.Resources.playon;
            label5_5.Image = WindowsFormsApplication1.Properties.Resources.fast;
            label3.Image = WindowsFormsApplication1.Properties.Resources.slow;
            speed_flag = PlayerSpeed.Normal;
        }
        #endregion

        #region 写日志

        /// <summary>
        /// Draws the large play image at 140 × 140 at (X, Y) straight onto the picture box surface;
        /// such drawing is not kept and disappears at the next repaint.
        /// </summary>
        private void DrawImage(int X, int Y)
        {

            Bitmap image = WindowsFormsApplication1.Properties.Resources.bigplay1;
            try
            {
                //创建Graphics对象
                Graphics gpic = pictureBox1.CreateGraphics();
                gpic.DrawImage(image, X, Y, 140, 140);
                gpic.Dispose();
                image.Dispose();
            }
            catch (Exception ex)
            {
                WriteLog(ex);
            }
        }
        public string GetExceptionMsg(Exception ex, string backStr)
        {
            // Builds one log block: the exception's type, message, stack and method when ex is
            // given, otherwise backStr as the unhandled-exception text.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("****************************异常文本****************************");
            sb.AppendLine("【出现时间】：" + DateTime.Now.ToString());
            if (ex != null)
            {
                sb.AppendLine("【异常类型】：" + ex.GetType().Name);
                sb.AppendLine("【异常信息】：" + ex.Message);
                sb.AppendLine("【堆栈调用】：" + ex.StackTrace);
                sb.AppendLine("【异常方法】：" + ex.TargetSite);
            }
            else
            {
                sb.AppendLine("【未处理异常】：" + backStr);
            }
            sb.AppendLine("***************************************************************");
            return sb.ToString();
        }

        public void WriteLog(Exception ex)
        {
            // Appends to ErrorDialog.txt in the process's current directory, which need not be the
            // program's folder; the file is opened and closed on each call.
            string logFilePath = Directory.GetCurrentDirectory() + @"\ErrorDialog.txt";
            StreamWriter sw = new StreamWriter(logFilePath, true);
            sw.WriteLine(GetExceptionMsg(ex, String.Empty));
            sw.Flush();
            sw.Close();
        }
        public void WriteLog(string data)
        {
            // Writes to the same file as above, with the raw text instead of an exception block.
            string logFilePath = Directory.GetCurrentDirectory() + @"\ErrorDialog.txt";
            StreamWriter sw = new StreamWriter(logFilePath, true);
            sw.WriteLine(data);
            sw.Flush();
            sw.Close();
        }

        #endregion

        #region 解码

        /// <summary>
        /// Decodes one buffer. dwHandle points to a native decoder struct, and a managed copy of it
        /// supplies the codec context, the frame and a packet. The packet is marshalled to
        /// unmanaged memory and fed to avcodec_decode_video2 until it is consumed, and each decoded
        /// picture is converted to BGR and stretched onto pictureBox1. Returns the picture's
        /// coded_picture_number; 0 when none was produced or an exception was logged; -1 for a
        /// non-positive handle; -2 for a decode error, bad size or failed conversion.
        /// </summary>
        public int X264Decoder_Decode(Int64 dwHandle, IntPtr pDataIn, uint nSize, ref int nWidth, ref int nHeight)
        {
            if (dwHandle <= 0)
                return -1;
            IntPtr pHandle = (IntPtr)dwHandle;
            sdk_ffmpeg.X264_Decoder_Handle pX264_Decoder_Handle = (sdk_ffmpeg.X264_Decoder_Handle)Marshal.PtrToStructure(pHandle, typeof(sdk_ffmpeg.X264_Decoder_Handle));
            sdk_ffmpeg.av_init_packet(ref pX264_Decoder_Handle.avpkt);
            pX264_Decoder_Handle.avpkt.data = pDataIn;
            pX264_Decoder_Handle.avpkt.size = nSize;
            IntPtr pPkt = Marshal.AllocHGlobal(Marshal.SizeOf(pX264_Decoder_Handle.avpkt));
            Marshal.StructureToPtr(pX264_Decoder_Handle.avpkt, pPkt, false);
            int frame_number = 0;
            // After each call the packet's data pointer moves forward and its size shrinks by the
            // consumed bytes. A 5000-byte unit consumed in one call of 5000 leaves size 0 and ends
            // the loop.
            while (pX264_Decoder_Handle.avpkt.size > 0)
            {
                try
                {
                    //加以异常处理，解码过程偶尔会有异常发生
                    pX264_Decoder_Handle.comsumedSize = sdk_ffmpeg.avcodec_decode_video2(pX264_Decoder_Handle.c, pX264_Decoder_Handle.picture, ref pX264_Decoder_Handle.got_picture, pPkt);
                }
                catch (Exception ex)
                {
                    WriteLog(ex);
                    Marshal.FreeHGlobal(pPkt);
                    return 0;
                }

                if (pX264_Decoder_Handle.comsumedSize < 0)
                {
                    Marshal.FreeHGlobal(pPkt);
                    return -2;
                }

                if (pX264_Decoder_Handle.got_picture != 0)
                {
                    #region 解码1帧
                    sdk_ffmpeg pparser = new sdk_ffmpeg();
                    sdk_ffmpeg.AVFrame structAVFrame = (sdk_ffmpeg.AVFrame)Marshal.PtrToStructure(pX264_Decoder_Handle.picture, typeof(sdk_ffmpeg.AVFrame));
                    // Callers test the sign of the result; standard_h264 and notstandard_h264
                    // count a frame only when it is above 0.
                    frame_number = structAVFrame.coded_picture_number;//记录帧的数量
                    nWidth = structAVFrame.width;
                    nHeight = structAVFrame.height;
                    if (nWidth <= 0 || nHeight <= 0)
                    {
                        Marshal.FreeHGlobal(pPkt);
                        return -2;
                    }
                    // Planes are sized for at least 1280 × 720 plus 1024 spare bytes. 1920 × 1080
                    // gives a Y buffer of 2,074,624 bytes and U and V buffers of 519,424 each.
                    int planeY = Math.Max(1280 * 720, nWidth * nHeight);
                    byte[] tempY = new byte[planeY + 1024];
                    byte[] tempU = new byte[planeY / 4 + 1024];
                    byte[] tempV = new byte[planeY / 4 + 1024];
                    #region 平滑构造YUV数据
                    // Y is copied at full size and U and V at half width and height, the 4:2:0
                    // layout of the decoded picture.
                    pparser.pgm_save2(structAVFrame.data[0], structAVFrame.linesize[0], nWidth, nHeight, tempY);
                    pparser.pgm_save2(structAVFrame.data[1], structAVFrame.linesize[1], nWidth / 2, nHeight / 2, tempU);
                    pparser.pgm_save2(structAVFrame.data[2], structAVFrame.linesize[2], nWidth / 2, nHeight / 2, tempV);

                    // Y, then U, then V are packed back to back into one block of width × height ×
                    // 3 / 2 bytes, then copied into bufyuv. 640 × 480 gives 307,200 + 76,800 +
                    // 76,800 = 460,800 bytes.
                    IntPtr up = Marshal.AllocHGlobal(nWidth * nHeight * 3 / 2);
                    IntPtr temp_s = up;
                    Marshal.Copy(tempY, 0, up, nWidth * nHeight);
                    long temp = (long)up;
                    temp += nWidth * nHeight;
                    up = (IntPtr)temp;

                    Marshal.Copy(tempU, 0, up, nWidth * nHeight / 4);
                    temp = (long)up;
                    temp += nWidth * nHeight / 4;
                    up = (IntPtr)temp;
                    Marshal.Copy(tempV, 0, up, nWidth * nHeight / 4);

                    //平滑的YUV数据流
                    byte[] bufyuv = new byte[nWidth * nHeight * 3 / 2];
                    Marshal.Copy(temp_s, bufyuv, 0, nWidth * nHeight * 3 / 2);
                    //RGB数据流
                    byte[] bufBmp = new byte[nWidth * nHeight * 3];
                    bool flag = sdk_ffmpeg.YV12ToBGR24_FFmpeg(bufyuv, bufBmp, nWidth, nHeight);
                    #endregion

                    if (!flag)
                    {
                        Marshal.FreeHGlobal(pPkt);
                        return -2;
                    }

                    // Pinning keeps Scan0 pointing at bufBmp while the Bitmap wraps that memory.
                    GCHandle hObject = GCHandle.Alloc(bufBmp, GCHandleType.Pinned);
                    IntPtr Scan0 = hObject.AddrOfPinnedObject();
                    Bitmap btmp = new Bitmap(nWidth, nHeight, nWidth * 3, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Scan0);
                    Graphics graphics = null, g = null;
                    IntPtr dc = IntPtr.Zero, dc1 = IntPtr.Zero;

                    try
                    {
                        #region 反射贴图

                        //libgdiplus 6.1 在 Graphics.FromImage 之后复制 24 位位图会崩溃，先取 HBITMAP
                        IntPtr Bmp1 = btmp.GetHbitmap();
                        graphics = Graphics.FromImage(btmp);
                        // The frame is blitted from a memory DC holding the HBITMAP onto the
                        // picture box's DC, scaled to the box with halftone stretching; 0xCC0020
                        // is the SRCCOPY raster operation. pictureBox1.Image is never set, so the
                        // picture lives only on the screen surface.
                        g = pictureBox1.CreateGraphics();
                        dc1 = g.GetHdc();
                        IntPtr TempDC = NativeMethods.CreateCompatibleDC(dc1);
                        IntPtr oldBmp1 = NativeMethods.SelectObject(TempDC, IntPtr.Zero);

                        dc = graphics.GetHdc();
                        IntPtr TempDC1 = NativeMethods.CreateCompatibleDC(dc);
                        IntPtr oldBmp = NativeMethods.SelectObject(TempDC1, Bmp1);
                        sdk_ffmpeg.SetStretchBltMode(dc1, (int)EnumStretchMode.STRETCH_HALFTONE);
                        NativeMethods.StretchBlt(dc1, 0, 0, pictureBox1.Width, pictureBox1.Height, TempDC1, 0, 0, btmp.Width, btmp.Height, 0xCC0020);

                        NativeMethods.SelectObject(TempDC, oldBmp1);
                        NativeMethods.SelectObject(TempDC1, oldBmp);
                        NativeMethods.DeleteDC(TempDC);
                        NativeMethods.DeleteDC(TempDC1);
                        // The HBITMAP from GetHbitmap is a GDI object owned by the caller, so it
                        // is deleted once blitted.
                        NativeMethods.DeleteObject(Bmp1);
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex);
                        Marshal.FreeHGlobal(pPkt);
                        return 0;
                    }
                    finally
                    {
                        //中止播放线程可能落在 GetHdc 与 ReleaseHdc 之间，Mono 终结仍持有 DC 的 Graphics 时会使程序崩溃，所以在这里释放
                        if (dc1 != IntPtr.Zero) g.ReleaseHdc();
                        if (dc != IntPtr.Zero) graphics.ReleaseHdc();
                        if (g != null) g.Dispose();
                        if (graphics != null) graphics.Dispose();
                        hObject.Free();
                        Marshal.FreeHGlobal(temp_s);
                        bufBmp = null;
                        bufyuv = null;
                        tempV = null;
                        tempU = null;
                        tempY = null;
                        GC.Collect();//手动强制垃圾回收
                        btmp.Dispose();

                    }



                    #endregion
                }
                else
                {
                    nWidth = 0;
                    nHeight = 0;
                }


                // Advancing the packet and writing it back to pPkt lets the next call continue in
                // the same buffer.
                if (pX264_Decoder_Handle.avpkt.data != IntPtr.Zero)
                {
                    pX264_Decoder_Handle.avpkt.size -= (uint)pX264_Decoder_Handle.comsumedSize;
                    long temp = (long)pX264_Decoder_Handle.avpkt.data;
                    temp += pX264_Decoder_Handle.comsumedSize;
                    pX264_Decoder_Handle.avpkt.data = (IntPtr)temp;
                    Marshal.StructureToPtr(pX264_Decoder_Handle.avpkt, pPkt, false);
                }

            }
            Marshal.FreeHGlobal(pPkt);
            GC.Collect();
            return frame_number;


        }
        #endregion

        private void toolStripContainer1_ContentPanel_Load(object sender, EventArgs e)
        {

        }
        #region 界面功能区
        //初始化显示图片，读文件
        private void OpenFile(string path)
        {
            // Stops any running player before opening. A suspended thread is resumed first because
            // Abort on a suspended thread throws. Join then waits for it, so it no longer reads fs
            // when CloseStreams closes it. The new streams are assigned before the new thread
            // starts, because setImage reads fs at once.
            label4.Visible = false;
            if (setimage != null && setimage.IsAlive)
            {
                if (state_flag == PlayerState.Stop)
                {
                    setimage.Resume();
                    state_flag = PlayerState.Play;
                }
                setimage.Abort();
                setimage.Join();
            }
            CloseStreams();
            fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            fs_count = new FileStream(path, FileMode.Open, FileAccess.Read);
            setimage = new Thread(new ThreadStart(setImage));
            setimage.IsBackground = true;
            setimage.Start();
            musicBar1.Value = 0;
            // Playback starts immediately, so the button shows the pause image; state_flag is
            // already Play.
            label6.Image = WindowsFormsApplication1.Properties.Resources.pauseon;
        }
        //停下上一个文件的统计线程，关闭它的两个流
        private void CloseStreams()
        {
            // The counting thread is aborted and joined so it is not reading fs_count when that
            // stream closes. The fields still refer to the closed streams afterwards.
            if (getallframes != null && getallframes.IsAlive)
            {
                getallframes.Abort();
                getallframes.Join();
            }
            if (fs != null)
                fs.Close();
            if (fs_count != null)
                fs_count.Close();
        }
        private void 打开文件ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Only .h264 files are offered here, whereas drag and drop opens any file.
            dlg.Filter = "h264文件(*.h264*)|*.h264";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // This Abort is not joined; OpenFile finds the thread still alive, aborts it again
                // and waits for it.
                if (setimage != null && setimage.IsAlive)
                {
                    if (state_flag == PlayerState.Stop)
                    {
                        setimage.Resume();
                        state_flag = PlayerState.Play;
                    }
                    setimage.Abort();
                }

                FileInfo f = new FileInfo(dlg.FileName);
                string path = f.FullName;
                OpenFile(path);
            }
        }
        private void label6_Click(object sender, EventArgs e)
        {
            pictureBox_Click();
        }
        /// <summary>
        /// Toggles the playback thread between suspended and running, and does nothing when there
        /// is no live player. Resuming also calls LabelInit, which resets the speed to Normal.
        /// </summary>
        private void pictureBox_Click()
        {
            

            if (setimage != null && setimage.IsAlive)
            {
                if (state_flag == PlayerState.Play)
                {
                    setimage.Suspend();
                    label6.Image = WindowsFormsApplication1.Properties.Resources.playon;
                    state_flag = PlayerState.Stop;
                }
                else
                {
                    setimage.Resume();
                    LabelInit();
                    label6.Image = WindowsFormsApplication1.Properties.Resources.pauseon;
                    state_flag = PlayerState.Play;
                }
            }

        }

        /// <summary>
        /// Stop means paused: the playback thread is suspended, not ended.
        /// </summary>
        enum PlayerState
        {
            Play,//播放状态，显示暂停按钮
            Stop,//暂停状态，显示播放按钮
        }

        enum PlayerSpeed
        {
            Normal,//正常速度
            Fast,//快进
            Slow,//慢放
        }
        /// <summary>
        /// Every Resume in this form is called only while this is Stop, and each Suspend leaves it
        /// at Stop, so Resume is never aimed at a running thread.
        /// </summary>
        PlayerState state_flag = PlayerState.Play;
        /// <summary>
        /// The playback thread reads it on every frame, and the UI buttons and menu write it, so a
        /// change takes effect from the next frame.
        /// </summary>
        PlayerSpeed speed_flag = PlayerSpeed.Normal;



        //单击播放视频
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // A single click only starts the 200 ms timer1. A double click inside that time
            // disables the timer and goes fullscreen instead, so play or pause fires only for a
            // click not followed by a second one.
            timer1.Enabled = true;
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            pictureBox_Click();
            // Disabling after the first tick makes the timer one-shot.
            timer1.Enabled = false;
        }
        //计时器，单击双击问题
        private void timer2_Tick(object sender, EventArgs e)
        {
            time_flag = 0;
        }

        private void label4_Click(object sender, EventArgs e)
        {
            pictureBox_Click();
        }


        //双击全屏
        private void pictureBox1_DoubleClick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            fullscreen();
        }

        /// <summary>
        /// Toggles fullscreen, resuming a paused player first. Going full, it saves the bar
        /// position, restores the load-time MaximumSize, docks the picture to fill the form, and
        /// squeezes the bar into a 15 px strip at the bottom with label5 and label7 above it.
        /// Leaving restores the normal window, the anchors and the saved bar position. OnPaint is
        /// called directly to rebuild the rounded region for the new window state.
        /// </summary>
        private void fullscreen()
        {
            if (state_flag == PlayerState.Stop)
            {
                state_flag = PlayerState.Play;
                setimage.Resume();
            }
            if (screen_flag == 1)
            {
                bar_location = musicBar1.Location;
                this.MaximumSize = maxsize;
                this.WindowState = FormWindowState.Maximized;
                if (setimage != null && setimage.IsAlive)
                {
                    if (setimage.ThreadState != System.Threading.ThreadState.Suspended)
                    {
                        label6.Image = WindowsFormsApplication1.Properties.Resources.pauseon;
                    }
                }

                pictureBox1.Dock = DockStyle.Fill;
                pictureBox1.BringToFront();
                label4.BringToFront();
                label5.BringToFront();
                label7.BringToFront();
                musicBar1.BringToFront();
                // 15 px from the bottom; the play button is centred in that strip and the time
                // label sits just above it.
                musicBar1.Location = new Point(0, (this.Height - 15));
                musicBar1.PlayButton.Location = new Point(musicBar1.PlayButton.Location.X, (15 - musicBar1.PlayButton.Height) / 2);
                label5.Location = new Point(this.Width - label5.Width, this.Height - 15 - label5.Height);
                label7.Location = new Point(0, musicBar1.Location.Y - label7.Height);
                screen_flag = 0;
                OnPaint(new PaintEventArgs(this.CreateGraphics(), new Rectangle(new Point(0, 0), this.Size)));
            }
            else
            {
                this.WindowState = FormWindowState.Normal;
                pictureBox1.Dock = DockStyle.None;

                pictureBox1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;

                musicBar1.PlayButton.Location = new Point(musicBar1.PlayButton.Location.X, (musicBar1.Height - musicBar1.PlayButton.Height) / 2);

                musicBar1.Location = bar_location;

                if (setimage != null && setimage.IsAlive)
                {
                    if (setimage.ThreadState != System.Threading.ThreadState.Suspended)
                    {
                        label6.Image = WindowsFormsApplication1.Properties.Resources.pauseon;
                    }
                }
                screen_flag = 1;
                OnPaint(new PaintEventArgs(this.CreateGraphics(), new Rectangle(new Point(0, 0), this.Size)));
            }
        }

        private void PlaySlow()
        {
            // Slow and Fast share one field, so choosing slow cancels fast and puts its image back
            // to normal; a second press returns to Normal.
            if (speed_flag != PlayerSpeed.Slow)
            {
                speed_flag = PlayerSpeed.Slow;
                label5_5.Image = WindowsFormsApplication1.Properties.Resources.fast;
                label3.Image = WindowsFormsApplication1.Properties.Resources.slowon;
            }
            else
            {
                speed_flag = PlayerSpeed.Normal;
                label3.Image = WindowsFormsApplication1.Properties.Resources.slow;
            }
        }
        //慢放
        private void label3_Click(object sender, EventArgs e)
        {
            PlaySlow();
        }

        private void PlayFast()
        {
            // Mirrors PlaySlow: a second press returns to Normal; otherwise Fast replaces Slow and
            // both images are updated.
            if (speed_flag == PlayerSpeed.Fast)
            {
                speed_flag = PlayerSpeed.Normal;
                label5_5.Image = WindowsFormsApplication1.Properties.Resources.fast;
            }
            else
            {
                speed_flag = PlayerSpeed.Fast;
                label3.Image = WindowsFormsApplication1.Properties.Resources.slow;
                label5_5.Image = WindowsFormsApplication1.Properties.Resources.faston;
            }
        }

        //快进
        private void label5_5_Click(object sender, EventArgs e)
        {
            PlayFast();
        }

        private void 快进ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PlayFast();
        }

        private void 慢放ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PlaySlow();
        }

        private void 暂停ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            pictureBox_Click();
        }

        private void 关闭文件ToolStripMenuItem_Click(object sender, EventArgs e)
        {

            //带反射绘制白色背景图片
            if (!(setimage == null || !setimage.IsAlive))
            {
                // A running player is resumed if paused, then aborted and joined. The controls are
                // reset, and the background resource is blitted over the picture with the same GDI
                // sequence used for a decoded frame.
                if (state_flag == PlayerState.Stop)
                {
                    setimage.Resume();
                    state_flag = PlayerState.Play;
                }
                setimage.Abort();
                setimage.Join();
                LabelInit();
                musicBar1.Value = 0;
                label5.Text = "0:0:0/0:0:0";
                label7.Text = "0/0";
                Bitmap Bmp = WindowsFormsApplication1.Properties.Resources.background;
                Graphics graph = Graphics.FromImage(Bmp);

                Graphics g = pictureBox1.CreateGraphics();
                IntPtr dc1 = g.GetHdc();
                IntPtr TempDC = NativeMethods.CreateCompatibleDC(dc1);
                IntPtr oldBmp1 = NativeMethods.SelectObject(TempDC, IntPtr.Zero);


                IntPtr dc = graph.GetHdc();
                IntPtr TempDC1 = NativeMethods.CreateCompatibleDC(dc);
                IntPtr Bmp1 = Bmp.GetHbitmap();
                IntPtr oldBmp = NativeMethods.SelectObject(TempDC1, Bmp1);
                // Stretches the background over the whole box with SRCCOPY.
                NativeMethods.StretchBlt(dc1, 0, 0, pictureBox1.Width, pictureBox1.Height, TempDC1, 0, 0, Bmp.Width, Bmp.Height, 0xCC0020);
                NativeMethods.SelectObject(TempDC, oldBmp1);
                NativeMethods.SelectObject(TempDC1, oldBmp);
                NativeMethods.DeleteDC(TempDC);
                NativeMethods.DeleteDC(TempDC1);
                NativeMethods.DeleteObject(Bmp1);
                g.ReleaseHdc();
                graph.ReleaseHdc();

            }
            // The streams are closed even when no player was alive.
            CloseStreams();
            // label4 is centred using a fixed 250 × 190 size, so a 1024 × 576 box at Y 55 puts it
            // at (387, 248).
            this.label4.Location = new Point((this.pictureBox1.Width - 250) / 2, this.pictureBox1.Location.Y + (this.pictureBox1.Height - 190) / 2);
            this.label4.Visible = true;

        }

        private void 关于ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The About window is shown modeless, so playback continues behind it.
            About about = new About();
            about.Show();
        }

        private void label5_Click(object sender, EventArgs e)
        {
        }

        private void musicBar1_ValueChanged(PlayBarEX.MusicBar sender, double Value)
        {
            // Any value change counts as a seek request; the player picks it up on its next frame
            // and resets the flag.
            move_flag = 0;
        }
        #endregion

    }
}
