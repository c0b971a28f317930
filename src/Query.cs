/*
 * Builds the list of catalog providers when constructed. Excel catalogs come first, from
 * subfolders of a directory named in a per-user registry value. DrametroManufacturer providers
 * follow, from machine registry entries whose folders pass a file layout check. Searches run
 * across all providers in parallel, their items are merged, and a provider can be found by path. A
 * registry comparison tells when the DrametroManufacturer set changed, so a reload can stop the
 * session, rebuild the list and restart it. _excelDatabaseData carries each folder's config from
 * ProcessConfigFile to the catalog built right after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using ObjectBrowser.DRAMETRO;
using ObjectBrowser.EXCEL;
using ObjectBrowser.Environment;
using System.Xml;
using System.Xml.Serialization;

namespace ObjectBrowser
{
    /// <summary>
    /// Settings for one Excel catalog, filled by XmlSerializer from config.xml. Public fields map
    /// to elements of the same name, and any left unset stay null or 0.
    /// </summary>
    public class ExcelDbData
    {
        public string dbName;
        public string logoImagePath;
        public int dataformat;
        public int columnCount;
        public int modelNameColumnNum;
        public int modelCodeColumnNum;
        public int modelFileColumnNum;
    }

    public class Query
    {
        /// <summary>
        /// Order is Excel catalogs first, then DRAMETRO manufacturers, and FindProvider returns the
        /// first path match.
        /// </summary>
        public readonly List<IDataProvider> _dataproviders = new List<IDataProvider>();
        /// <summary>
        /// ProcessConfigFile replaces this for each Excel folder before that folder's catalog is
        /// built. Every replacement is a new instance, so no two catalogs share one object.
        /// </summary>
        public ExcelDbData _excelDatabaseData = new ExcelDbData();


        public Query()
        {
            // Loading happens in the constructor, so building a Query reads the registry and the
            // disk.
            LoadDatabases();
        }

        private void LoadDatabases()
        {
            // Clearing first lets ReloadDatabases run this again without keeping the old
            // providers.
            _dataproviders.Clear();

            ReadExcelDatabases();
            ReadDrametroDatabases();
        }
        


        /// <summary>
        /// Returns false and logs on any failure. Drametro_Version is assigned only when true is
        /// returned.
        /// </summary>
        private bool GetDatabaseKey(ref RegistryKey Drametro_Version)
        {
            // Both parent keys are closed in finally. Only the returned version key outlives this
            // call, and the caller must close it.
            RegistryKey software = null, Drametro_Neue_Medien = null;
            try
            {
                // get software
                software = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                if (software == null)
                {
                    CommonUtils.LogWriter.WriteToLog("GetDatabaseKey: Software == null");
                }

                // get current version
                Drametro_Neue_Medien = software.OpenSubKey("DRAMETRO NEUE MEDIEN");
                if (Drametro_Neue_Medien == null || Drametro_Neue_Medien.SubKeyCount == 0)
                {
                    if (Drametro_Neue_Medien == null)
                    {
                        CommonUtils.LogWriter.WriteToLog("GetDatabaseKey: Drametro_Neue_Medien == null");
                    }
                    else if (Drametro_Neue_Medien.SubKeyCount == 0)
                    {
                        CommonUtils.LogWriter.WriteToLog("GetDatabaseKey: Drametro_Neue_Medien.SubKeyCount == 0");
                    }
                    
                    throw new Exception("There is no DRAMETRO database installed!");
                }

                /* Es wird ganz oben in den Registry Einträgen nach der aktuellen Version gesucht.(Version 2.0) */
                RegistryKey drametroKey = null;
                bool bFoundRightVersion = false;
                int counter = 0;
                // Match on the subkey name, ignoring case as registry key names do (Mono's registry
                // gives them back in lower case); counter ends as its position in GetSubKeyNames.
                foreach (string str in Drametro_Neue_Medien.GetSubKeyNames())
                {
                    if (string.Equals(str, "Version 2.0", StringComparison.OrdinalIgnoreCase))
                    {
                        bFoundRightVersion = true;
                        break;
                    }
                    else
                    {
                        counter++;
                    }
                }
                if (bFoundRightVersion == false)
                {
                    CommonUtils.LogWriter.WriteToLog("GetDatabaseKey: bFoundRightVersion == false");
                    
                    throw new Exception("There is no DRAMETRO database installed!");
                }
                // Opens the matched entry by the name found at position counter in the listing.
                Drametro_Version = Drametro_Neue_Medien.OpenSubKey(Drametro_Neue_Medien.GetSubKeyNames()[counter]);
            }
            catch (Exception e)
            {
                CommonUtils.LogWriter.WriteToLog("GetDatabaseKey:" + e.Message);
                return false;
            }
            finally
            {
                if (Drametro_Neue_Medien != null) Drametro_Neue_Medien.Close();
                if (software != null) software.Close();
            }
            return true;
        }

        /// <summary>
        /// Adds one DrametroManufacturer per subkey whose Pfad directory exists and passes
        /// CheckFiles. Any exception silently ends the loop, keeping the providers added before it,
        /// and the version key is closed in finally.
        /// </summary>
        private void ReadDrametroDatabases()
        {
            RegistryKey Drametro_Version = null;
            try
            {
                if (GetDatabaseKey(ref Drametro_Version) == false)
                {
                    return;
                }

                string[] keynames = Drametro_Version.GetSubKeyNames();

                // for each manufacturer (something like MERO, JUNKERS etc.)
                for (int i = 0; i < keynames.Length; i++)
                {
                    using (RegistryKey subkey = Drametro_Version.OpenSubKey(keynames[i]))
                    {
                        // Get data
                        string name = (string)subkey.GetValue("Herstellername", "");
                        string path = (string)subkey.GetValue("Pfad", "");
                        // ToString lets the version be stored as a number as well as text.
                        string version = subkey.GetValue("Bestandsnummer", "").ToString();
                        // Log first database.
                        if (i == 0)
                        {
                            // Later manufacturers are checked below without logging here, though
                            // CheckFiles still logs the first item it finds missing.
                            if (Directory.Exists(path) == false)
                            {
                                CommonUtils.LogWriter.WriteToLog("ReadDrametroDatabases: !Directory.Exists(path): " + path);
                            }
                            if (!CheckFiles(path))
                            {
                                CommonUtils.LogWriter.WriteToLog("ReadDrametroDatabases: !CheckFiles(path): " + path);
                            }
                        }

                        // check if it exists on local machine
                        if (Directory.Exists(path) && CheckFiles(path))
                        {
                            _dataproviders.Add(new DrametroManufacturer(path, name, version, "DRAMETRO"));
                        }
                    }
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (Drametro_Version != null) Drametro_Version.Close();
            }
        }

        /// <summary>
        /// Reads HKCU\SOFTWARE\GalvaRix\ObjectBrowser. XlsFilesPath falls back to
        /// Globals.XLS_DIRECTORY only when the key exists but the value does not; a missing key
        /// means no Excel catalogs at all.
        /// </summary>
        private void ReadExcelDatabases()
        {
            try
            {
                using (RegistryKey software = Registry.CurrentUser.OpenSubKey("SOFTWARE"))
                {
                    if (software == null)
                        return;

                    using (RegistryKey galvarix = software.OpenSubKey("GalvaRix"))
                    {
                        if (galvarix == null)
                            return;
                        using (RegistryKey info = galvarix.OpenSubKey("ObjectBrowser"))
                        {
                            if (info == null)
                                return;

                            String location = info.GetValue("XlsFilesPath", Globals.XLS_DIRECTORY).ToString();
                            if (Directory.Exists(location) == false)
                            {
                                return;
                            }

                            String[] companies = Directory.GetDirectories(location);
                            for (int i = 0; i < companies.Length; i++)
                            {
                                String[] xlsFiles = Directory.GetFiles(companies[i], "*.xls");
                                // Folders with no .xls file, or with several, are skipped.
                                if (xlsFiles.Length == 1)
                                {
                                    //Get the name of the manufacturer
                                    String[] pathParts = companies[i].Split(new char[] { '\\' });
                                    String manufacturer = pathParts[pathParts.Length - 1].ToLower();
                                    // Must run before the catalog is created, because the catalog
                                    // receives _excelDatabaseData. If config.xml is missing or
                                    // unreadable, that field holds the defaults, not the prior
                                    // folder's settings.
                                    ProcessConfigFile(companies[i] + "\\config.xml");
                                    _dataproviders.Add(new ExcelCatalog(xlsFiles[0], _excelDatabaseData));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ProcessConfigFile(string configpath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ExcelDbData));
                using(TextReader reader = new StreamReader(configpath))
                {
                    // DTD processing is prohibited and no resolver is set, so the XML cannot pull
                    // in external content.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        _excelDatabaseData = (ExcelDbData)serializer.Deserialize(xmlReader);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing file, leaves the defaults in place.
                _excelDatabaseData = new ExcelDbData();
            }
        }

        /// <summary>
        /// Checks a manufacturer folder's layout. D:\DB\X\ is trimmed to D:\DB\X, giving name X and
        /// root D:\DB\. It then needs the X directory holding X_Geo.mdb and X_Var.mdb, a MAT
        /// subfolder, and MM\X.jpg. The first missing item is logged and gives false.
        /// </summary>
        private bool CheckFiles(string dbpath)
        {
             //If the string ends with a slash, we need to remove it first
            if (dbpath.EndsWith("\\"))
            {
                dbpath = dbpath.TrimEnd(CommonUtils.Path.DirectorySeparatorCharacters);
            }
            int lastpathInx = dbpath.LastIndexOf('\\') + 1;
            // With no backslash the index is 0, so C: gives false; an empty segment after the last
            // backslash also gives false.
            if (lastpathInx == 0 || dbpath.Length <= lastpathInx)
            {
                return false;
            }

            string manufacturername = dbpath.Substring(lastpathInx);
            string rootpath = dbpath.Substring(0, lastpathInx);

            string manpath = Path.Combine(rootpath, manufacturername);
            string geoPath = Path.Combine(Path.Combine(rootpath, manufacturername), string.Format("{0}_Geo.mdb", manufacturername));
            string varPath = Path.Combine(Path.Combine(rootpath, manufacturername), string.Format("{0}_Var.mdb", manufacturername));
            string matPath = Path.Combine(manpath, "MAT");
            string mmPath = Path.Combine(Path.Combine(manpath, "MM"), string.Format("{0}.jpg", manufacturername));

            if (Directory.Exists(manpath) == false)
            {
                CommonUtils.LogWriter.WriteToLog("CheckFiles: " + manpath);
                return false;
            }
            if (File.Exists(geoPath) == false)
            {
                CommonUtils.LogWriter.WriteToLog("CheckFiles: " + geoPath);
                return false;
            }
            if (File.Exists(varPath) == false)
            {
                CommonUtils.LogWriter.WriteToLog("CheckFiles: " + varPath);
                return false;
            }
            if (Directory.Exists(matPath) == false)
            {
                CommonUtils.LogWriter.WriteToLog("CheckFiles: " + matPath);
                return false;
            }
            if (File.Exists(mmPath) == false)
            {
                CommonUtils.LogWriter.WriteToLog("CheckFiles: " + mmPath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares registry path-to-version pairs with the loaded DRAMETRO providers. Any difference
        /// in count, path or version gives true. Errors give false, and so do two registry entries
        /// with the same Pfad, because Add then throws.
        /// </summary>
        public bool CheckingForNewDatabases()
        {
            RegistryKey Drametro_Version = null;
            try
            {
                if (GetDatabaseKey(ref Drametro_Version) == false)
                {
                    return false;
                }

                string[] keynames = Drametro_Version.GetSubKeyNames();
                Dictionary<string, string> databasesFromRegistry = new Dictionary<string, string>();

                // for each manufacturer and (something like MERO, JUNKERS etc.)
                for (int i = 0; i < keynames.Length; i++)
                {
                    RegistryKey subkey = Drametro_Version.OpenSubKey(keynames[i]);
                    try
                    {
                        // Get data
                        string path = (string)subkey.GetValue("Pfad", "");
                        string version = subkey.GetValue("Bestandsnummer", "").ToString();
                        // check if it exists on local machine
                        if (Directory.Exists(path))
                        {
                            databasesFromRegistry.Add(path, version);
                        }
                    }
                    finally
                    {
                        if (subkey != null)
                            subkey.Dispose();
                    }
                }

                // load databases from memory
                Dictionary<string, string> cachedDatabases = new Dictionary<string, string>();
                // Only DrametroManufacturer providers take part; Excel catalogs are left out of
                // the comparison.
                foreach (IDataProvider dp in _dataproviders)
                {
                    if (dp is DrametroManufacturer)
                    {
                        cachedDatabases.Add(dp.GetPath(), dp.GetVersion());
                    }
                }
               
                // Cached {A: 3} against registry {A: 3, B: 1} gives true here on count; against
                // {A: 4} it gives true at the version check below.
                if (cachedDatabases.Count != databasesFromRegistry.Count)
                {
                    return true;
                }
                foreach (KeyValuePair<string, string> entry in cachedDatabases)
                {
                    if (!databasesFromRegistry.ContainsKey(entry.Key))
                    {
                        return true;
                    }
                    if (databasesFromRegistry[entry.Key] != entry.Value)
                    {
                        return true;
                    }
                    // Each matched key is removed, so the registry map keeps only entries the
                    // cache lacks. With equal counts and every key matched, it ends empty and the
                    // result is false.
                    databasesFromRegistry.Remove(entry.Key);
                }

                // check if there were more values in registered databases than in the cached list
                return (databasesFromRegistry.Count != 0);
            }
            catch (Exception )
            {
                return false;
            }
            finally
            {
                if (Drametro_Version != null) Drametro_Version.Close();
            }
        }


        /// <summary>
        /// Stops the session, rebuilds the provider list and starts the session again, in that
        /// order. An exception in any step is logged and the later steps are skipped, so a failure
        /// before StartSession leaves the session stopped.
        /// </summary>
        public void ReloadDatabases()
        {
            try
            {
                SessionEnvironment.KillSession();
                LoadDatabases();
                SessionEnvironment.StartSession();
            }
            catch (Exception ex)
            {
                CommonUtils.LogWriter.WriteToLog("Exception in : ReloadDatabases" + ex.Message);
            }
        }


        /// <summary>
        /// Pending standard preview requests are cleared through SessionEnvironment first, then
        /// each provider resets its worklist.
        /// </summary>
        public void ResetProviders()
        {
            // reset the worklist of each data provider
            SessionEnvironment.ClearStandardPreviewRequestQueues();
            _dataproviders.ForEach(dp => dp.ResetWorklist());
        }


        /// <summary>
        /// Find runs on all providers at once, and this returns only after every one has finished.
        /// Exceptions from providers come back together as an AggregateException, and the results
        /// are read afterwards through Items.
        /// </summary>
        public void ExecuteQuery(string querystring , bool searchCollections)
        {
            // Parallel processing of data providers.
            Parallel.ForEach(_dataproviders, dp => dp.Find(querystring, searchCollections));
        }

        /// <summary>
        /// Each read builds a new list, with items in provider order: Excel catalogs first, then
        /// DrametroManufacturers.
        /// </summary>
        public List<IItem> Items
        {
            get
            {
                List<IItem> items = new List<IItem>();
                _dataproviders.ForEach(dp => items.AddRange(dp.Items));
                return items;
            }
        }

        /// <summary>
        /// Compares path exactly, case-sensitive, with each provider's GetPath. The first match
        /// wins, and null is returned when none matches.
        /// </summary>
        public IDataProvider FindProvider(string path)
        {
            for (int i = 0; i < _dataproviders.Count; i++)
            {
                if (path == _dataproviders[i].GetPath())
                {
                    return _dataproviders[i];
                }
            }
            return null;
        }

        public bool HasProviders()
        {
            return (_dataproviders.Count > 0);
        }

        public int GetProviderCount()
        {
            return _dataproviders.Count;
        }
    }
}
