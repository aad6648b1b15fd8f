/*
 * Holds one AI model entry that is either the text-recognition engine (Type OCR) or a YOLO object
 * detector loaded from ModelPath and ClassPath. LoadModel must succeed before any detect method
 * returns data; until then they return null. IsLoaded, LoadError and Detector are not stored in
 * LiteDB, so every session starts unloaded, and DetectAsync, DetectOCR and DetectOCR64 record
 * their duration in DetectMilliseconds.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using LiteDB;
using System.Windows;
using Serilog;
using ElfControl.PaddleOCR;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Drawing;

namespace ElfControl.Entitys
{
    public class AIYOLO : DtoDomain
    {
        public AIYOLO()
        {
            // New entries start at YOLO version 5, which LoadModel passes to Detector.Init.
            YOLOVersion = 5;
        }
        public int Index { get { return GetProperty(() => Index); } set { SetProperty(() => Index, value); } }
        public AIType Type { get; set; }
        public string Name { get { return GetProperty(() => Name); } set { SetProperty(() => Name, value); } }
        [BsonIgnore]
        public bool IsLoaded { get { return GetProperty(() => IsLoaded); } set { SetProperty(() => IsLoaded, value); } }
        [BsonIgnore]
        public string LoadError { get { return GetProperty(() => LoadError); } set { SetProperty(() => LoadError, value); } }
        public string ModelPath { get { return GetProperty(() => ModelPath); } set { SetProperty(() => ModelPath, value); } }
        public string ClassPath { get { return GetProperty(() => ClassPath); } set { SetProperty(() => ClassPath, value); } }
        public int YOLOVersion { get { return GetProperty(() => YOLOVersion); } set { SetProperty(() => YOLOVersion, value); } }
        public long DetectMilliseconds { get { return GetProperty(() => DetectMilliseconds); } set { SetProperty(() => DetectMilliseconds, value); } }

        [BsonIgnore]
        public YOLO Detector { get; private set; }

        public bool LoadModel(bool force = false)
        {
            // The OCR entry loads the shared OCR engine once and ignores force, ModelPath and
            // ClassPath; an exception from OCR.Init goes into LoadError and the method returns
            // false.
            if (Type == AIType.OCR)
            {
                if (IsLoaded)
                    return true;
                else
                {
                    try
                    {
                        OCR.Init();
                        IsLoaded = true;
                        return true;
                    }
                    catch (Exception e)
                    {
                        LoadError = e.Message;
                        return false;
                    }
                }
            }

            // A YOLO model that is already loaded is reused unless force is set.
            if (!force && IsLoaded)
            {
                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(ModelPath) || string.IsNullOrEmpty(ClassPath))
                {
                    LoadError = "路径未设置";
                    return false;
                }

                if (!File.Exists(ModelPath) || !File.Exists(ClassPath))
                {
                    LoadError = "路径不存在";
                    return false;
                }

                string[] lines = File.ReadAllLines(ClassPath, Encoding.UTF8);
                // Blank lines are dropped, so a class file reading "cat", "", "dog" gives two
                // names; a file with only blank lines stops here.
                string[] classNames = lines.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
                if (classNames.Length == 0)
                {
                    LoadError = "类别名数据空";
                    return false;
                }
                // An existing Detector is initialised again rather than replaced.
                if (Detector == null)
                {
                    Detector = new YOLO();
                }
                try
                {
                    // A false result or an exception sets LoadError and clears IsLoaded, since the
                    // old engine is gone; the exception details are not kept.
                    if (Detector.Init(ModelPath, classNames, YOLOVersion, true))
                    {
                        IsLoaded = true;
                    }
                    else
                    {
                        IsLoaded = false;
                        LoadError = "未知";
                    }
                }
                catch (Exception)
                {
                    IsLoaded = false;
                    LoadError = "内部异常";
                }

                // Returns IsLoaded as it now stands.
                return IsLoaded;
            }
        }

        readonly Stopwatch _detectStopwatch = new Stopwatch();
        public async Task<YOLO.DetectData[]> DetectAsync(Bitmap bitmap, double prob = 0.2)
        {
            // Returns null while no model is loaded. prob goes unchanged to Detector.Detect, with
            // a default of 0.2, and DetectMilliseconds keeps the time of the latest call.
            if (!IsLoaded || Detector == null) return null;
            _detectStopwatch.Restart();
            var data = await Detector.Detect(bitmap, prob);
            _detectStopwatch.Stop();
            DetectMilliseconds = _detectStopwatch.ElapsedMilliseconds;
            return data;
        }

        readonly Stopwatch _ocrStopwatch = new Stopwatch();
        /// <summary>
        /// Both OCR methods share _ocrStopwatch, and DetectMilliseconds with the YOLO path; they
        /// return null while IsLoaded is false.
        /// </summary>
        public string DetectOCR(string imagefile)
        {
            if (IsLoaded)
            {
                _ocrStopwatch.Restart();
                var txt = OCR.DetectText(imagefile);
                _ocrStopwatch.Stop();
                DetectMilliseconds = _ocrStopwatch.ElapsedMilliseconds;
                return txt;
            }
            return null;
        }

        public string DetectOCR64(string base64)
        {
            if (IsLoaded)
            {
                _ocrStopwatch.Restart();
                var txt = OCR.DetectTextBase64(base64);
                _ocrStopwatch.Stop();
                DetectMilliseconds = _ocrStopwatch.ElapsedMilliseconds;
                return txt;
            }
            return null;
        }

        /// <summary>
        /// When nothing is loaded this returns a null Task, not a task with a null result, so
        /// callers must check before awaiting; it also leaves DetectMilliseconds unchanged.
        /// </summary>
        public Task<string> DetectOCR64Async(string base64)
        {
            if (IsLoaded)
            {
                return Task.Run(() => OCR.DetectTextBase64(base64));
            }
            return null;
        }
    }
}
