/*
 * Wraps the native library Arithmetic.dll for two jobs: object detection with a loaded model, and
 * template matching between two bitmaps. Init loads a model into a native engine handle and stores
 * the class names. Detect then copies a bitmap's pixel rows into a packed byte array and runs the
 * native detector on it. ConvertResult turns the native result array into managed structs and
 * frees it, and Detect swaps each label index for its class name. Init must succeed before Detect
 * finds anything; until then Detect returns an empty array. PyramidMatching needs no engine.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace ElfControl
{
    /// <summary>
    /// Each instance has its own engine and class list, but Init and Detect all lock on
    /// typeof(YOLO), so native calls from different instances never overlap.
    /// </summary>
    public class YOLO
    {
        /// <summary>
        /// Every import below binds to this library when it is first called; if the loader cannot
        /// find it, that call throws DllNotFoundException.
        /// </summary>
        private const string ArithmeticDll = "Arithmetic.dll";
        /// <summary>
        /// Pack = 1 with six 4-byte fields gives 24 bytes per element. ConvertResult steps through
        /// the native array by this marshaled size, so the layout must match the native element.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DetectResult
        {
            public int label;
            public float prob;
            public int x;
            public int y;
            public int width;
            public int height;
        }

        /// <summary>
        /// Managed form of a result, with label as a class name instead of an index;
        /// PyramidMatching leaves label null.
        /// </summary>
        public struct DetectData
        {
            public string label;//分类物体的名字
            public float prob;//可信度
            public int x;
            public int y;
            public int width;
            public int height;
        }

        /// <summary>
        /// Zero means no model is loaded, and Detect then returns empty at once.
        /// </summary>
        private IntPtr _engine;
        /// <summary>
        /// Indexed by the native label number; its length is passed to the detector as the class
        /// count.
        /// </summary>
        string[] _classNames;

        /// <param name="model_path">模型权重文件路径</param>
        /// <param name="version">YOLO version 设置为 3</param>
        /// <param name="cuda">如果为true，则使用CUDA。 如果设置为false，则使用CPU检测。</param>
        [DllImport(ArithmeticDll, EntryPoint = "yolo_init_model", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr yolo_init_model(StringBuilder model_path, int version, bool cuda);

        /// <param name="imageBuffer">模型权重缓冲</param>
        /// <param name="length">模型权重长度</param>
        /// <param name="version">YOLO version 设置为 3</param>
        /// <param name="cuda">如果为true，则使用CUDA。 如果设置为false，则使用CPU检测。</param>
        [DllImport(ArithmeticDll, EntryPoint = "yolo_init_model_buffer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr yolo_init_model_buffer(byte[] imageBuffer, int length, int version, bool cuda);

        /// <param name="engine">yolo_init_model的返回值</param>
        /// <param name="imageBuffer">图像的BGR通道值</param>
        /// <param name="imageHeight">图像高度</param>
        /// <param name="imageWidth">图像宽度</param>
        /// <param name="classNum">模型训练类别数</param>
        /// <param name="prob">要求检出目标可信度，如不确定最好写0.5</param>
        /// <param name="result">可传0，检测结果</param>
        /// <returns>检出物体数，&lt;=0代表检测失败</returns>
        [DllImport(ArithmeticDll, CallingConvention = CallingConvention.StdCall)]
        public static extern int yolo_detect_image(IntPtr engine, byte[] imageBuffer, int imageHeight, int imageWidth, int classNum, double prob, out IntPtr result);

        /// <param name="pResult">yolo_detect_image的返回值</param>
        [DllImport(ArithmeticDll, CallingConvention = CallingConvention.StdCall)]
        public static extern void free_detect_result(IntPtr pResult);

        /// <param name="engine">yolo_init_model的返回值</param>
        [DllImport(ArithmeticDll, CallingConvention = CallingConvention.StdCall)]
        public static extern void yolo_free_engine(IntPtr engine);

        /// <param name="src_imageBuffer">大图BGR通道值</param>
        /// <param name="src_height">大图高度</param>
        /// <param name="src_width">大图宽度</param>
        /// <param name="temp_imageBuffer">小图BGR通道值</param>
        /// <param name="temp_height">小图高度</param>
        /// <param name="temp_width">小图宽度</param>
        /// <param name="thresh">阈值0~1</param>
        /// <param name="rotate">如果图片存在旋转，则开启</param>
        /// <param name="result">检测结果</param>
        /// <returns>检出物体数，&lt;=0代表检测失败</returns>
        [DllImport(ArithmeticDll, CallingConvention = CallingConvention.StdCall)]
        public static extern int pyramidMatching(
             byte[] src_imageBuffer, int src_height, int src_width,
             byte[] temp_imageBuffer, int temp_height, int temp_width,
             double thresh, bool rotate, out IntPtr result);


        /// <summary>
        /// 获取图像的BGR值
        /// </summary>
        static byte[] GetBGRValues(Bitmap bmp)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);

            // Packed row length: width times bytes per pixel. At 24 bpp, 101 pixels give 303
            // bytes, while bmpData.Stride is padded to 304.
            int stride = bmpData.Width * Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
            int numBytes = bmp.Height * stride;
            byte[] rgbValues = new byte[numBytes];
            IntPtr ptr = bmpData.Scan0;

            // Rows are copied one by one, so the padding at the end of each source row is dropped
            // and the output has no gaps.
            for (int i = 0; i < bmp.Height; i++)
            {
                Marshal.Copy(ptr, rgbValues, i * stride, stride);
                ptr += bmpData.Stride;
            }

            bmp.UnlockBits(bmpData);

            return rgbValues;
        }
        /// <summary>
        /// 载入图像并获取BGR值
        /// </summary>
        static (byte[] imageBuffer, int H, int W) LoadBGRImage(string path)
        {
            // Disposing the bitmap releases the file GDI+ holds open; only the pixel bytes and the
            // size are kept.
            var image = (Bitmap)Bitmap.FromFile(path);
            var imageBuffer = GetBGRValues(image);
            var H = image.Height;
            var W = image.Width;
            image.Dispose();
            return (imageBuffer, H, W);
        }
        /// <summary>
        /// 载入图像并获取BGR值
        /// </summary>
        static (Bitmap bitmap, byte[] bgr) LoadBGRImageEx(string path)
        {
            // The bitmap is returned undisposed; the caller owns it and keeps the file open until
            // it disposes it.
            var image = (Bitmap)Bitmap.FromFile(path);
            var imageBuffer = GetBGRValues(image);
            return (image, imageBuffer);
        }

        static Bitmap Byte2Bitmap(byte[] data, int width, int height)
        {
            // Expects packed 3-byte pixels, width*3 bytes per row, and writes each row at the
            // start of a padded destination row. Data shorter than width*3*height makes
            // Marshal.Copy throw.
            var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);
            IntPtr ptr = bmpData.Scan0;
            for (int r = 0; r < bitmap.Height; r++)//行扫描
            {
                Marshal.Copy(data, r * bitmap.Width * 3, ptr, bitmap.Width * 3);
                ptr = new IntPtr(ptr.ToInt64() + bmpData.Stride);
            }
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <param name="model_path">模型权重文件路径</param>
        /// <param name="version">YOLO version 设置为 3</param>
        /// <param name="cuda">如果为true，则使用CUDA。 如果设置为false，则使用CPU检测。</param>
        public bool Init(string model_path, string[] classNames, int version, bool cuda)
        {
            // An empty class list is rejected before the current engine is touched, so the model
            // already loaded stays in use.
            if (classNames.Length == 0) return false;
            // The old engine is freed first, under the detection lock so that no running Detect
            // uses it. If the new load fails, _engine stays zero and detection is off.
            lock (typeof(YOLO))
            {
                if (_engine != IntPtr.Zero)
                {
                    yolo_free_engine(_engine);
                    _engine = IntPtr.Zero;
                }
                // The new names are stored before the load, so they stay in place even when the
                // load fails.
                _classNames = classNames;
                _engine = yolo_init_model(new StringBuilder(model_path), version, cuda);
            }
            // Checked after the lock is released, only to log and return the outcome.
            if (_engine == IntPtr.Zero)
            {
                Console.WriteLine("YOLO载入失败" + model_path);
                return false;
            }
            else
            {
                Console.WriteLine("YOLO载入" + model_path + "成功");
                return true;
            }
        }

        /// <param name="bytes">模型权重buffer</param>
        /// <param name="version">YOLO version 设置为 3</param>
        /// <param name="cuda">如果为true，则使用CUDA。 如果设置为false，则使用CPU检测。</param>
        public bool Init(byte[] bytes, string[] classNames, int version, bool cuda)
        {
            // Same steps as the path overload, but the weights come from memory and the whole
            // array length is passed.
            if (classNames.Length == 0) return false;
            lock (typeof(YOLO))
            {
                if (_engine != IntPtr.Zero)
                {
                    yolo_free_engine(_engine);
                    _engine = IntPtr.Zero;
                }
                _classNames = classNames;
                _engine = yolo_init_model_buffer(bytes, bytes.Length, version, cuda);
            }
            if (_engine == IntPtr.Zero)
            {
                Console.WriteLine("YOLO载入失败");
                return false;
            }
            else
            {
                Console.WriteLine("YOLO载入成功");
                return true;
            }
        }

        public async Task<DetectData[]> Detect(Bitmap bitmap, double prob)
        {
            // No model means an empty result without starting a task.
            if (_engine == IntPtr.Zero) return Array.Empty<DetectData>();
            return await Task.Run(() =>
            {
                // Pixel bytes are read outside the lock, so only the native call is serialized.
                // The bytes keep the bitmap's own pixel format; only height and width go with
                // them.
                var imageBuffer = GetBGRValues(bitmap);
                try
                {
                    lock (typeof(YOLO))
                    {
                        // On success the native side fills result with count elements; zero or a
                        // negative count gives the empty array below.
                        var count = yolo_detect_image(_engine, imageBuffer, bitmap.Height, bitmap.Width, _classNames.Length, prob, out var result);
                        if (count > 0 && result != IntPtr.Zero)
                        {
                            // ConvertResult reads and frees the native array at once. An index
                            // outside _classNames throws, and the catch below turns that into an
                            // empty array.
                            var results = ConvertResult(result, count).Select(x => new DetectData()
                            {
                                prob = x.prob,
                                label = _classNames[x.label],
                                height = x.height,
                                width = x.width,
                                x = x.x,
                                y = x.y
                            });
                            // ToArray runs the lazy mapping while the lock is still held, so the
                            // class names used are the ones that belong to this engine.
                            return results.ToArray();
                        }
                    }
                }
                catch (Exception d)
                {
                    // Errors are written to the console and swallowed; the caller sees only an
                    // empty array.
                    Console.WriteLine(d);
                }
                return Array.Empty<DetectData>();
            });
        }

        /// <summary>
        /// Finds temp inside src with a score threshold from 0 to 1, by default 0.95; rotate also
        /// allows rotated matches. It is static, takes no lock and uses no engine.
        /// </summary>
        public static DetectData[] PyramidMatching(Bitmap src, Bitmap temp, double thresh = 0.95, bool rotate = false)
        {
            try
            {
                var count = pyramidMatching(GetBGRValues(src), src.Height, src.Width, GetBGRValues(temp), temp.Height, temp.Width, thresh, rotate, out var result);
                // Only a positive count leads to the native array being read and freed.
                if (count > 0)
                {
                    var results = ConvertResult(result, count).Select(x => new DetectData()
                    {
                        prob = x.prob,
                        height = x.height,
                        width = x.width,
                        x = x.x,
                        y = x.y
                    });
                    return results.ToArray();
                }
            }
            catch (Exception d)
            {
                Console.WriteLine(d);
            }
            return Array.Empty<DetectData>();
        }

        /// <summary>
        /// Reads count consecutive DetectResult structs, advancing by the marshaled size (24 bytes,
        /// so the third starts at offset 48). The finally frees the array even if reading throws,
        /// so the pointer must not be used after this call.
        /// </summary>
        static DetectResult[] ConvertResult(IntPtr ptrResult, int count)
        {
            // Keeps the start address for free_detect_result, because ptrResult itself is advanced
            // in the loop.
            IntPtr result = ptrResult;
            try
            {
                int size = Marshal.SizeOf(typeof(DetectResult));
                DetectResult[] results = new DetectResult[count];
                for (int i = 0; i < count; i++)
                {
                    results[i] = Marshal.PtrToStructure<DetectResult>(ptrResult);
                    ptrResult += size;
                }
                return results;
            }
            finally
            {
                free_detect_result(result);
            }
        }
    }
}
