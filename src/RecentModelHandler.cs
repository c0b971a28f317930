/*
 * Keeps up to ten recently opened models and mirrors them to the XML file at
 * Globals.RECENTMODELSFILE. SaveRecentModel turns a DRAMETRO, Excel or OLI model into its provider
 * path plus an ordered list of constructor values. LoadRecentModels reverses this: it looks up
 * each provider through the Query and rebuilds the models in the browser. The parameter order
 * written for each model type must match the indexes read back. The list is saved after each new
 * entry and again from the finalizer.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace ObjectBrowser
{
    public class RecentModelHandler
    {
        /// <summary>
        /// The public fields and the parameterless constructor let XmlSerializer write and read
        /// this type. Equality, which List.Contains uses, requires the same provider path and
        /// element-wise equal parameters.
        /// </summary>
        public class RecentModelData : IEquatable<RecentModelData>
        {
            public RecentModelData()
            {
                _params = new List<object>();
                _dataProvider = "";
            }
            public string _dataProvider;
            public List<object> _params;
            public bool Equals(RecentModelData other)
            {
                if (_dataProvider == other._dataProvider && EqualParams(other))
                {
                    return true;
                }
                return false;
            }

            private bool EqualParams(RecentModelData other)
            {
                if (_params.Count != other._params.Count)
                {
                    return false;
                }
                for (int i = 0; i < _params.Count; i++)
                {
                    // Boxed values are compared with Equals, so a boxed int 5 equals another boxed
                    // int 5.
                    if (!_params[i].Equals(other._params[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
        };

        private const int _maxModels = 10;
        private Query _query;
        private List<RecentModelData> _recentModels = new List<RecentModelData>();

        public RecentModelHandler(Query query)
        {
            _query = query;
        }

        public void SaveRecentModel(IBrowsable model)
        {
            // The oldest entry is removed before the duplicate check, so saving a model that is
            // already in a full list leaves nine entries.
            if (_recentModels.Count == _maxModels)
            {
                _recentModels.RemoveAt(0);
            }

            DRAMETRO.DrametroModel drametroModel = model as DRAMETRO.DrametroModel;
            EXCEL.ExcelModel excelModel = model as EXCEL.ExcelModel;
            OLI.OliModel oliModel = model as OLI.OliModel;

            RecentModelData data = new RecentModelData();
            if (drametroModel != null)
            {
                // The order is ObjectID, Name, ID, Height; the loader casts these to int, string,
                // string and double for the DrametroModel constructor.
                data._dataProvider = drametroModel.DataProvider.GetPath();

                data._params.Add(drametroModel.ObjectID);
                data._params.Add(drametroModel.Name);
                data._params.Add(drametroModel.ID);
                data._params.Add(drametroModel.Height);
            }
            else if (excelModel != null)
            {
                data._dataProvider = excelModel.DataProvider.GetPath();

                // The order is Line, Name, ID, SheetName, ModelFile; the loader passes them in the
                // order 0, 3, 1, 2, 4.
                data._params.Add(excelModel.Line);
                data._params.Add(excelModel.Name);
                data._params.Add(excelModel.ID);
                data._params.Add(excelModel.SheetName);
                data._params.Add(excelModel.ModelFile);
            }
            else if(oliModel != null)
            {
                data._dataProvider = oliModel.DataProvider.GetPath();
                // The loader uses only the path and TimeID; the third entry is a fixed string
                // literal.
                data._params.Add(oliModel.Index.Path);
                data._params.Add(oliModel.Index.TimeID);
                data._params.Add("oliItem.SortingParameters.Name");
            }

            // A model of any other type produces an entry with an empty provider and no
            // parameters; it is stored at most once because equal entries are not added again.
            if (!_recentModels.Contains(data))
            {
                _recentModels.Add(data);
                SaveModels();
            }
        }

        public void LoadRecentModels(UserInterface.ctrlObjectBrowser browser)
        {
            // If the file is missing, the directory and an empty file are created and the current
            // in-memory list is written to it.
            if (!File.Exists(Globals.RECENTMODELSFILE))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Globals.RECENTMODELSFILE));
                FileStream fs = File.Create(Globals.RECENTMODELSFILE);
                fs.Close();
                SaveModels();
            }
            else
            {
                try
                {

                    // The file contents replace the in-memory list. Reading rejects DTDs and
                    // resolves no external resources. Any failure, such as a type mismatch in a
                    // cast, stops the loop; models already added to the browser stay there.
                    _recentModels.Clear();
                    XmlSerializer deserializer = new XmlSerializer(typeof(List<RecentModelData>));
                    using (TextReader textReader = new StreamReader(Globals.RECENTMODELSFILE))
                    using (XmlReader xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        _recentModels = (List<RecentModelData>)deserializer.Deserialize(xmlReader);
                    }

                    for (int i = 0; i < _recentModels.Count; i++)
                    {
                        RecentModelData data = _recentModels[i];
                        IDataProvider dp = _query.FindProvider(data._dataProvider);
                        // If FindProvider returns null or another type, every 'as' test fails and
                        // the entry is skipped.
                        if (dp as DRAMETRO.DrametroManufacturer != null)
                        {
                            browser.Add(new DRAMETRO.DrametroModel(dp as DRAMETRO.DrametroManufacturer, (int)data._params[0],
                                (string)data._params[1], (string)data._params[2], (double)data._params[3]));
                        }
                        else if (dp as EXCEL.ExcelCatalog != null)
                        {
                            browser.Add(
                                new EXCEL.ExcelModel(dp as EXCEL.ExcelCatalog, (int)data._params[0],
                                (string)data._params[3], (string)data._params[1], (string)data._params[2], (string)data._params[4]));
                        }
                        else if (dp as OLI.OliCatalog != null)
                        {
                            browser.Add(new OLI.OliModel(dp as OLI.OliCatalog, (string)data._params[0], (int)data._params[1]));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs on the finalizer thread at a time the runtime chooses, so the last save is not tied
        /// to any call.
        /// </summary>
        ~RecentModelHandler()
        {
            SaveModels();
        }

        /// <summary>
        /// Overwrites the whole file with the current list and ignores write failures.
        /// </summary>
        void SaveModels()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<RecentModelData>));
                using (TextWriter textWriter = new StreamWriter(Globals.RECENTMODELSFILE))
                {
                    serializer.Serialize(textWriter, _recentModels);
                }
            }
            catch (Exception)
            {
            }
        }
    };
}
