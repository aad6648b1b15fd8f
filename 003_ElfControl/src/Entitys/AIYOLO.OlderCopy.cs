/*
 * Wraps either an OCR engine or a YOLO object detector behind one entity that LiteDB can store.
 * LoadModel must succeed and set IsLoaded before any detection method returns something other than
 * null. For the OCR type, loading only initializes the static PaddleOCR engine. For other types,
 * it reads class names from ClassPath, creates the YOLO detector on first use and initializes it
 * with ModelPath and YOLOVersion. YOLO and OCR calls both write their elapsed time into the same
 * DetectMilliseconds property.
 */
using GalvaTro.Models.Base;
using LiteDB;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ElfControl.Entitys
{
    /// <summary>
    /// YoloAI
    /// </summary>
    public class AIYOLO :DtoDomain
    {
        public AIYOLO()
        {
            // New instances start at version 5. This value is passed unchanged to Detector.Init on
            // every YOLO load.
            YOLOVersion = 5;
        }

        /// <summary>
        /// There is one stopwatch per engine. Both write to DetectMilliseconds, so that property
        /// holds the time of whichever timed call finished last.
        /// </summary>
        private readonly Stopwatch _detectStopwatch = new Stopwatch() ;
        private readonly Stopwatch _ocrStopwatch= new Stopwatch() ;

        /// <summary>
        /// 序号
        /// </summary>
        public int Index
        {
            get => GetProperty(() => Index);
            set => SetProperty(() => Index, value);
        }

        /// <summary>
        /// AI模型类型
        /// </summary>
        public AIType Type { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return GetProperty(() => Name); }
            set { SetProperty(() => Name, value); }
        }

        /// <summary>
        /// BsonIgnore keeps runtime state out of LiteDB, so an instance read from the database
        /// starts unloaded and must call LoadModel again.
        /// </summary>
        [BsonIgnore]
        public bool IsLoaded
        {
            get { return GetProperty(() => IsLoaded); }
            set { SetProperty(() => IsLoaded, value); }
        }

        [BsonIgnore]
        public string LoadError
        {
            get { return GetProperty(() => LoadError); }
            set { SetProperty(() => LoadError, value); }
        }

        /// <summary>
        /// 需要加载的模型文件，推荐onnx
        /// </summary>
        public string ModelPath
        {
            get { return GetProperty(() => ModelPath); }
            set { SetProperty(() => ModelPath, value); }
        }

        /// <summary>
        /// 需要加载的类别名字文本文件
        /// </summary>
        public string ClassPath
        {
            get { return GetProperty(() => ClassPath); }
            set { SetProperty(() => ClassPath, value); }
        }

        /// <summary>
        ///  YOLO框架版本: 5/8
        /// </summary>
        public int YOLOVersion
        {
            get { return GetProperty(() => YOLOVersion); }
            set { SetProperty(() => YOLOVersion, value); }
        }

        /// <summary>
        /// 检测耗时间
        /// </summary>
        public long DetectMilliseconds
        {
            get => GetProperty(() => DetectMilliseconds);
            set => SetProperty(() => DetectMilliseconds, value);
        }

        /// <summary>
        /// The detector is created on the first non-OCR load and then reused. A forced reload calls
        /// Init again on the same instance rather than building a new one.
        /// </summary>
        [BsonIgnore]
        public YOLO Detector { get; private set; }

        /// <summary>
        /// 加载YOLO模型
        /// </summary>
        /// <param name="force">强制刷新</param>
        /// <returns></returns>
        public bool LoadModel(bool force = false)
        {
            // The OCR path ignores force, ModelPath and ClassPath. Once IsLoaded is true it
            // returns at once. On an exception only LoadError is set, and IsLoaded keeps its
            // previous value.
            if (Type == AIType.OCR) //OCR模型
            {
                if (IsLoaded) return true;

                try
                {
                    PaddleOCR.OCR.Init();
                    IsLoaded = true;
                    return true;
                }
                catch (Exception e)
                {
                    LoadError = e.Message;
                    return false;
                }
            }

            // With force set to true, the YOLO model goes through validation and Init again even
            // when it is already loaded.
            if (!force && IsLoaded) return true;

            // These validation failures set LoadError and return false without touching IsLoaded.
            // A forced reload that fails here therefore leaves an earlier successful load marked
            // as loaded.
            if (string.IsNullOrEmpty(ModelPath) || string.IsNullOrEmpty(ClassPath))
            {
                LoadError = ("路径未设置");
                return false;
            }

            if (!File.Exists(ModelPath) || !File.Exists(ClassPath))
            {
                LoadError = ("路径不存在");
                return false;
            }

            var classText = File.ReadAllLines(ClassPath, Encoding.UTF8);
            // Blank and whitespace-only lines are dropped, and the rest keep their file order. For
            // example, lines "cat", "", "dog" become ["cat", "dog"] before they reach Init.
            var names = classText.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            if (names.Length == 0)
            {
                LoadError = ("类别名数据空");
                return false;
            }

            if (Detector == null)
            {
                Detector = new YOLO();
            }

            try
            {
                // Init returning false and Init throwing both end with IsLoaded false. Each gets
                // its own fixed LoadError text, and the exception details are discarded.
                if (Detector.Init(ModelPath, names, YOLOVersion, true))
                {
                    IsLoaded = true;
                }
                else
                {
                    IsLoaded = false;
                    LoadError = ("未知");
                }
            }
            catch (Exception)
            {
                IsLoaded = false;
                LoadError = ("内部异常");
            }

            return IsLoaded;
        }

        /// <summary>
        /// 检测图片
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="prob">概率</param>
        public async Task<YOLO.DetectData[]> DetectAsync(Bitmap bitmap, double prob = 0.2)
        {
            // When the model is not loaded, the method returns null rather than an empty array, so
            // callers must check for null.
            if (!IsLoaded || Detector == null) return null;

            // Restart zeroes the stopwatch before the await, so the measured time covers only this
            // Detect call.
            _detectStopwatch.Restart();
            var data = await Detector.Detect(bitmap, prob);
            _detectStopwatch.Stop();
            DetectMilliseconds = _detectStopwatch.ElapsedMilliseconds;
            return data;
        }

        public string DetectOCR(string imagefile)
        {
            if (!IsLoaded) return null;

            // Only IsLoaded is checked before the static OCR engine is called with the image file
            // path.
            _ocrStopwatch.Restart();
            var data = PaddleOCR.OCR.DetectText(imagefile);
            _ocrStopwatch.Stop();
            DetectMilliseconds = _ocrStopwatch.ElapsedMilliseconds;
            return data;
        }

        public string DetectOCR64(string base64)
        {
            if (!IsLoaded) return null;

            _ocrStopwatch.Restart();
            var data = PaddleOCR.OCR.DetectTextBase64(base64);
            _ocrStopwatch.Stop();
            DetectMilliseconds = _ocrStopwatch.ElapsedMilliseconds;
            return data;
        }

        public Task<string> DetectOCR64Async(string base64)
        {
            // When the model is not loaded, this returns null instead of a Task. Otherwise the OCR
            // call runs on the thread pool and, unlike DetectOCR64, does not update
            // DetectMilliseconds.
            if (!IsLoaded) return null;

            return Task.Run(() => PaddleOCR.OCR.DetectTextBase64(base64));
        }
    }
}
