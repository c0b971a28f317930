/*
 * Reads one DRAMETRO catalogue over OLE DB from the folder's _Geo.mdb file and passes its
 * collections and models to AddToWorklist. The constructor splits the path into directory and
 * catalogue name, reads the Info table into a version string, and then loads model counts for each
 * collection. Those counts come from a dtbinfo text file under the preview directory for that
 * version if it exists; otherwise a grouped query computes them and writes the file. The search
 * and extraction methods share one connection and open and close it around their queries, while
 * CreateDataSheet uses its own connection under a lock. Model geometry comes from a zipped VRML
 * cache keyed by object id, and DrametroModelBuilder builds it when the cache has no entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Drawing;
using System.Data.OleDb;
using System.Linq;
using System.Text.RegularExpressions;
using ObjectBrowser.AccutransDll;
using ObjectBrowser.UserInterface;

namespace ObjectBrowser.DRAMETRO
{
    /// <summary>
    /// Data provider over one DRAMETRO catalogue folder; the path names that folder, and the Access
    /// files inside it are named after the folder itself.
    /// </summary>
    class DrametroManufacturer : DataProvider<Item<DrametroManufacturer>>
    {
        /// <summary>
        /// Serializes CreateDataSheet calls; each call still opens and disposes its own connection.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Keeps only Objekt rows whose ObjektID appears in ObjektHatBaugruppe. The same fragment
        /// goes into the count query, the model search and the collection listing, so all three
        /// apply one rule to which models count.
        /// </summary>
        private readonly string _filter_to_valid_models = "ObjektID IN (SELECT ObjektID FROM [ObjektHatBaugruppe])";

        /// <summary>
        /// Maps a collection id (the ObjektTyp value) to its number of valid models. A collection
        /// missing from this map is reported empty by IsEmptyCollection and is not listed.
        /// </summary>
        private SortedDictionary<int, int> _relevantCollections = new SortedDictionary<int, int>();
        private SortedDictionary<int, string> _vrmlDataCache = new SortedDictionary<int, string>();
        /// <summary>
        /// Subfolder of the catalogue folder that is handed to the model builder as its texture
        /// path.
        /// </summary>
        private static readonly string _texture_directory_name = "MAT";
        /// <summary>
        /// Subfolder of the catalogue folder that holds &lt;catalogue name&gt;.jpg, which is used
        /// as the logo.
        /// </summary>
        private static readonly string _logo_directory_name = "MM";

        /// <summary>
        /// Shared by the search and extraction methods, which open it before a query and close it
        /// afterwards. The constructor points it at the _Geo.mdb file.
        /// </summary>
        private OleDbConnection _connection = new OleDbConnection();

        private readonly string _drametro_directory;
        private readonly string _db_name;
        private string _manufacturerName;

        /// <summary>
        /// Holds the Info row's values joined by '-', or "" if they could not be read. It names the
        /// preview directory that holds both the dtbinfo file and the VRML cache.
        /// </summary>
        private string _strDatabaseVersion = "";

        /// <summary>
        /// These labels are translated once, when the type is initialized, and every data sheet
        /// reuses them.
        /// </summary>
        private static string _mfProperty = ArchlineXP.TranslateStringFromEngToNat("Brand", 1);
        private static string _collProperty = ArchlineXP.TranslateStringFromEngToNat("Collection name", 1);
        private static string _articleProperty = ArchlineXP.TranslateStringFromEngToNat("Article number", 1);
        private static string _descrProperty = ArchlineXP.TranslateStringFromEngToNat("Description", 1);
        private static string _relHeiProperty = ArchlineXP.TranslateStringFromEngToNat("Relative height", 1);

        public string DatabaseVersion
        {
            get
            {
                return _strDatabaseVersion;
            }
        }

        /// <summary>
        /// The order matters: the connection string needs GeoMdbPath, which is built from the two
        /// fields set above it, and GetCollectionsInfo needs the version string for InfoFilePath,
        /// so GetDatabaseVersion must run first.
        /// </summary>
        public DrametroManufacturer(string path, string manufacturerName, string version, string threadname)
            : base(path, version, threadname)
        {
            // Trimming the trailing separator makes LastIndexOf find the backslash before the
            // folder name; for example, "C:\Drametro\Foo\" becomes "C:\Drametro\Foo".
            if (path.EndsWith("\\"))
            {
                path = path.TrimEnd(CommonUtils.Path.DirectorySeparatorCharacters);
            }

            // With "C:\Drametro\Foo", name_index points after the last backslash, giving _db_name
            // "Foo" and _drametro_directory "C:\Drametro\".
            int name_index = path.LastIndexOf('\\') + 1;
            // If the path has no backslash, name_index is 0, so _db_name is the whole path and
            // _drametro_directory is "".
            _db_name = path.Substring(name_index);
            _drametro_directory = path.Substring(0, name_index);

            // Uses the same connection string that CreateDataSheet builds for its private
            // connection.
            _connection.ConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password=;", GeoMdbPath);
            _manufacturerName = manufacturerName;
            GetDatabaseVersion();
            GetCollectionsInfo();
        }

        /// <summary>
        /// An empty pattern yields the whole manufacturer as a single node. Otherwise
        /// searchCollections chooses between a search over collection rows and a search over model
        /// rows.
        /// </summary>
        public override void Find(string pattern, bool searchCollections)
        {
            if (pattern.Length == 0)
            {
                FindCollections("");
            }
            else
            {
                if (searchCollections)
                {
                    FindCollections(pattern);
                }
                else
                {
                    FindInCollections(pattern);
                }
            }
        }

        /// <summary>
        /// Returns null when the jpg is absent, so callers must allow for a provider without a
        /// logo.
        /// </summary>
        protected override System.Drawing.Image CreateLogo()
        {
            string logoPath = _drametro_directory + _db_name + '\\' + _logo_directory_name + '\\' + _db_name + ".jpg";
            if (File.Exists(logoPath))
            {
                return Image.FromFile(Path.GetFullPath(logoPath));
            }
            return null;
        }

        /// <summary>
        /// Builds the same path as CreateLogo and returns it even when no file exists there.
        /// </summary>
        public override string GetLogoPath()
        {
            return _drametro_directory + _db_name + '\\' + _logo_directory_name + '\\' + _db_name + ".jpg";
        }

        /// <summary>
        /// For a non-empty pattern, matches the pattern against every column of ObjektTyp and adds
        /// a DrametroCollection, carrying its cached model count, for each matching row that has
        /// valid models. Any exception ends the scan, and collections already added stay in the
        /// worklist.
        /// </summary>
        void FindCollections(string pattern)
        {
            try
            {
                if (pattern.Length == 0)
                {
                    AddToWorklist(new Manufacturer<DrametroManufacturer>(this));
                    return;
                }
                OpenConnection();
                //  Filter Collections
                string filter = GetWhereClauseByTable("ObjektTyp", pattern);

                OleDbCommand command;

                //  Query Collections
                command = new OleDbCommand("SELECT * FROM [ObjektTyp] WHERE " + filter + ';', _connection);
                OleDbDataReader collectionReader = command.ExecuteReader();
                int CollectionIndex = 0;
                while (collectionReader.Read())
                {
                    int fieldCount = collectionReader.FieldCount;
                    // SELECT * is read by position, so column 0 must be the integer id and column
                    // 1 the name.
                    int id = collectionReader.GetInt32(0);
                    string name = collectionReader.GetString(1);

                    int modelCount = 0;
                    // modelCount is filled from the cached counts, and collections without valid
                    // models are skipped. For example, with {5: 12}, the row with id 5 is added
                    // with 12 models.
                    if (!IsEmptyCollection(id, ref modelCount))
                    {
                        AddToWorklist(new DrametroCollection(this, id, modelCount, name));
                    }
                    CollectionIndex++;
                }
                collectionReader.Close();
                collectionReader.Dispose();
                command.Dispose();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Also after a row that fails to read, so later queries can open the connection.
                CloseConnection();
            }
        }
        /// <summary>
        /// The pattern "*" drops the text filter, so the query keeps the join and the valid-model
        /// clause.
        /// </summary>
        void FindInCollections(string pattern)
        {
            // Joins Objekt to ObjektTyp so that a model also matches through its collection's
            // Bezeichnung, and turns each matching row into one DrametroModel.
            try
            {
                OpenConnection();
                //  Filter Models
                string filter;
                if (pattern == "*")
                {
                    // Each filter ends in "AND " so that appending the valid-model fragment
                    // completes it. For pattern "x" the result is: WHERE Objekt.ObjektTyp =
                    // ObjektTyp.ObjektTyp AND ([Objekt.…] LIKE '%x%' OR … OR
                    // [ObjektTyp.Bezeichnung] LIKE '%x%') AND ObjektID IN (…).
                    filter = "WHERE Objekt.ObjektTyp = ObjektTyp.ObjektTyp AND ";
                }
                else
                {
                    filter = "WHERE Objekt.ObjektTyp = ObjektTyp.ObjektTyp AND " + GetWhereClauseByTable("Objekt", pattern, true) + " AND ";
                }
                try
                {
                    filter += _filter_to_valid_models;

                    OleDbCommand command = new OleDbCommand("SELECT ObjektID,Objekt.Bezeichnung,Artikelnummer, Einbauhoehe FROM [Objekt], [ObjektTyp] " + filter, _connection);
                    OleDbDataReader modelReader = command.ExecuteReader();
                    int ModelIndex = 0;
                    while (modelReader.Read())
                    {
                        int fieldCount = modelReader.FieldCount;
                        // The per-row catch skips a row whose values cannot be read with the
                        // expected types, such as a null text column, and the scan continues with
                        // the next row.
                        try
                        {
                            int objectId = modelReader.GetInt32(0);
                            string description = modelReader.GetString(1);
                            string article = modelReader.GetString(2);
                            double elevation = modelReader.GetDouble(3);
                            DrametroModel toAdd = new DrametroModel(this, objectId, description, article, elevation);
                            AddToWorklist(toAdd);
                        }
                        catch (Exception)
                        {

                        }
                        ModelIndex++;
                    }
                    modelReader.Close();
                    modelReader.Dispose();
                    command.Dispose();
                }
                catch (Exception)
                {
                }
                CloseConnection();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the manufacturer name given to the constructor, not the catalogue folder name.
        /// </summary>
        public string GetRootName()
        {
            return _manufacturerName;
        }

        /// <summary>
        /// This path depends on _strDatabaseVersion, so it is valid only after GetDatabaseVersion
        /// has run. With an empty version it resolves to ARGEPREVIEWDIR + "\dtbinfo".
        /// </summary>
        string InfoFilePath
        {
            get
            {
                string path = Globals.ARGEPREVIEWDIR + _strDatabaseVersion + "\\dtbinfo";
                System.IO.PathExt.CreatePathIfNeed(path);
                return path;
            }
        }

        /// <summary>
        /// Reads only the first Info row and joins all of its fields. If the table has no rows, the
        /// array holds only nulls, the join throws, and the catch leaves the version as "".
        /// </summary>
        void GetDatabaseVersion()
        {
            try
            {
                OpenConnection();

                OleDbCommand command = _connection.CreateCommand();
                command.CommandText = "SELECT * FROM [Info]";
                object[] values;
                using (OleDbDataReader infoReader = command.ExecuteReader())
                {
                    values = new object[infoReader.FieldCount];
                    if (infoReader.Read())
                    {
                        infoReader.GetValues(values);
                    }
                }

                if (values != null)
                {
                    // For example, a row with values 3 and 12 gives "3-12". A single field is
                    // returned unchanged, without a separator.
                    _strDatabaseVersion = values.Aggregate((version, part) => version.ToString() + '-' + part.ToString()).ToString();
                }

                command.Dispose();
            }
            catch
            {

            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Fills _relevantCollections either by running a grouped count query and writing the
        /// result to dtbinfo, or by reading an existing dtbinfo back. A duplicate id in the file
        /// makes Add throw; the catch then keeps the counts read up to that point.
        /// </summary>
        void GetCollectionsInfo()
        {
            _relevantCollections.Clear();
            try
            {
                // The file is keyed only by the version string, so once it exists the database is
                // not counted again.
                if (!File.Exists(InfoFilePath))
                {
                    StreamWriter writer = null;
                    try
                    {
                        writer = new StreamWriter(InfoFilePath);
                        OpenConnection();
                        OleDbCommand command = _connection.CreateCommand();
                        string filter = "WHERE " + _filter_to_valid_models;
                        // Counts the valid models per ObjektTyp. Collections without valid models
                        // produce no row, so they never enter the map.
                        command.CommandText = "SELECT count(*) AS [Count], ObjektTyp FROM [Objekt] " + filter + " GROUP BY [ObjektTyp]";
                        OleDbDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            int count = reader.GetInt32(0);
                            int type = reader.GetInt32(1);
                            // The id is written before the count; the reader loop relies on this
                            // order when it reads two lines at a time.
                            writer.WriteLine(type.ToString());
                            writer.WriteLine(count.ToString());
                            _relevantCollections.Add(type, count);
                        }
                        reader.Close();
                        reader.Dispose();
                        command.Dispose();
                        CloseConnection();
                        writer.Close();
                    }
                    catch (Exception)
                    {
                        // No partial file is left behind, so the next run counts again.
                        CloseConnection();
                        if (writer != null)
                        {
                            writer.Close();
                            File.Delete(InfoFilePath);
                        }
                    }
                }
                else
                {
                    StreamReader reader = new StreamReader(InfoFilePath);

                    string idLine;
                    while ((idLine = reader.ReadLine()) != null)
                    {
                        string countLine = reader.ReadLine();
                        // For example, lines "5" then "12" give entry 5 → 12. If the file ends
                        // after an id line, countLine is null and Convert.ToInt32 turns it into 0.
                        _relevantCollections.Add(Convert.ToInt32(idLine), Convert.ToInt32(countLine));
                    }
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one bracketed OR of LIKE tests, one per column of the table. For ObjektTyp with
        /// columns ObjektTyp and Bezeichnung and pattern "ab", the result is ([ObjektTyp.ObjektTyp]
        /// LIKE '%ab%' OR [ObjektTyp.Bezeichnung] LIKE '%ab%'). The connection must already be
        /// open.
        /// </summary>
        string GetWhereClauseByTable(string tablename, string pattern, bool searchCollName = false)
        {
            // Doubling single quotes keeps the pattern inside the SQL string literal, so "O'K"
            // becomes "O''K". % and _ are left unchanged and still act as wildcards.
            string safePattern = pattern.Replace("'", "''");
            DataTable table = _connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tablename, null });
            string[] conditions = new string[table.Rows.Count];
            for (int i = 0; i < table.Rows.Count; ++i)
            {
                string column_name = table.Rows[i]["COLUMN_NAME"].ToString();
                conditions[i] = "[" + tablename + '.' + column_name + "] LIKE '%" + safePattern + "%'";
            }
            // Aggregate throws when the schema returns no columns; the callers' catch blocks
            // absorb that.
            string res = "(" + conditions.Aggregate((full, appended) => full + " OR " + appended);

            if (searchCollName)
            {
                res += " OR [ObjektTyp.Bezeichnung] LIKE '%" + safePattern + "%'";
            }
            res += ")";

            return res;
        }

        /// <summary>
        /// The identifier must be a boxed int. count receives the cached number, or 0 when the id
        /// is unknown.
        /// </summary>
        public override bool IsEmptyCollection(object identifier, ref int count)
        {
            return !_relevantCollections.TryGetValue((int)identifier, out count);
        }

        public override void ExtractManufacturer()
        {
            // The pattern "%" turns every test into LIKE '%%%', which matches any non-null value,
            // so every collection with valid models is listed.
            FindCollections("%");
        }

        /// <summary>
        /// Expects the columns in the order id, description, article, height. There is no per-row
        /// catch here, so one unreadable row ends the whole read inside the caller's try.
        /// </summary>
        void FillFromCommandString(string commandString)
        {
            OleDbCommand command = new OleDbCommand(commandString, _connection);
            OleDbDataReader modelReader = command.ExecuteReader();
            int ModelIndex = 0;
            while (modelReader.Read())
            {
                int fieldCount = modelReader.FieldCount;
                int objectId = modelReader.GetInt32(0);
                string description = modelReader.GetString(1);
                string article = modelReader.GetString(2);
                double elevation = modelReader.GetDouble(3);
                DrametroModel toAdd = new DrametroModel(this, objectId, description, article, elevation);
                AddToWorklist(toAdd);
                ModelIndex++;
            }
            modelReader.Close();
            modelReader.Dispose();
            command.Dispose();
        }

        /// <summary>
        /// collection_id is inserted into the SQL as an integer literal, and only rows that pass
        /// the valid-model fragment are added.
        /// </summary>
        public void ExtractCollection(int collection_id)
        {
            try
            {
                OpenConnection();

                //  Model insertion into tree
                string filter = "WHERE ObjektTyp=" + collection_id + " AND " + _filter_to_valid_models;

                FillFromCommandString("SELECT ObjektID,Bezeichnung,Artikelnummer, Einbauhoehe FROM [Objekt] " + filter);
            }
            catch (Exception)
            {
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// OleDbConnection.Open throws if the connection is already open, so every open must be
        /// closed before the next operation starts.
        /// </summary>
        void OpenConnection()
        {
            _connection.Open();
        }

        void CloseConnection()
        {
            _connection.Close();
        }

        /// <summary>
        /// For example, "C:\Drametro\" with "Foo" gives "C:\Drametro\Foo\Foo_Geo.mdb".
        /// </summary>
        string GeoMdbPath
        {
            get
            {
                return Path.Combine(Path.Combine(_drametro_directory, _db_name), String.Format("{0}_Geo.mdb", _db_name));
            }
        }

        string VarMdbPath
        {
            get
            {
                return Path.Combine(Path.Combine(_drametro_directory, _db_name), String.Format("{0}_Var.mdb", _db_name));
            }
        }

        /// <summary>
        /// Returns null if anything fails. If no Objekt row has this id, the sheet still carries
        /// the brand and the model data, but no other properties.
        /// </summary>
        public ItemDataSheet CreateDataSheet(int object_id)
        {
            lock (_lockObject)
            {
                OleDbConnection conn = null;
                try
                {
                    ItemDataSheet dataSheet = new ItemDataSheet();

                    dataSheet.AddProperty(_mfProperty, _manufacturerName);

                    conn = new OleDbConnection();
                    conn.ConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password=;", GeoMdbPath);
                    conn.Open();

                    string filter = "WHERE ObjektID=" + object_id + ";";

                    OleDbCommand command = new OleDbCommand("SELECT ObjektTyp, Artikelnummer, Bezeichnung, Einbauhoehe FROM [Objekt] " + filter, conn);



                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            object[] values = new object[reader.FieldCount];
                            reader.GetValues(values);

                            // ExecuteScalar returns null when no ObjektTyp row matches, and that
                            // null becomes the collection property value.
                            using (OleDbCommand collection = new OleDbCommand("SELECT Bezeichnung FROM [ObjektTyp] WHERE ObjektTyp = " + values[0] + ";", conn))
                            {
                                dataSheet.AddProperty(_collProperty, (string)collection.ExecuteScalar());
                            }

                            dataSheet.AddProperty(_articleProperty, values[1].ToString());
                            dataSheet.Description = values[2].ToString();
                            // The height is formatted with the current culture before " m" is
                            // appended; for example, 0.85 becomes "0.85 m" or "0,85 m".
                            dataSheet.AddProperty(_relHeiProperty, values[3].ToString() + " m");
                        }
                    }

                    // The builder reuses conn, so this call must come before the finally block
                    // disposes it.
                    dataSheet.AccutransModelData = GetAccutransModelData(object_id, conn);

                    command.Dispose();

                    return dataSheet;
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (conn != null) conn.Dispose();
                }
                return null;
            }
        }

        string GetVrmlCacheDirectory()
        {
            string path = Globals.ARGEPREVIEWDIR + _strDatabaseVersion;
            System.IO.PathExt.CreatePathIfNeed(path);
            return path;
        }

        /// <summary>
        /// The cache entry &lt;version dir&gt;\&lt;id&gt;.txt is stored as a part of that
        /// directory's data.pkg. On a hit, the cached VRML is returned together with the files its
        /// url fields name. On a miss, or if reading the cache fails, the model is built, stored
        /// and returned.
        /// </summary>
        ModelData GetAccutransModelData(int object_id, OleDbConnection conn)
        {
            ModelData model_data = null;
            string cachePath = GetVrmlCacheDirectory() + '\\' + object_id.ToString() + ".txt";
            if (Zip.IsFileExists(cachePath))
            {
                try
                {
                    string modelFromCache = Zip.GetFileAsString(cachePath);
                    model_data = new BufferedModelData(modelFromCache, InType._VRML);

                    // Matches url [ "name" ] with optional whitespace and captures the quoted
                    // text; for example, url [ "wood.jpg" ] yields wood.jpg. Lists with more than
                    // one entry do not match.
                    Regex regex = new Regex("url\\s*\\[\\s*\\\"([^\\\"]+)\\\"\\s*\\]");
                    List<string> dependentFiles = new List<string>();
                    for (Match m = regex.Match(modelFromCache); m.Success; m = m.NextMatch())
                    {
                        if (m.Groups.Count == 2)
                        {
                            dependentFiles.Add(m.Groups[1].Value);
                        }
                    }
                    dependentFiles = dependentFiles.Distinct().ToList();
                    
                    /*
                     * Allows to retrieve dependent data from the cache
                     */
                    model_data.AttachExternalFiles(dependentFiles);

                    return model_data;
                }
                catch (Exception)
                {

                }
            }

            DrametroModelBuilder builder = new DrametroModelBuilder(conn);
            string catalogDirectory = Path.Combine(_drametro_directory, _db_name);
            builder.TexturePath = Path.Combine(catalogDirectory, _texture_directory_name);

            string vrml = builder.BuildModel(object_id);

            // A null build becomes "", so an empty entry is cached and later lookups return an
            // empty model instead of building again.
            if (vrml == null)
            {
                vrml = "";
            }
            try
            {
                // If writing to the cache fails, the error is ignored and the freshly built model
                // is still returned.
                Zip.AddFile(cachePath, vrml, System.IO.Packaging.CompressionOption.Maximum);
            }
            catch (Exception)
            {
            }

            model_data = new BufferedModelData(vrml, InType._VRML);
            builder.BindDependentFilesToModel(model_data);
            return model_data;
        }
    }
}
