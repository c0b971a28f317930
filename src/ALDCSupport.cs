/*
 * Exposes the object browser to the host's design center through a cursor-style API over one
 * shared Query. StartSession creates a fresh Query, sets the static CALLFROMDESIGNCENTER flag and
 * starts the environment session, and StopSession clears both flags. ExecuteQuery, Find,
 * ExtractManufacturer and ExtractCollection each reset the providers and fill a list. The
 * GetNext... methods then read the entry at _itemcounter, which the caller positions with
 * ResetItemCounter and IncItemCounter, and they dispatch on Drametro or Excel types. Preview paths
 * that are handed out are recorded and deleted on finalization. DownloadObjectIntoArchLine exports
 * a Drametro object to 3ds and places it in the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CommonUtils;
using System.Windows.Forms;
using ObjectBrowser;
using ObjectBrowser.Environment;
using ObjectBrowser.DRAMETRO;
using ObjectBrowser.EXCEL;
using ObjectBrowser.UserInterface;
namespace ObjectBrowser
{
    /// <summary>
    /// Class for Support Design Center dll resource.
    /// </summary>
    public class ALDCSupport : IALDCSupport
    {
        // For indication that the called is from DC, not via navigation tool
        public static bool CALLFROMDESIGNCENTER = false;
        // Module handle of the host application
        public static IntPtr ARCHlineModule;
        // Constructor
        public ALDCSupport()
        {
            // The field is static and shared by all instances, so each construction overwrites it
            // and the latest value is the one read.
            ARCHlineModule = CommonUtils.Interop.GetModuleHandle(null);
        }
        // Destructor
        ~ALDCSupport()
        {
            // Runs on finalization and removes every preview file that GetNextFindResultPreview
            // registered.
            DeleteExtractedFiles();
            _sessionStarted = false;
        }
        // Start a session
        public void StartSession()
        {
            // The new Query replaces any previous one, so results from an earlier session are
            // dropped.
            _query = new Query();
            CALLFROMDESIGNCENTER = true;    
            SessionEnvironment.StartSession();
            _sessionStarted = true;
       
        }
        // Stop a session
        public void StopSession()
        {
            // The Query and its results are kept after the session ends, until the next
            // StartSession replaces them.
            SessionEnvironment.StopSession();
            _sessionStarted = false;
            CALLFROMDESIGNCENTER =false;
        }

        // update the preview bitmap in the design center
        public static void SignPreviewGenerated(IHasPreview item)
        {
            // The bitmap path goes through Zip.GetFile before the host is asked to refresh its
            // preview, so the refresh follows that call.
            Zip.GetFile(item.BitmapPath);
            ArchlineXP.RefreshPreviewInDC(item.BitmapPath);
        }
        // The main function which executes query via DLL
        private Query _query;
        public void ExecuteQuery(string querystring, bool searchCollections)
        {
            // Starts the environment session on demand when StartSession has not run, so the host
            // can query without opening a session first.
            if (!_sessionStarted)
                SessionEnvironment.StartSession();
            // Providers are reset before each query, as Find and both extract methods also do.
            Query.ResetProviders();
            Query.ExecuteQuery(querystring, searchCollections);
        }
        // Get count of available data providers
        public int GetProviderCount()
        {
            return Query.GetProviderCount();
        }
        // Iterate providers - counter
        private bool _sessionStarted;
        /// <summary>
        /// One cursor serves every GetNext... method, whether it reads providers, collections or
        /// find results. No query resets it, so the caller calls ResetItemCounter before walking a
        /// new list.
        /// </summary>
        private int _itemcounter;
        // Next prov. logo
        public string GetNextDataProviderLogo()
        {
            // Valid indices run from 0 to count-1. With 3 providers, a counter of 3 or a negative
            // counter yields an empty string instead of an exception.
            if (_itemcounter >= Query.GetProviderCount() || _itemcounter < 0) return "";
            return Query._dataproviders[_itemcounter].GetLogoPath();
        }
        // Next prov. path
        public string GetNextDataProviderPath()
        {
            if (_itemcounter >= Query.GetProviderCount() || _itemcounter < 0) return "";
            return Query._dataproviders[_itemcounter].GetPath();
        }
        // public function for incrementing iteration counter over data-providers
        public void IncItemCounter()
        {
            // There is no upper bound here; once the counter passes the end of the list, the
            // getters return an empty string or null.
            _itemcounter++;
        }
        // reset object for subsequent iterating 
        public void ResetItemCounter()
        {
            _itemcounter = 0;
        }
        // name of manufacturer/collection we are iterating across 
        private IDataProvider _currManufacturer;
        // Delete all extracted files 
        private void DeleteExtractedFiles()
        {
            // Each failed delete is swallowed so that one locked file does not stop the others,
            // and the list is emptied either way.
            foreach (string file in _extractedFiles)
            {
                try { File.Delete(file); }
                catch { }
            }
            _extractedFiles.Clear();
        }
        // Extracting the manufacturer
        public void ExtractManufacturer(string path)
        {
            if (!_sessionStarted)
                SessionEnvironment.StartSession();
            Query.ResetProviders();
            // When the lookup fails, _currManufacturer becomes null, so the collection getters
            // return empty strings and the count returns -1.
            _currManufacturer = Query.FindProvider(path);
            if (_currManufacturer == null) return;
            _currManufacturer.ExtractManufacturer();
        }
        // Extracting the collection
        public void ExtractCollection(string manufacturer, string id)
        {
            if (!_sessionStarted)
                SessionEnvironment.StartSession();
            Query.ResetProviders();
            _currManufacturer = Query.FindProvider(manufacturer);
            if (_currManufacturer == null) return;
            // Drametro collections are addressed by a numeric ID, converted with Convert.ToInt32,
            // which throws on non-numeric text. Excel sheets are addressed by the sheet name that
            // ExcelSheet.GetID returns. Any other provider type is left untouched.
            if (_currManufacturer is DrametroManufacturer) {
                DrametroManufacturer drametro = _currManufacturer as DrametroManufacturer;
                drametro.ExtractCollection(System.Convert.ToInt32(id));
            }
            else if (_currManufacturer is ExcelCatalog) {
                ExcelCatalog excelCatalog = _currManufacturer as ExcelCatalog;
                excelCatalog.ExtractSheet(id);
            }
        }
        // Name of the n-th collection inside manufacturer
        public string GetNextCollectionNameFromManufacturer() {
            if (_currManufacturer == null) return "";
            // The range check uses GetWorkListCount. Entries that are neither a Drametro
            // collection nor an Excel sheet yield an empty string.
            int count = _currManufacturer.GetWorkListCount();
            if (_itemcounter >= count || _itemcounter < 0) return "";
			if (_currManufacturer.Items[_itemcounter] is DrametroCollection) {
				DrametroCollection coll = _currManufacturer.Items[_itemcounter] as DrametroCollection;
				return coll.GetName();
			} else if (_currManufacturer.Items[_itemcounter] is ExcelSheet) {
				ExcelSheet coll = _currManufacturer.Items[_itemcounter] as ExcelSheet;
				return coll.GetName();
			}
            return "";
        }
        // ID of the n-th collection inside manufacturer
        public string GetNextCollectionIDFromManufacturer() {
            if (_currManufacturer == null) return "";
            int count = _currManufacturer.GetWorkListCount();
            if (_itemcounter >= count || _itemcounter < 0) return "";
			if (_currManufacturer.Items[_itemcounter] is DrametroCollection) {
				DrametroCollection coll = _currManufacturer.Items[_itemcounter] as DrametroCollection;
				return coll.GetID();
			} else if (_currManufacturer.Items[_itemcounter] is ExcelSheet) {
				ExcelSheet coll = _currManufacturer.Items[_itemcounter] as ExcelSheet;
				return coll.GetID();
			}
            return "";
        }
        // Number of collections in a manufacturer
        public int GetCollectionCountFromManufacturer() {
            // A value of -1 means no manufacturer was extracted or found, while a found
            // manufacturer with no collections gives 0.
            if (_currManufacturer == null) return -1;
            return _currManufacturer.Items.Count;
        }
        // Just search for objects 
        public void Find(string pattern)
        {
            if (!_sessionStarted)
                SessionEnvironment.StartSession();
            Query.ResetProviders();
            // Does the same as ExecuteQuery with searchCollections set to false.
            Query.ExecuteQuery(pattern,false);
        }
        // Result count of search-objects
        public int GetFindResultCount()
        {
            return Query.Items.Count;
        }
        // Name of the data provider from which came actual item in the search result
        public string GetNextFindResultDataProvider()
        {
            int count = Query.Items.Count;
            if (_itemcounter >= count || _itemcounter < 0) return "";
            // Only Drametro and Excel models are recognised; any other entry yields an empty
            // string.
            if (Query.Items[_itemcounter] is DrametroModel) {
                DrametroModel model = Query.Items[_itemcounter] as DrametroModel;
                return model.DataProvider.GetPath();
            } else if (Query.Items[_itemcounter] is ExcelModel) {
                ExcelModel model = Query.Items[_itemcounter] as ExcelModel;
                return model.DataProvider.GetPath();
            }
            return "";
        }
        public string[] GetNextFindResultDataSheet()
        {
            int count = Query.Items.Count;
            // Returns null when out of range, for Excel models and for any other type; only
            // Drametro models yield a data sheet here.
            if (_itemcounter >= count || _itemcounter < 0) return null;
            if (Query.Items[_itemcounter] is DrametroModel) {
                DrametroModel model = Query.Items[_itemcounter] as DrametroModel;
		        return model.DataSheet.GetArrayOfValues();
            } else if (Query.Items[_itemcounter] is ExcelModel) {
                return null;
            }
            return null;
        }
        // Default logo of the n-th item
        public string GetNextFindResultDefaultLogo()
        {
            int count = Query.Items.Count;
            // Unlike the provider getter, this getter and the name and ID getters return null
            // rather than an empty string when out of range.
            if (_itemcounter >= count || _itemcounter < 0) return null;
            if (Query.Items[_itemcounter] is DrametroModel) {
                DrametroModel model = Query.Items[_itemcounter] as DrametroModel;
                return model.DataProvider.GetLogoPath();
            } else if (Query.Items[_itemcounter] is ExcelModel) {
                ExcelModel model = Query.Items[_itemcounter] as ExcelModel;
                return model.DataProvider.GetLogoPath();
            }
            return null;
        }
        // Name of the n-th item
        public string GetNextFindResultName()
        {
            int count = Query.Items.Count;
            if (_itemcounter >= count || _itemcounter < 0) return null;
            if (Query.Items[_itemcounter] is DrametroModel) {
                DrametroModel model = Query.Items[_itemcounter] as DrametroModel;
                return model.GetModelNameForArchline();
            } else if (Query.Items[_itemcounter] is ExcelModel) {
                ExcelModel model = Query.Items[_itemcounter] as ExcelModel;
                return model.GetModelNameForArchline();
            }
            return null;
        }
        public string GetNextFindResultID()
        {
            int count = Query.Items.Count;
            if (_itemcounter >= count || _itemcounter < 0) return null;
            // Drametro results are identified by ObjectID and Excel results by line number.
            // DownloadObjectIntoArchLine accepts only the Drametro form and converts it back with
            // Convert.ToInt32.
            if (Query.Items[_itemcounter] is DrametroModel) {
                DrametroModel model = Query.Items[_itemcounter] as DrametroModel;
		        return model.ObjectID.ToString();
		    } else if (Query.Items[_itemcounter] is ExcelModel) {
                ExcelModel model = Query.Items[_itemcounter] as ExcelModel;
		        return model.Line.ToString();
            }
			return null;
        }
        // Path to n-th item preview
        public string GetNextFindResultPreview()
        {
            int count = Query.Items.Count;
            if (_itemcounter >= count || _itemcounter < 0) return "";
            if (Query.Items[_itemcounter] is DrametroModel) {
                DrametroModel model = Query.Items[_itemcounter] as DrametroModel;
                // Every call registers the path again, so repeated calls for one item add
                // duplicates. File.Delete does not throw for a file that is already gone, so the
                // extra deletes do no harm.
                _extractedFiles.Add(model.BitmapPath); // to delete it from hard disk later
                return model.BitmapPath;
            } else if (Query.Items[_itemcounter] is ExcelModel) {
                ExcelModel model = Query.Items[_itemcounter] as ExcelModel;
                _extractedFiles.Add(model.BitmapPath); // to delete it from hard disk later
                return model.BitmapPath;
            }
            return "";
        }
        public void DownloadObjectIntoArchLine(string manufacturer, string objectID)
        {
            // Unlike the other entry points, this one neither starts a session nor resets
            // providers before the lookup.
            IDataProvider provider = this.Query.FindProvider(manufacturer);
            
            if (provider == null)
                return;
            try
            {
                // Only a Drametro provider can deliver a placeable object; for any other provider
                // the method returns without effect.
                DrametroManufacturer drametro = provider as DrametroManufacturer;
                if (drametro == null)
                    return;
                ItemDataSheet itemDataSheet = drametro.CreateDataSheet(Convert.ToInt32(objectID));
                // Without Accutrans model data there is nothing to export, so the method returns
                // before the viewer module is started.
                if ((itemDataSheet == null) || (itemDataSheet.AccutransModelData == null))
                    return;
                string[] extFiles = itemDataSheet.AccutransModelData.ExternalFiles;
                // The module is started, then the model is assigned and read into the viewer by
                // Show, and only after that exported. Each early return below stops the module
                // again.
                ModelPreviewPanel.StartAccutransModule();
                ModelPreviewPanel._model3dViewer.Model = itemDataSheet.AccutransModelData;
                ModelPreviewPanel._model3dViewer.Show();
                // A null path means the export produced no file, so nothing is placed.
                string model3dsPath = ModelPreviewPanel._model3dViewer.ExportTo3ds(objectID, extFiles);
                if (model3dsPath == null)
                {
                    ModelPreviewPanel.StopAccutransModule();
                    return;
                }
                String[] params_of_the_object = itemDataSheet.GetArrayOfValues();
                if (params_of_the_object == null)
                {
                    ModelPreviewPanel.StopAccutransModule();
                    return;
                }
                // These are fixed positions in the data sheet values: 0 is brand, 1 collection
                // name, 2 article number and 3 relative height. An array with fewer than four
                // entries throws IndexOutOfRangeException, which is not caught here.
                const int articleNumberIndex = 2;
                const int brandIndex = 0;
                const int collectionNameIndex = 1;
                const int relativeHeightIndex = 3;
                
			    ArchlineXP.PositObject(
                    model3dsPath, itemDataSheet.Description,
                    params_of_the_object[articleNumberIndex],
                    params_of_the_object[collectionNameIndex],
                    params_of_the_object[brandIndex],
                    params_of_the_object[relativeHeightIndex].ToDouble());
                ModelPreviewPanel.StopAccutransModule();
			}		
			catch (System.InvalidCastException)
			{
				// An InvalidCastException ends the call silently. Other exceptions, such as a
				// FormatException from a non-numeric objectID, propagate after the finally block.
				return;
			}
			finally
			{
				// Also when the export or the placement throws.
				ModelPreviewPanel.StopAccutransModule();
			}
        }
        /// <summary>
        /// key points for designcenter-dll connection
        /// </summary>
        private Query Query
        {
            // Created on first use when StartSession has not run; StartSession later replaces it
            // with a fresh Query.
            get { if (_query == null) _query = new Query(); return _query; }
        }
        // Extracted files list
		List<string> _extractedFiles = new List<string>();
       
    }
}
