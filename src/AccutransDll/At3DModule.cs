/*
 * Loads a native 3D engine from a DLL embedded as a resource, binds its exports to the delegate
 * fields and wraps them for starting and stopping the engine, reading a model from a file or a
 * string, exporting the scene as 3DS and saving it as a JPEG preview. The constructor copies the
 * DLL to a temp file, loads it, fills each delegate field by looking up the export of the same
 * name, then starts the engine and clears a fixed set of flags. Each read clears the scene first
 * and, only when it succeeds, turns the camera and zooms in Zoom times. Dispose stops the engine,
 * unloads the module and removes the temp copy, in that order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO.Packaging;
using System.Drawing.Imaging;
using System.Drawing;

namespace ObjectBrowser.AccutransDll
{
    public class At3dModule : IDisposable
    {
        #region delegates

        #region non nested delegates

        #region param none
        /// <summary>
        /// Each nested delegate type gives one native signature; the constructor finds these types
        /// because their base type is MulticastDelegate, and uses them to marshal the exports.
        /// </summary>
        protected delegate int int_f_Void();
        protected delegate void void_f_Void();
        #endregion

        #region param double
        protected delegate int int_f_Double(double d);
        #endregion

        #region param doublearray
        protected delegate int int_f_Doubles(double[] ds);
        #endregion

        #region param int
        protected delegate int int_f_Int(int i);
        protected delegate void void_f_Int(int i);
        #endregion

        #region param int double string int
        protected delegate int int_f_IntDoubleStringInt(int i1, double d, string s, int i2);
        #endregion

        #region param int float[]
        protected delegate int int_f_IntFloats(int i, float[] f);
        #endregion

        #region param int string double
        protected delegate int int_f_IntStringDouble(int i, string s, double d);
        protected delegate void void_f_IntStringDouble(int i, string s, double d);
        #endregion

        #region param string float[]
        protected delegate int int_f_StringFloats(string s, float[] fs);
        #endregion

        #region param Intptr
        protected delegate IntPtr intptr_f_Intptr(IntPtr ip);
        #endregion

        #region param int int
        protected delegate void void_f_IntInt(int i1, int i2);
        #endregion

        #region param int double char[] int
        protected delegate void void_f_IntDoubleCharsInt(int i1, double d, char[] cs, int i2);
        #endregion

        #region param int double double double
        protected delegate void void_f_IntDoubleDoubleDouble(int i, double d1, double d2, double d3);
        #endregion

        #endregion
        #region nested
        /// <summary>
        /// Each field's name must be exactly the export name in the DLL, since the constructor
        /// passes the field name to GetProcAddress; renaming a field breaks its binding.
        /// </summary>
        protected void_f_Void At3d_Clear;
        protected int_f_Void At3d_Start;
        protected int_f_Void At3d_Stop;
        protected int_f_IntStringDouble At3d_Read;
        protected int_f_IntDoubleStringInt At3d_BufferRead;
        protected void_f_IntStringDouble At3d_Write;
        protected void_f_Int At3d_FormStyle;
        protected int_f_Int At3d_PreBufferWrite;
        protected void_f_IntDoubleCharsInt At3d_BufferWrite;
        protected intptr_f_Intptr At3d_SetParent;
        protected void_f_Void At3d_Show;
        protected void_f_Void At3d_Hide;
        protected void_f_IntInt At3d_Size;
        protected int_f_StringFloats At3d_SetLayerTransform;
        protected int_f_Void At3d_LayerCount;
        protected void_f_IntInt At3d_Position;
        protected void_f_IntInt At3d_WriteFlag;
        protected void_f_IntDoubleDoubleDouble At3d_RotateCamera;
        protected int_f_Double At3d_SetCameraDistance;
        protected int_f_Doubles At3d_GetCameraDistance;
        protected void_f_Void At3d_PaintSolid;
        protected void_f_Void At3d_PaintShaded;
        protected void_f_Void At3d_DrawWireframe;
        protected void_f_Void At3d_ZoomIn;
        protected void_f_Void At3d_ZoomOut;
        protected void_f_Void At3d_VertNormAllCalculate;
        protected void_f_Void At3d_RenderOpenGLScene;
        protected int_f_IntFloats At3d_SetColorMap;
        protected void_f_Int At3d_MergeObjects;
        #endregion

        #endregion

        #region imports 

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary(string libraryName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        /// <summary>
        /// _fpreset reinitializes the C runtime floating-point package, and StartEngine and
        /// StopEngine call it after their native calls so the process goes on with default
        /// floating-point settings.
        /// </summary>
        [DllImport("msvcrt.dll")]
        private static extern void _fpreset();

        #endregion

        #region attributes

        #region public
        public void Dispose()
        {
            // Stops a running engine, then frees the module before deleting the temp copy, since
            // a loaded DLL file can't be deleted.
            StopEngine();
            FreeLibrary(_moduleHandle);

            try
            {
                File.Delete(_at3dxDllPath);
            }
            catch (IOException)
            {

            }
        }

        /// <summary>
        /// Number of At3d_ZoomIn steps after each successful read; 0 or a negative value gives
        /// none.
        /// </summary>
        public int Zoom { get { return _Zoom; } set { _Zoom = value; } }

        #endregion

        #region protected
        /// <summary>
        /// True only after At3d_Start returned 1, so a failed start leaves it false and a later
        /// StartEngine tries again.
        /// </summary>
        private bool _isRunning;
        private readonly string _at3dxDllPath; 
        private IntPtr _moduleHandle = IntPtr.Zero;
        private int _Zoom;
        #endregion

        #endregion

        #region methods

        #region constructor
        protected At3dModule()
        {
            try
            {
                // copy at3dx.dll from resource on hd temporary path 
                // required because at3dx alters the current directory 
                _at3dxDllPath = Path.GetTempFileName();

                // copy from resource...
                byte[] data = null;
                using (Stream dllStream =
                    Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("ObjectBrowser.at3dx.dll"))
                {
                    data = new byte[dllStream.Length];
                    dllStream.Read(data, 0, data.Length);
                }
                // write to file
                using (Stream dllStream = File.Create(_at3dxDllPath))
                {
                    dllStream.Write(data, 0, data.Length);
                }
                data = null; // free memory

                _moduleHandle = LoadLibrary(_at3dxDllPath);

                // Both lookups use typeof(At3dModule): NonPublic returns the protected delegate
                // types and protected instance fields, and fields declared in derived classes are
                // not bound.
                var nestedTypes = typeof(At3dModule).GetNestedTypes(BindingFlags.NonPublic);
                var mCastType = typeof(MulticastDelegate);

                var fields = typeof(At3dModule).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

                // initialize delegates
                for (int i = 0; i < nestedTypes.Length; i++)
                {
                    // Every field of exactly this delegate type is bound to the export named like
                    // the field, so fields sharing a type, such as At3d_Start and At3d_Stop, still
                    // get different exports.
                    if (nestedTypes[i].BaseType == mCastType)
                    {
                        for (int j = 0; j < fields.Length; j++)
                        {
                            if (fields[j].FieldType == nestedTypes[i])
                            {
                                var procAddress = GetProcAddress(_moduleHandle, fields[j].Name);
                                fields[j].SetValue(this, Marshal.GetDelegateForFunctionPointer(procAddress, nestedTypes[i]));
                            }
                        }
                    }
                }

                StartEngine();

                // always off
                ToggleSwitch(FlagSwitch._LIBFLAG_SAVE_TEXTUREPATH, false);
                ToggleSwitch(FlagSwitch._LIBFLAG_MERGE_LAYERS_PROMPT, false);
                ToggleSwitch(FlagSwitch._OGL_USE_DEFAULT_TEXTURE, false);
                ToggleSwitch(FlagSwitch._TEXTURESEARCH_PROMPT, false);
                ToggleSwitch(FlagSwitch._OGL_ERROR, false);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region protected
        protected virtual void AlignEnvironmentBeforeRead()
        {
            At3d_Clear();
        }

        /// <summary>
        /// Runs only after a read returned 1: a camera rotation with fixed arguments, then one
        /// At3d_ZoomIn per unit of Zoom, e.g. Zoom 2 gives two calls.
        /// </summary>
        protected virtual void AlignEnvironmentAfterRead()
        {
            At3d_RotateCamera(1, 45, 45, -45);

            for (int i = 0; i < Zoom; i++)
            {
                At3d_ZoomIn();
            }
        }
        #endregion

        #region public
        /// <summary>
        /// The whole string goes to the engine with its length in characters, and success means the
        /// native read returned 1; the scene is cleared even when the read then fails.
        /// </summary>
        public bool ReadFromBuffer(InType type, string data)
        {
            AlignEnvironmentBeforeRead();

            bool result = At3d_BufferRead((int)type, 1, data, data.Length) == 1;

            if (result)
            {
                AlignEnvironmentAfterRead();
            }

            return result;
        }

        public bool ReadFromFile(InType type, string filePath)
        {
            AlignEnvironmentBeforeRead();

            bool result = At3d_Read((int)type, filePath, 1) == 1;

            if (result)
            {
                AlignEnvironmentAfterRead();
            }

            return result;
        }

        /// <summary>
        /// Returns filename + ".3ds" inside Globals.EXPORT_3DS_DIRECTORY, e.g. "42" gives
        /// EXPORT_3DS_DIRECTORY\42.3ds, or null when the folder can't be emptied, the engine writes
        /// no file, or copying an extra file raises IOException or leaves no target.
        /// </summary>
        public string ExportTo3ds(String filename, string[] extraFiles)
        {
            // The export folder is emptied first so files from an earlier export aren't shipped
            // with this one; if it can't be, nothing is exported.
            if (Directory.Exists(Globals.EXPORT_3DS_DIRECTORY))
            {
                try
                {
                    Directory.Delete(Globals.EXPORT_3DS_DIRECTORY, true);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            String exportFile = Path.Combine(Globals.EXPORT_3DS_DIRECTORY, filename + ".3ds");
            bool success = WriteToFile(OutType._3DSTUDIO_BINARY, exportFile);

            // if any textures are written then we do need to overwrite the producing 3ds files
            for (int i = 0; success && i < extraFiles.Length; i++)
            {
                // Extra files land flat in the export folder under their own names, so two sources
                // with the same name overwrite each other; the loop stops at the first failure
                // because success is part of its condition.
                String sourcePath = extraFiles[i];
                String targetPath = Path.Combine(Globals.EXPORT_3DS_DIRECTORY, Path.GetFileName(sourcePath));
                try
                {
                    File.Copy(
                        sourcePath,
                        targetPath, true);
                    success = File.Exists(targetPath);
                }
                catch (IOException)
                {
                    success = false;
                }
            }

            if (success) 
                return exportFile;


            // WriteToFile created the folder, so it exists here and the partial export is removed.
            Directory.Delete(Globals.EXPORT_3DS_DIRECTORY, true);
            return null;
        }

        /// <summary>
        /// At3d_Write returns nothing, so the file's existence after the call is taken as success.
        /// </summary>
        private bool WriteToFile(OutType type, String filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            Directory.CreateDirectory(directory);

            At3d_Write((int)type, filePath, 1000);

            return File.Exists(filePath);
        }

        /// <summary>
        /// The engine writes a BMP beside filePath, e.g. previews\12.jpg gives previews\12.bmp,
        /// which GDI+ converts to previews\12.jpg; the JPEG goes to Zip and is then deleted from
        /// disk, and the BMP is deleted once conversion ends or fails with FileNotFoundException.
        /// </summary>
        public bool WriteJpg(String filePath)
        {
            bool success = false;
            string tempfile = Path.ChangeExtension(filePath, "bmp");
            if (WriteToFile(OutType._BMP, tempfile))
            {
                string jpgfile = Path.ChangeExtension(filePath, "jpg");

                try
                {
                    // Image.FromFile keeps the BMP locked until the image is disposed, so the
                    // using block must end before the BMP is deleted below.
                    using (Image img = Image.FromFile(Path.GetFullPath(tempfile)))
                    {
                        img.Save(Path.GetFullPath(jpgfile), ImageFormat.Jpeg);
                        Zip.AddFile(jpgfile, CompressionOption.NotCompressed);

                        // The assignment makes the JPEG's existence the result, and only then
                        // removes the disk copy already passed to Zip.AddFile.
                        if (success = File.Exists(jpgfile))
                            File.Delete(jpgfile);
                    }
                }
                catch (FileNotFoundException)
                {

                }

                if (File.Exists(tempfile))
                    File.Delete(tempfile);

                return success;
            }
            return false;
        }


        public void StartEngine()
        {
            if (_isRunning)
                return;

            _isRunning = (At3d_Start() == 1);

            _fpreset();
        }

        public void StopEngine()
        {
            if (!_isRunning)
                return;

            // The scene is cleared before At3d_Stop, and _isRunning drops to false whatever
            // At3d_Stop returns.
            At3d_Clear();
            At3d_Stop();

            _isRunning = false;

            _fpreset();
        }

        /// <summary>
        /// The flag number is sent with 1 for on and 0 for off.
        /// </summary>
        protected void ToggleSwitch(FlagSwitch s, bool toggleIn)
        {
            At3d_WriteFlag((int)s, toggleIn ? 1 : 0);
        }
        #endregion
        #endregion
    }
}
