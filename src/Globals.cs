/*
 * Builds file and folder paths under ObjectBrowserClass.WorkingDirectory: the log, preview folders
 * per source, recent-models and history files, and export and XLS folders. Each property is
 * computed again on every read, so a new working directory takes effect at once. Names are
 * appended directly, so the directory must end with a separator.
 */
namespace ObjectBrowser
{
    static class Globals
    {
        
        #region DIRECTORIES

        public const int _PREVIEWCREATOR_COUNT = 1;

        public static string LOGFILE { get { return ObjectBrowserClass.WorkingDirectory + "log.txt"; } }

        public static string ARGEPREVIEWDIR { get { return ObjectBrowserClass.WorkingDirectory + @"APR\"; } }
        public static string OLIPREVIEWDIR { get { return ObjectBrowserClass.WorkingDirectory + @"OPR\"; } }
        public static string EXCELPREVIEWDIR { get { return ObjectBrowserClass.WorkingDirectory + @"EPR\"; } }

        public static string RECENTMODELSFILE { get { return ObjectBrowserClass.WorkingDirectory + @"recentmodels.xml"; } }
        public static string EXPORT_3DS_DIRECTORY { get { return ObjectBrowserClass.WorkingDirectory + @"EXPORT\"; } }

        public static string HISTORYFILE { get { return ObjectBrowserClass.WorkingDirectory + @"history.xml"; } }
        #endregion

        public static string XLS_DIRECTORY { get { return ObjectBrowserClass.WorkingDirectory + @"XLS\"; } }

    }
}
