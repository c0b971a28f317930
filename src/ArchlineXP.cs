/*
 * Wraps functions exported by an already loaded ARCHline module. Each call resolves the export by
 * name through kernel32 GetProcAddress and turns it into a managed delegate. Every wrapper holds
 * one shared lock. It returns a fallback (an empty string, the input text, or nothing) when the
 * module handle or the export is missing. String arguments go out as byte arrays built by
 * ToARCHline, and native string results come back through FromARCHline. The private delegate types
 * fix the argument order and types each export must have, and every wrapper discards their int
 * return values.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Extensions;

namespace ObjectBrowser
{
    class ArchlineXP
    {
        /// <summary>
        /// GetProcAddress takes ANSI export names, hence CharSet.Ansi. A zero result means the
        /// module has no export with that name.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// Used by AL design center to refresh preview image in DC.
        /// </summary>
        /// <param name="previewPath"></param>
        public static void RefreshPreviewInDC(string previewPath)
        {
            // _lockThis serializes all wrappers, so native calls never overlap even when they come
            // from different threads.
            lock (_lockThis)
            {
                // This wrapper uses the design-center handle from ALDCSupport, whereas most others
                // use ObjectBrowserClass.ARCHlineModule.
                if (ALDCSupport.ARCHlineModule == IntPtr.Zero) { return; }
                IntPtr lModuleHandle = ALDCSupport.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxRefreshPreviewInDC");
                if (lFuncAddr == IntPtr.Zero) { return; }
                // The delegate is rebuilt on every call; nothing is cached between calls.
                AdxRefreshPreviewInDCFn ff = (AdxRefreshPreviewInDCFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxRefreshPreviewInDCFn));

                // A byte[] argument is passed as a pointer to its data, which matches the const
                // char * parameters on the native side.
                byte[] aPreviewPath = previewPath.ToARCHline();
                ff(aPreviewPath);
            }
        }

        /// <summary>
        /// Export list of macro
        /// </summary>
        /// <param name="nFilter">1 for specific language, 2 for all</param>
        /// <returns></returns>
        public static string AdxExportMacroList(int nFilter)
        {
            lock (_lockThis)
            {
                // With no module loaded the list is an empty string.
                if (ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return ""; }
                IntPtr lModuleHandle = ObjectBrowserClass.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxExportMacroList");
                if (lFuncAddr == IntPtr.Zero) { return ""; }
                AdxExportMacroListFn ff = (AdxExportMacroListFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxExportMacroListFn));

                IntPtr p = IntPtr.Zero;
                // The export writes a pointer to the list text into p, and FromARCHline then reads
                // that pointer into a managed string.
                ff(ref p, nFilter);

                return p.FromARCHline();
            }
        }

        /// <summary>
        /// Retrieve full path for a objeclet from its name and time.
        /// </summary>
        /// <param name="EntryName"></param>
        /// <param name="lTimeID"></param>
        /// <param name="nType"></param>
        /// <returns></returns>
        public static string GetOliSubEntry(string EntryName, int lTimeID, int nType)
        {
            lock (_lockThis)
            {
                // ..\ARCHline.XP\MODULES\AcutransDLL\atModWidnow.cpp
                if (ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return ""; }
                IntPtr lModuleHandle = ObjectBrowserClass.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxGetOliSubEntry");
                if (lFuncAddr == IntPtr.Zero) { return ""; }
                AdxGetOliSubEntryFn ff = (AdxGetOliSubEntryFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxGetOliSubEntryFn));

                // it needs the full path for the 3ds file
                IntPtr lFilePath = IntPtr.Zero;
                byte[] aEntryName = EntryName.ToARCHline();
                // The export writes the path pointer into lFilePath. Nothing in this wrapper frees
                // that native buffer.
                ff(aEntryName, lTimeID, nType, ref lFilePath);
                // A zero pointer means no sub-entry was found for that name, time id and type, and
                // it becomes an empty string.
                if (lFilePath == IntPtr.Zero) { return ""; }
                return lFilePath.FromARCHline();
            }
        }

        /// <summary>
        /// Translate from English to the DLL's language.
        /// </summary>
        /// <param name="EngName"></param>
        /// <param name="forInterface">if 1 uses interface's translation else uses object's translation table</param>
        /// <returns></returns>
        public static string TranslateStringFromEngToNat(string EngName, int forInterface = 1)
        {
            lock (_lockThis)
            {
                // ..\ARCHline.XP\MODULES\AcutransDLL\atModWidnow.cpp
                if (ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return EngName; }
                IntPtr lModuleHandle = ObjectBrowserClass.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxTranslateStringFromEngToNat");
                if (lFuncAddr == IntPtr.Zero) { return EngName; }
                AdxTranslateStringFromEngToNatFn ff = (AdxTranslateStringFromEngToNatFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxTranslateStringFromEngToNatFn));

                IntPtr lResult = IntPtr.Zero;
                byte[] aEngName = EngName.ToARCHline();
                // forInterface is passed straight through: 1 selects the interface table, and any
                // other value selects the object table.
                ff(aEngName, ref lResult, forInterface);
                string originalName = EngName;
                EngName = lResult.FromARCHline();
                // An empty translation also falls back. For example, "model" with no entry in the
                // table returns "model" instead of "".
                if (EngName.Length == 0) { return originalName; }
                return EngName;
            }
        }

        /// <summary>
        /// Translate from the DLL's language to English.
        /// </summary>
        /// <param name="NatName"></param>
        /// <param name="forInterface">if 1 uses interface's translation else uses object's translation table</param>
        /// <returns></returns>
        public static string TranslateStringFromNatToEng(string NatName, int forInterface = 1)
        {
            lock (_lockThis)
            {
                // ..\ARCHline.XP\MODULES\AcutransDLL\atModWidnow.cpp
                if (ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return NatName; }
                IntPtr lModuleHandle = ObjectBrowserClass.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxTranslateStringFromNatToEng");
                if (lFuncAddr == IntPtr.Zero) { return NatName; }
                AdxTranslateStringFromNatToEngFn ff = (AdxTranslateStringFromNatToEngFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxTranslateStringFromNatToEngFn));

                IntPtr lResult = IntPtr.Zero;
                byte[] aNatName = NatName.ToARCHline();
                ff(aNatName, ref lResult, forInterface);
                string originalName = NatName;
                NatName = lResult.FromARCHline();
                // An empty result returns the native text unchanged, so callers always get
                // non-empty text for non-empty input.
                if (NatName.Length == 0) { return originalName; }
                return NatName;
            }
        }

        /// <summary>
        /// Get localized string from ID
        /// </summary>
        /// <param name="stringID"></param>
        /// <returns></returns>
        public static string GetDlgString(int stringID)
        {
            lock (_lockThis)
            {
                // ..\ARCHline.XP\MODULES\AcutransDLL\atModWidnow.cpp
                if (ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return ""; }
                IntPtr lModuleHandle = ObjectBrowserClass.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxGetDlgString");
                if (lFuncAddr == IntPtr.Zero) { return ""; }
                AdxGetDlgStringFn ff = (AdxGetDlgStringFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxGetDlgStringFn));

                IntPtr lResult = IntPtr.Zero;
                // The string id is passed by value, and the export writes a pointer to the
                // localized text into lResult.
                ff(stringID, ref lResult);
                return lResult.FromARCHline();
            }
        }

        /// <summary>
        /// Posit object <br/>
        /// ModelNameForArchline sarà scritta nell'header del 3ds, dovrebbe essere il nome del modello, es LAMPARA MARKET 1
        /// </summary>
        /// <param name="ObjectFullPath"></param>
        /// <param name="ModelNameForArchline"></param>
        /// <param name="code"></param>
        /// <param name="descr"></param>
        /// <param name="value"></param>
        /// <param name="RelHeight"></param>
        public static void PositObject(string ObjectFullPath, string ModelNameForArchline, string code, string descr, string value, double RelHeight)
        {
            lock (_lockThis)
            {
                // define extern "C" void __declspec(dllexport) AdxPositObject(const char *pObjectFullPath, const char *pModelName, const char *pCode, const char *pDescription, const char *pValue, double RelHeight)

                if (!ALDCSupport.CALLFROMDESIGNCENTER && ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return; }

                IntPtr lModuleHandle;

                // The handle depends on the caller: ObjectBrowserClass.ARCHlineModule for the
                // browser, ALDCSupport.ARCHlineModule when called from the design center.
                if (!ALDCSupport.CALLFROMDESIGNCENTER) { lModuleHandle = ObjectBrowserClass.ARCHlineModule; }
                else { lModuleHandle = ALDCSupport.ARCHlineModule; }
                // Covers the design-center case, where the earlier check was skipped. A zero
                // ALDCSupport handle ends the call here.
                if (lModuleHandle == IntPtr.Zero) { return; }

                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxPositObject");
                if (lFuncAddr == IntPtr.Zero) { return; }
                AdxPositObject ff = (AdxPositObject)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxPositObject));

                // All five strings are converted, in the same order as the native AdxPositObject
                // parameters. RelHeight goes across as a double.
                byte[] aObjectFullPath = ObjectFullPath.ToARCHline();
                byte[] aModelNameForArchline = ModelNameForArchline.ToARCHline();
                byte[] aCode = code.ToARCHline();
                byte[] aDescr = descr.ToARCHline();
                byte[] aValue = value.ToARCHline();

                ff(aObjectFullPath, aModelNameForArchline, aCode, aDescr, aValue, RelHeight);
            }
        }

        /// <summary>
        /// Convert an objectlet to 3DS and gives its path.
        /// </summary>
        /// <param name="EntryName"></param>
        /// <param name="lTimeID"></param>
        /// <returns></returns>
        public static string ConvertObjectTo3DS(string EntryName, int lTimeID)
        {
            lock (_lockThis)
            {
                // ..\ARCHline.XP\MODULES\AcutransDLL\atModWidnow.cpp
                if (ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return ""; }
                IntPtr lModuleHandle = ObjectBrowserClass.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxConvertObjectTo3DS");
                if (lFuncAddr == IntPtr.Zero) { return ""; }
                AdxConvertObjectTo3DSFn ff = (AdxConvertObjectTo3DSFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxConvertObjectTo3DSFn));

                // it needs the full path for the 3ds file
                IntPtr lFilePath = IntPtr.Zero;
                byte[] aEntryName = EntryName.ToARCHline();
                // The export writes the resulting 3DS path into lFilePath.
                ff(aEntryName, lTimeID, ref lFilePath);
                if (lFilePath == IntPtr.Zero) { return ""; }
                return lFilePath.FromARCHline();
            }
        }

        /// <summary>
        /// Convert a .skp file to 3ds.
        /// </summary>
        /// <param name="skpPath"></param>
        /// <returns></returns>
        public static string ConvertSkpTo3DS(string skpPath)
        {
            lock (_lockThis)
            {
                // ..\ARCHline.XP\MODULES\AcutransDLL\atModWidnow.cpp
                if (ObjectBrowserClass.ARCHlineModule == IntPtr.Zero) { return ""; }
                IntPtr lModuleHandle = ObjectBrowserClass.ARCHlineModule;
                IntPtr lFuncAddr = GetProcAddress(lModuleHandle, "AdxConvertSkpTo3DS");
                if (lFuncAddr == IntPtr.Zero) { return ""; }
                AdxConvertSkpTo3DSFn ff = (AdxConvertSkpTo3DSFn)Marshal.GetDelegateForFunctionPointer(lFuncAddr, typeof(AdxConvertSkpTo3DSFn));

                // it needs the full path for the 3ds file
                IntPtr lFilePath = IntPtr.Zero;
                byte[] aSkpPath = skpPath.ToARCHline();
                ff(aSkpPath, ref lFilePath);
                if (lFilePath == IntPtr.Zero) { return ""; }
                return lFilePath.FromARCHline();
            }
        }

        #region delegates to be used by GetProcAddress

        /// <summary>
        /// No UnmanagedFunctionPointer attribute is applied to these delegates, so the platform
        /// default calling convention is assumed for every export.
        /// </summary>
        private delegate int AdxRefreshPreviewInDCFn(
            byte[] pPreviewPath
            );

        /// <summary>
        /// ref IntPtr parameters receive a pointer written by the export. Callers start them at
        /// IntPtr.Zero and check or convert them afterwards.
        /// </summary>
        private delegate int AdxExportMacroListFn(
            ref IntPtr pList,
            int Filter
            );

        private delegate int AdxGetOliSubEntryFn(
            byte[] pEntryName,
            int lTimeID,
            int nType,
            ref IntPtr pFileName
            );

        private delegate int AdxTranslateStringFromEngToNatFn(
            byte[] pEngName,
            ref IntPtr prNatName,
            int forInterface
        );

        private delegate int AdxTranslateStringFromNatToEngFn(
            byte[] pNatName,
            ref IntPtr prEngName,
            int forInterface
        );

        private delegate int AdxGetDlgStringFn(
            int stringID,
            ref IntPtr prDlgString
            );

        /// <summary>
        /// Parameter order must match the native AdxPositObject declaration quoted in PositObject.
        /// </summary>
        private delegate int AdxPositObject(
            byte[] pObjectFullPath,
            byte[] ModelNameForArchline,
            byte[] Code,
            byte[] Description,
            byte[] Value,
            double RelHeight
            );

        private delegate int AdxConvertObjectTo3DSFn(
            byte[] pEntryName,
            int lTimeID,
            ref IntPtr pFileName
            );
        private delegate int AdxConvertSkpTo3DSFn(
            byte[] pSkpPath,
            ref IntPtr pFileName
            );
        #endregion

        /// <summary>
        /// A single lock object shared by all wrappers, which makes every native call in this class
        /// mutually exclusive.
        /// </summary>
        private static Object _lockThis = new Object();
    }
}
