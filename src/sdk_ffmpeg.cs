/*
 * Binds FFmpeg's decoder, utility and scaler libraries and mirrors their structs by hand, so field
 * offsets must match the loaded libraries byte for byte. X264Decoder_Init opens an H.264 decoder
 * and returns the address of an unmanaged handle holding the context, a frame and a packet.
 * avcodec_decode_video2 takes that context and frame with a packet in unmanaged memory, sends it
 * and takes at most one frame back. YV12ToBGR24_FFmpeg turns a planar 4:2:0 buffer into BGR24, and
 * the last two structs describe the recording file: a header, then records, then an optional map.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsFormsApplication1
{
    //FFmpeg 5.1 解码接口（libavcodec 59, libavutil 57, libswscale 6），App.config 把 Windows 的 DLL 名映射到 Linux 的库
    public class sdk_ffmpeg
    {
        const string AVCODEC = "avcodec-59.dll";
        const string AVUTIL = "avutil-57.dll";
        const string SWSCALE = "swscale-6.dll";
        /// <summary>
        /// Plain int values of FFmpeg enums and flags, passed unchanged to the externs, so they
        /// must agree with the loaded libraries.
        /// </summary>
        const int AV_CODEC_ID_H264 = 27;
        const int AV_PIX_FMT_YUV420P = 0;
        const int AV_PIX_FMT_BGR24 = 3;
        const int SWS_BILINEAR = 2;
        /// <summary>
        /// Compared with the results of send and receive in avcodec_decode_video2.
        /// </summary>
        const int AVERROR_EAGAIN = -11;
        const int AVERROR_EOF = -541478725;
        const int AVCodecContext_frame_number = 368;    //offsetof(AVCodecContext, frame_number)，FFmpeg 5.1 x86_64

        /// <summary>
        /// Two ints like FFmpeg's own, so AVPacket and AVFrame keep their offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AVRational
        {
            public int num;
            public int den;
        }

        //与 FFmpeg 5.1 的 AVPacket 布局一致（104 字节），av_init_packet 会写整个结构
        [StructLayout(LayoutKind.Sequential)]
        public struct AVPacket
        {
            public IntPtr buf;
            public long pts;
            public long dts;
            public IntPtr data;
            /// <summary>
            /// avcodec_decode_video2 reads size from packet memory at its marshalled offset, so
            /// every field before it must keep its order and width.
            /// </summary>
            public uint size;
            public int stream_index;
            public int flags;
            public IntPtr side_data;
            public int side_data_elems;
            public long duration;
            public long pos;
            public IntPtr opaque;
            public IntPtr opaque_ref;
            public AVRational time_base;
        }

        //FFmpeg 5.1 的 AVFrame 的前半部分，到 coded_picture_number 为止
        [StructLayout(LayoutKind.Sequential)]
        public struct AVFrame
        {
            /// <summary>
            /// Eight-entry arrays as in FFmpeg, so width and all later fields land at the library's
            /// offsets; the struct serves only to read frames and find offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public IntPtr[] data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] linesize;
            public IntPtr extended_data;
            public int width;
            public int height;
            public int nb_samples;
            public int format;
            public int key_frame;
            public int pict_type;
            public AVRational sample_aspect_ratio;
            public long pts;
            public long pkt_dts;
            public AVRational time_base;
            public int coded_picture_number;
        }

        /// <summary>
        /// Init copies this into unmanaged memory; reading it back with PtrToStructure gives a
        /// managed copy whose changes stay in that copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct X264_Decoder_Handle
        {
            public IntPtr c;
            public IntPtr picture;
            public AVPacket avpkt;
            public int got_picture;
            public int comsumedSize;
        }

        [DllImport(AVCODEC)]
        static extern IntPtr avcodec_find_decoder(int id);
        [DllImport(AVCODEC)]
        static extern IntPtr avcodec_alloc_context3(IntPtr codec);
        [DllImport(AVCODEC)]
        static extern int avcodec_open2(IntPtr avctx, IntPtr codec, IntPtr options);
        [DllImport(AVCODEC)]
        static extern int avcodec_send_packet(IntPtr avctx, IntPtr avpkt);
        [DllImport(AVCODEC)]
        static extern int avcodec_receive_frame(IntPtr avctx, IntPtr frame);
        [DllImport(AVCODEC)]
        public static extern void av_init_packet(ref AVPacket pkt);
        [DllImport(AVUTIL)]
        static extern IntPtr av_frame_alloc();
        [DllImport(SWSCALE)]
        static extern IntPtr sws_getContext(int srcW, int srcH, int srcFormat, int dstW, int dstH, int dstFormat, int flags, IntPtr srcFilter, IntPtr dstFilter, IntPtr param);
        [DllImport(SWSCALE)]
        static extern int sws_scale(IntPtr c, IntPtr[] srcSlice, int[] srcStride, int srcSliceY, int srcSliceH, IntPtr[] dst, int[] dstStride);
        [DllImport(SWSCALE)]
        static extern void sws_freeContext(IntPtr c);
        [DllImport("gdi32.dll")]
        public static extern int SetStretchBltMode(IntPtr hdc, int nStretchMode);

        //打开 H.264 解码器，返回非托管内存中 X264_Decoder_Handle 的地址，失败返回 0
        public static Int64 X264Decoder_Init()
        {
            IntPtr codec = avcodec_find_decoder(AV_CODEC_ID_H264);
            if (codec == IntPtr.Zero)
                return 0;
            // Fields not set below start zeroed: avpkt, got_picture and comsumedSize.
            X264_Decoder_Handle handle = new X264_Decoder_Handle();
            handle.c = avcodec_alloc_context3(codec);
            if (handle.c == IntPtr.Zero || avcodec_open2(handle.c, codec, IntPtr.Zero) < 0)
                return 0;
            handle.picture = av_frame_alloc();
            // The handle is copied into HGlobal memory of its marshalled size, and that address,
            // cast to Int64, is the result.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(handle));
            Marshal.StructureToPtr(handle, p, false);
            return (Int64)p;
        }

        //FFmpeg 5 已没有 avcodec_decode_video2：用 send/receive 实现旧的约定，返回用掉的字节数或负的错误码
        public static int avcodec_decode_video2(IntPtr c, IntPtr picture, ref int got_picture, IntPtr avpkt)
        {
            got_picture = 0;
            // used starts as the packet's whole size, so a send that succeeds reports every byte
            // as consumed.
            int used = Marshal.ReadInt32(avpkt, (int)Marshal.OffsetOf(typeof(AVPacket), "size"));
            int ret = avcodec_send_packet(c, avpkt);
            if (ret == AVERROR_EAGAIN)
                used = 0;   //解码器里还有帧没取出，先取一帧，包下次再送
            else if (ret < 0)
                return ret;
            // Only one frame is taken per call; frames left in the decoder make the next send
            // return EAGAIN, which the branch above turns into 0 bytes used.
            ret = avcodec_receive_frame(c, picture);
            if (ret == 0)
            {
                got_picture = 1;
                //FFmpeg 5 的 H.264 解码器不再填 coded_picture_number（旧版从 0 起逐帧编号），用解码器已输出的帧数补上
                int numberOffset = (int)Marshal.OffsetOf(typeof(AVFrame), "coded_picture_number");
                // Example: after the decoder's third output frame its frame_number is 3, so 2 is
                // written, the old zero-based count; a frame that already has a nonzero number
                // keeps it.
                if (Marshal.ReadInt32(picture, numberOffset) == 0)
                    Marshal.WriteInt32(picture, numberOffset, Marshal.ReadInt32(c, AVCodecContext_frame_number) - 1);
            }
            else if (ret != AVERROR_EAGAIN && ret != AVERROR_EOF)
                return ret;
            return used;
        }

        //逐行拷贝一个平面，去掉行尾的对齐字节
        public void pgm_save2(IntPtr plane, int linesize, int width, int height, byte[] dst)
        {
            // Example: width 160, linesize 192, height 96: each row copies 160 bytes from plane +
            // i * 192 to dst at i * 160, dropping 32 padding bytes, so dst needs 15360 bytes.
            for (int i = 0; i < height; i++)
                Marshal.Copy(plane + i * linesize, dst, i * width, width);
        }

        //yuv 依次是 Y、U、V 三个平面（4:2:0），转成 BGR24
        public static bool YV12ToBGR24_FFmpeg(byte[] yuv, byte[] bgr, int width, int height)
        {
            // A new scaler context each call, same size in and out, so only the pixel format
            // changes; it is freed in finally.
            IntPtr ctx = sws_getContext(width, height, AV_PIX_FMT_YUV420P, width, height, AV_PIX_FMT_BGR24, SWS_BILINEAR, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (ctx == IntPtr.Zero)
                return false;
            // Pinning keeps the collector from moving both arrays while native code reads and
            // writes them.
            GCHandle hYuv = GCHandle.Alloc(yuv, GCHandleType.Pinned);
            GCHandle hBgr = GCHandle.Alloc(bgr, GCHandleType.Pinned);
            try
            {
                IntPtr y = hYuv.AddrOfPinnedObject();
                // Example for 16x8: Y is 128 bytes at 0, U starts at 128 and V at 160, each 32
                // bytes (8x4), 192 bytes in all.
                IntPtr[] src = { y, y + width * height, y + width * height * 5 / 4, IntPtr.Zero };
                int[] srcStride = { width, width / 2, width / 2, 0 };
                IntPtr[] dst = { hBgr.AddrOfPinnedObject(), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
                int[] dstStride = { width * 3, 0, 0, 0 };
                // sws_scale returns the number of output rows written; success only when all
                // height rows came out, into bgr of width * height * 3 bytes.
                return sws_scale(ctx, src, srcStride, 0, height, dst, dstStride) == height;
            }
            finally
            {
                hYuv.Free();
                hBgr.Free();
                sws_freeContext(ctx);
            }
        }

        //录像文件头，文件以 78 56 34 12 开始
        [StructLayout(LayoutKind.Sequential)]
        public struct st_save_file_header
        {
            public uint m_magic;                //0x12345678
            public uint m_on_ok;                //1：录像已正常关闭，文件末尾有 map
            public uint m_av_map_all_szie;      //map 的字节数
            public uint m_av_map_seek_idx;      //map 在文件中的位置
            public ulong m_start_timestp;       //毫秒
            public ulong m_end_timestp;         //毫秒
        }

        //每条记录的描述，记录 = 本结构 + 一个 NAL 单元；map 由这些结构组成
        [StructLayout(LayoutKind.Sequential)]
        public struct st_fsav_av_map_sector
        {
            public uint m_av_flag;              //176：视频帧
            public uint m_av_size;              //本结构加数据的字节数
            public uint m_av_position;          //记录在文件中的位置
            public uint m_av_rtp_time_stamp;    //90 kHz
            public ulong m_av_time_stamp;       //毫秒，与文件头同一时钟
        }
    }
}
