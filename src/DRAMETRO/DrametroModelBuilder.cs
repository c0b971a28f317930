/*
 * Turns one object stored in an OLE DB database into a VRML 2.0 text model. BuildModel reads the
 * object's groups, and GetGroup loads each group's subgroups recursively along with its geometries
 * and their materials. Every row is cached by ID for the life of the builder, so shared parts are
 * read only once. Each placed part is written as three nested Transform nodes whose brackets the
 * caller closes, and one set of used geometries runs through the whole output so that a geometry
 * is defined once with DEF and later referenced with USE. TexturePath must be set before
 * BuildModel, and BindDependentFilesToModel afterwards hands over the texture files gathered while
 * materials were loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data.Common;
using CommonUtils;
using ObjectBrowser.AccutransDll;

namespace ObjectBrowser.DRAMETRO
{
    /// <summary>
    /// The caches live as long as the instance, so a builder reused for several objects keeps
    /// geometries, groups and materials from earlier calls, and its texture list holds entries from
    /// all of them.
    /// </summary>
    class DrametroModelBuilder
    {

        /// <summary>
        /// Used by GetReaderWhere for every query; readers for nested queries are open on it at the
        /// same time, for example while GetGroup recurses inside its subgroup loop or GetMaterial
        /// reads the definition row.
        /// </summary>
        private OleDbConnection _connection; //BG von DRAMETRO
        private string _texturePath; //Pfad zu den Texturen
        /// <summary>
        /// A null is cached as well when no row matches, so a missing geometry ID is queried only
        /// once and the same null is returned after that.
        /// </summary>
        private Dictionary<int, BuildingGeometry> _geometries = new Dictionary<int,BuildingGeometry>(); //ID gemappt auf wrl-Repräsentation
        /// <summary>
        /// An entry is written only after the group's subgroups and geometries are complete, so the
        /// same BuildingGroup object is shared by every parent that uses that ID.
        /// </summary>
        private Dictionary<int, BuildingGroup> _groups = new Dictionary<int,BuildingGroup>(); //Cache fuer schon geladene Gruppen, gemappt auf ihre IDs
        private Dictionary<int, BuildingMaterial> _materials = new Dictionary<int, BuildingMaterial>(); //Cache fuer schon geladene Materialien, gemappt auf ihre IDs
        /// <summary>
        /// An entry is added when a textured material is loaded for the first time; two materials
        /// naming the same texture file give two entries.
        /// </summary>
        private List<string> _necessaryFiles = new List<string>(); //Alle externen, vom Modell benoetigte Texturen
        private static readonly Random _random = new Random();

        public DrametroModelBuilder(OleDbConnection connection)
        {
            _connection = connection;

        }

        /// <summary>
        /// Write-only. It must be set before BuildModel, because GetMaterial joins it with a
        /// backslash to a texture file name only when the material is first loaded, and a cached
        /// material keeps the path that was in effect then.
        /// </summary>
        public string TexturePath
        {
            set { _texturePath = value; }
        }


        /// <summary>
        /// Schreibt fuer diese ID die WRL-Informationen in _geometries
        /// </summary>
        /// <param name="gid"></param>
        private BuildingGeometry GetGeometry(int gid)
        {

            if (_geometries.ContainsKey(gid))
            {
                return _geometries[gid];
            }

            // Reads rows until one whose GeometrieID equals gid; if none does, geom stays null,
            // and that null is cached and returned.
            using (OleDbDataReader odr = GetReaderWhere("Geometrie", "GeometrieID", gid))
            {
                bool found = false;
                BuildingGeometry geom = null;
                while (!found && odr.Read())
                {

                    int gidgot = odr.GetInt32(odr.GetOrdinal("GeometrieID"));
                    string geometryName = odr.GetValue(odr.GetOrdinal("Bezeichnung")).ToString();
                    geometryName = geometryName.Replace(" ", "_"); //Qualifizierter Name darf keinerlei Leerzeichen enthalten
                    // An empty name, which also results from a NULL column, gets a random name
                    // that starts with a letter, so the DEF name written later is never empty.
                    if (geometryName == "")
                    {
                        geometryName = GenerateRandomDefName();
                    }
                    // The assignment inside the condition ends the while loop after the matching
                    // row, and only that row's WrlDatei text is kept.
                    if (found = (gidgot == gid))
                    {
                        string wrlData =  odr.GetValue(odr.GetOrdinal("WrlDatei")).ToString();

                        geom = new BuildingGeometry(gidgot, wrlData, geometryName);
                    }

                }
                _geometries[gid] = geom;
                return geom;
            }

        }


        /// <summary>
        /// Schreibt fuer diese ID die Materialparameter zum Dictionary _materials
        /// </summary>
        /// <param name="mid"></param>
        private BuildingMaterial GetMaterial(int mid)
        {
            //Wenn es schon geladen, so bleibt es im Cache
            if (_materials.ContainsKey(mid))
            {
                
                return _materials[mid];
            }


            using (OleDbDataReader odr = GetReaderWhere("Material", "MaterialID", mid))
            {
                bool found = false;
                BuildingMaterial mat = null;
                MaterialAttributes attrs = new MaterialAttributes();
                while (!found && odr.Read())
                {
                    // Same pattern as GetGeometry: the first row whose MaterialID equals mid ends
                    // the loop, and the assignment sets found.
                    if (found = (mid == odr.GetInt32(odr.GetOrdinal("MaterialID"))))
                    {
                        //Hier -2- Tabellenabfragen, naemlich
                        //von der Material-Zeile in die Materialdefinitions-Zeile

                        int did = odr.GetInt32(odr.GetOrdinal("MaterialDefID"));
                        // Second query, keyed by the MaterialDefID taken from the material row; if
                        // no definition row matches, attrs keeps the defaults of
                        // MaterialAttributes.
                        using (OleDbDataReader materialDefReader = GetReaderWhere("Materialdefinition", "MaterialDefID", did))
                        {
                            bool materialDefFound = false;
                            while (!materialDefFound && materialDefReader.Read())
                            {
                                if (materialDefFound = (did == materialDefReader.GetInt32(materialDefReader.GetOrdinal("MaterialDefID"))))
                                {
                                    attrs.FillByReader(materialDefReader);
                                }
                            }
                        }

                        //von der Materialzeile in die Textur-Zeile. Wenn null, dann kein Web3d-export

                        string textureStr = odr.GetValue(odr.GetOrdinal("TexturDatei")).ToString();
                        // These columns are read with GetBoolean, so they must be yes/no columns
                        // holding a value, not NULL.
                        bool repeatS = odr.GetBoolean(odr.GetOrdinal("RepeatS"));
                        bool repeatT = odr.GetBoolean(odr.GetOrdinal("RepeatT"));
                        string defineName = odr.GetValue(odr.GetOrdinal("Bezeichnung")).ToString();
                        defineName = defineName.Replace(" ", "_"); //Qualifizierter Name darf keinerlei Leerzeichen enthalten

                        if (defineName == "")
                        {
                            defineName = GenerateRandomDefName();
                        }

                        // Empty texture text, which also results from a NULL column, means there
                        // is no texture: the path stays null, nothing is added to the file list,
                        // and BuildingMaterial writes no ImageTexture. Example: TexturePath
                        // "C:\tex" and "brick.jpg" give "C:\tex\brick.jpg".
                        bool textureExists = textureStr.Length > 0;

                        string textureFilePath = textureExists
                            ? _texturePath + "\\" + textureStr
                            : null;

                        if (textureExists)
                        {
                           AddNecessaryFile(textureFilePath);
                        }

                        mat = new BuildingMaterial(mid, textureFilePath, repeatS, repeatT, attrs, defineName);

                    }
                }
                // A missing material ID caches and returns null, as GetGeometry does for
                // geometries.
                _materials[mid] = mat;
                return mat;
            }

        }

        /// <summary>
        /// The generated names are 8 characters long, drawn from a 35-character set, the first from
        /// its 25 letters. They are not checked against existing names, so a repeat is unlikely but
        /// possible. The static Random is shared so that calls in quick succession do not repeat
        /// the same sequence.
        /// </summary>
        private static string GenerateRandomDefName()
        {
            string valid_chars = "abcdefghijkmnopqrstuvwxyz0123456789";
            char[] randname = new char[8]; //ganz einfache Sicherheitsvorkehrung gegen doppelte Materialnamen
            for (int i = 0; i < 8; i++)
            {
                // A VRML name must not begin with a digit, so the first character is a letter.
                randname[i] = valid_chars[_random.Next(0, i == 0 ? valid_chars.IndexOf('0') : valid_chars.Length)];
            }
            return new string(randname);
        }

        private void AddNecessaryFile(string filePath)
        {
            _necessaryFiles.Add(filePath);
        }

        /// <summary>
        /// Passes the list gathered so far, so call this after BuildModel; the list covers every
        /// material loaded by this builder, not only those of the last object.
        /// </summary>
        public void BindDependentFilesToModel(ModelData model)
        {
            model.AttachExternalFiles(_necessaryFiles);
        }

        /// <summary>
        /// Erstellt aus Datenbank-GruppenID und ueber GeometrieID und MaterialID eine BaugruppenInformation
        /// </summary>
        /// <param name="gid"></param>
        private BuildingGroup GetGroup(int gid)
        {
            //Verwende gecachte Version wenn vorhanden
            if (_groups.ContainsKey(gid))
            {
                return _groups[gid];
            }

            // Subgroup rows are read first, so a group's subgroups are complete before its
            // geometries are added.
            BuildingGroup ret = new BuildingGroup(gid);
            using (OleDbDataReader subgroupReader =
                GetReaderWhere("BaugruppeHatBaugruppe", "BaugruppeIDParent", gid))
            {

                //Untergruppen aqiurieren
                while (subgroupReader.Read())
                {
                    object[] vals = new object[subgroupReader.FieldCount];
                    subgroupReader.GetValues(vals);

                    // Column 2 holds the child group ID and columns 3 to 11 the translation,
                    // rotation and scaling triples read by Transformation. The hierarchy must not
                    // lead back to gid, because gid is cached only at the end of this method.
                    BuildingGroup sg = GetGroup(int.Parse(vals[2].ToString()));
                    Transformation tr = new Transformation(vals, 3);
                    ret.SubGroups.Add(new Transformed<BuildingGroup>(sg, tr));
                }
            }

            //Geometrien und Material aqiurieren
            using (OleDbDataReader geometryReader =
                GetReaderWhere("BaugruppeHatGeometrie", "BaugruppeID", gid))
            {
                while (geometryReader.Read())
                {
                    object[] vals = new object[geometryReader.FieldCount];
                    geometryReader.GetValues(vals);

                    // Column 2 holds the geometry ID, column 3 the material ID, and columns 5 to
                    // 13 the transformation triples.
                    BuildingGeometry geom = GetGeometry(int.Parse(vals[2].ToString()));
                    Transformation tr = new Transformation(vals, 5);
                    ret.Geometries.Add(new Transformed<BuildingGeometry>(geom, tr));

                    // One material is added per geometry, in the same order, so Materials[i]
                    // belongs to Geometries[i]; BuildingGroup.GetVrmlFormat relies on this
                    // pairing.
                    BuildingMaterial mat = GetMaterial(int.Parse(vals[3].ToString()));
                    ret.Materials.Add(mat);
                }
            }
            _groups[gid] = ret;
            return ret;
        }


        /// <summary>
        /// Erstellt einen OleDbDataReader an einen OleDbCommand welcher in den Feldern tablename
        /// unter der Bedingung columnName = value abfragt
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private OleDbDataReader GetReaderWhere(string tablename, string columnName, object value)
        {
            // Table and column names are formatted into the SQL text, while the value is bound to
            // the ? placeholder. OLE DB binds parameters by position, so the name "@value" plays
            // no part. Example: ("Material", "MaterialID", 7) runs SELECT * FROM Material WHERE
            // MaterialID=? with 7.
            OleDbCommand oc = new OleDbCommand(String.Format("SELECT * FROM {0} WHERE {1}=?;", tablename, columnName), _connection);
            oc.Parameters.AddWithValue("@value", value);
            OleDbDataReader odr = oc.ExecuteReader();
            oc.Dispose();

            // The caller owns the returned reader and disposes it in its own using block.
            return odr;
        }

        /// <summary>
        /// Gibt ModellDaten zurueck, welche beim VRML-Export zu beachten sind. ModelData muss deshalb hinterher
        /// noch mit einer ObjektNummer versehen sein
        /// </summary>
        /// <returns></returns>
        public string BuildModel(int object_id)
        {
            List<Transformed<BuildingGroup>> dependentObjects = new List<Transformed<BuildingGroup>>();
            using (OleDbDataReader or = GetReaderWhere("ObjektHatBaugruppe", "ObjektID", object_id))
            {
                //Modell erschaffen an Hand verschiedener Transformationen auf BuildingGroup

                //alle Transformationen der Gruppen im Objekt ermitteln
                while (or.Read())
                {
                    // Each row places one group: column 2 is the group ID and columns 3 to 11 are
                    // its transformation triples.
                    object[] values = new object[or.FieldCount];
                    or.GetValues(values);

                    //Baugruppe wird aus der Datenbank erstellt
                    BuildingGroup bg = GetGroup(int.Parse(values[2].ToString()));
                    Transformation tr = new Transformation(values, 3);
                    dependentObjects.Add(new Transformed<BuildingGroup>(bg, tr));
                }
            }

            // An object with no groups gives null rather than a file; not even the header is
            // returned.
            if (dependentObjects.Count == 0)
            {
                return null;
            }

            HashSet<BuildingGeometry> usedGeometries = new HashSet<BuildingGeometry>();
            // Each top-level group is written as its three opened Transform nodes, then the
            // group's content, then "]}]}]}" to close those three. Entries after the first are
            // preceded by a comma, which VRML treats as whitespace. The usedGeometries set created
            // here is shared by all groups, so a geometry met again anywhere in the object is
            // written as USE.
            string ret = dependentObjects[0].TransfVrmlFormat;
            ret = ret + dependentObjects[0].GetComponentVrmlFormat(usedGeometries) + "\n]}]}]}\n"; //Innere Componente ausgeben
            for (int i = 1; i < dependentObjects.Count; i++)
            {
                ret +=
                    "," + dependentObjects[i].TransfVrmlFormat //Transformation ausgeben
                    + dependentObjects[i].GetComponentVrmlFormat(usedGeometries) +
                    "\n]}]}]}\n"; //Innere Componente ausgeben
            }


            // Counts the Transform nodes opened in strObjektDimensions, so that the same number of
            // "]}" can close them at the end.
            int extTrans = 0;


            string strObjektDimensions = "";

            //Objekt auf Objektdimensionen skalieren
            using (OleDbDataReader odr = GetReaderWhere("Objekt", "ObjektID", object_id))
            {
                // In the Objekt row, columns 4 to 6 are the rotation and columns 7 to 9 the
                // scaling; if there is no row, no outer transform is added.
                if (odr.Read())
                {
                    object[] values = new object[odr.FieldCount];
                    odr.GetValues(values);
                    float[] rotation = Conversions.ToFloatArray(values, 4, 3);
                    float[] scaling = Conversions.ToFloatArray(values, 7, 3);
                    string[] rotationAxisFormat = 
                        { 
                            "0", " ",
                            "0", " ",
                            "0"
                        };

                    string[] scalingformat = 
                        { 
                            "1", " ",
                            "1", " ",
                            "1"
                        };

                    // Scaling is written only when some component differs from 1, and then all
                    // three values are written, with culture decimal commas changed to points.
                    // Example: scaling {2, 1, 0.5} opens "Transform { scale 2 1 0.5 children [".
                    if (scaling[0] != 1 || scaling[1] != 1 || scaling[2] != 1)
                    {
                        for (int i = 0; i < scaling.Length; i++)
                        {
                            scalingformat[(i * 2)] = scaling[i].ToString();
                        }

                        string joined = string.Join("", scalingformat);
                        joined = joined.Replace(",", ".");

                        strObjektDimensions += "\nTransform { scale " + joined + " children [";

                        ++extTrans;
                    }

                    {
                        
                        // Each rotation component that is not zero becomes a Transform whose
                        // rotation is about that single axis, with the component as the angle. For
                        // example, values {0, 1.5, 0} give "rotation 0 1 0 1.5".
                        for (int i = 0; i < rotation.Length; i++)
                        {
                            if (rotation[i] != 0)
                            {
                                rotationAxisFormat[(i * 2)] = "1";
                                string joined = string.Join("", rotationAxisFormat);
                                string strFloat = rotation[i].ToString().Replace(",", ".");
                                // Each rotation nests inside the previous Transform node, after
                                // the scale node, so by VRML rules the Z rotation acts on the
                                // model first and the scale acts last.
                                strObjektDimensions += "\nTransform { rotation " + joined + " " + strFloat + " children [";
                                // Reset so that the next Transform starts again from "0 0 0";
                                // without it, a second rotation would name two axes.
                                rotationAxisFormat = new string[] { "0", " ", "0", " ", "0" };
                                ++extTrans;
                            }
                        }
                    }
                }
            }
            string ret_str = _vrml_header;

            // With outer transforms, the model is wrapped in a Group inside the innermost
            // Transform, and the loop below adds one "]}" per opened node. Example: scaling {2, 2,
            // 2} and rotation {0, 1.5, 0} give extTrans 2 and two closing lines.
            if (extTrans > 0)
            {
                ret_str += strObjektDimensions + "\nGroup { children [\n" + ret + "\n] }\n";
            }
            else
            {
                ret_str += ret;
            }
            for (int j = 0; j < extTrans; j++)
            {
                ret_str += "]}\n";
            }

            return ret_str;
        }
        /// <summary>
        /// Written first in every non-null result of BuildModel.
        /// </summary>
        private const string _vrml_header = "#VRML V2.0 utf8\n";




        /// <summary>
        /// Implemented by the components that Transformed places. usedGeometries carries the
        /// geometries already written with DEF through the whole recursive output.
        /// </summary>
        private interface IVrmlConvertible
        {
            string GetVrmlFormat(HashSet<BuildingGeometry> usedGeometries);
        }

        /// <summary>
        /// Gruppierung von Transformationen und Vrml-fähigen Komponenten in ein Typ
        /// </summary>
        private class Transformed<TComponent> where TComponent : IVrmlConvertible
        {
            private Transformation _transform;

            private TComponent _component;

            public Transformed(TComponent component, Transformation tr)
            {
                _component = component;
                _transform = tr;
            }

            /// <summary>
            /// Object-based hashing is kept, and Equals is not overridden, so two instances are
            /// never equal by content.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public TComponent GetComponent() { return _component; }

            /// <summary>
            /// Returns only the component's text plus a newline. The caller must write
            /// TransfVrmlFormat before it and "]}]}]}" after it to close the three Transform nodes.
            /// </summary>
            public string GetComponentVrmlFormat(HashSet<BuildingGeometry> usedGeometries) { return _component.GetVrmlFormat(usedGeometries) + "\n"; }

            public string TransfVrmlFormat
            {
                get
                {
                    return _transform.GetVrmlFormat() + "\n";
                }
            }
        }

        /// <summary>
        /// Holds one placement read from nine consecutive row columns, starting at first: the
        /// translation, the rotation in three per-axis values, and the scaling.
        /// </summary>
        private class Transformation
        {
            /// <summary>
            /// A rotation whose absolute value is at most this is left out of the output.
            /// </summary>
            const float _epsilon = 0.0001f;

            private float[] _translation;
            private float[] _rotation;
            private float[] _scaling;

            public Transformation(object[] values, int first)
            {
                _translation = Conversions.ToFloatArray(values, first, 3);
                _rotation = Conversions.ToFloatArray(values, first + 3, 3);
                _scaling = Conversions.ToFloatArray(values, first + 6, 3);
            }

            public string GetVrmlFormat()
            {
                    string translation = "translation {0} {1} {2}\n";
                    translation = string.Format(translation, _translation[0], _translation[1], _translation[2]);

                    string scale = "scale {0} {1} {2}\n";
                    scale = string.Format(scale, _scaling[0], _scaling[1], _scaling[2]);
                    
                    string rot0 = "rotation 1 0 0 {0}\n";
                    string rot1 = "rotation 0 1 0 {0}\n";
                    string rot2 = "rotation 0 0 1 {0}\n";

                    rot0 = (Math.Abs(_rotation[0]) > _epsilon) ? string.Format(rot0, _rotation[0]) : "";
                    rot1 = (Math.Abs(_rotation[1]) > _epsilon) ? string.Format(rot1, _rotation[1]) : "";
                    rot2 = (Math.Abs(_rotation[2]) > _epsilon) ? string.Format(rot2, _rotation[2]) : "";

                    // Opens three nested Transform nodes: the outer one with translation, scale
                    // and the X rotation, then one with the Y rotation, then one with the Z
                    // rotation, leaving the innermost children list open. By VRML rules, a child
                    // point is turned about Z, then about Y, then scaled, turned about X and
                    // translated.
                    string ret = "\nTransform {\n" + translation + scale + rot0
                        + "children[ Transform {\n" + rot1
                        + "children[ Transform {\n" + rot2 + "children[ ";

                    // string.Format uses the current culture, so a German culture gives "1,57";
                    // this turns it into "1.57". Values are separated by spaces, so no other
                    // commas are touched. Translation and scale are always written, even as 0 0 0
                    // and 1 1 1.
                    ret = ret.Replace(',', '.');
                    return ret;

            }
        }

        private class BuildingGeometry : IVrmlConvertible
        {
            private int _id;

            private string _wrldata;
            private string _defname;

            public BuildingGeometry(int id, string wrl_representation, string defname)
            {
                _id = id;
                _wrldata = wrl_representation;
                _defname = defname;
            }

            /// <summary>
            /// Equality and hash code use only the ID, so usedGeometries treats every object with
            /// the same geometry ID as one geometry.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is BuildingGeometry && _id == ((BuildingGeometry)obj)._id;
            }

            public override int GetHashCode()
            {
                return _id;
            }

            public string DefName { get { return _defname; } set { _defname = value; } }

            /// <summary>
            /// Returns the stored WrlDatei text unchanged. It is written right after "geometry "
            /// inside a Shape, so it must be a VRML geometry node; the set argument is ignored
            /// here.
            /// </summary>
            public string GetVrmlFormat(HashSet<BuildingGeometry> usedGeometries) { return _wrldata; }
        }


        private class BuildingGroup : IVrmlConvertible
        {
            private int _id;

            private List<Transformed<BuildingGeometry>> _geometries
                = new List<Transformed<BuildingGeometry>>();
            private List<BuildingMaterial> _materials
                = new List<BuildingMaterial>();

            private List<Transformed<BuildingGroup>> _subgroups
                = new List<Transformed<BuildingGroup>>();


            public BuildingGroup(int id)
            {
                _id = id;
            }

            public List<Transformed<BuildingGroup>> SubGroups { get { return _subgroups; } }
            public List<Transformed<BuildingGeometry>> Geometries { get { return _geometries; } }
            public List<BuildingMaterial> Materials { get { return _materials; } }

            /// <summary>
            /// Writes the subgroups first, each inside its own three Transform nodes as in
            /// BuildModel, and then the geometries. Recursion through subgroups passes along the
            /// same usedGeometries set.
            /// </summary>
            public string GetVrmlFormat(HashSet<BuildingGeometry> usedGeometries)
            {
                string ret = "";
                if (_subgroups.Count > 0)
                {
                    ret = _subgroups[0].TransfVrmlFormat; //Transformation ausgeben
                    ret = ret //Transformation ausgeben
                        + _subgroups[0].GetComponentVrmlFormat(usedGeometries) + "\n]}]}]}\n"; //Innere Componente ausgeben
                    for (int i = 1; i < _subgroups.Count; i++)
                    {
                        ret +=
                            "," + _subgroups[i].TransfVrmlFormat //Transformation ausgeben
                            + _subgroups[i].GetComponentVrmlFormat(usedGeometries) +
                            "\n]}]}]}\n"; //Innere Componente ausgeben
                    }
                }
                //vrml-modell soll arbeitsspeicher sparen, geometrien bzw -namen sollen auch adressiert werden koennen
                for (int i = 0; i < _geometries.Count; i++)
                {
                    // A geometry already in the set is written as USE of its DEF name. USE reuses
                    // the whole Shape, so this occurrence takes the appearance from the first
                    // occurrence, and _materials[i] is not written.
                    bool geomUsed = usedGeometries.Contains(_geometries[i].GetComponent());
                    if (geomUsed)
                    {
                        ret += _geometries[i].TransfVrmlFormat//Transformation einer Geometrie ausgeben
                    + "\nUSE " + _geometries[i].GetComponent().DefName + "\n]}]}]}\n"; //kurzer Strang, weil Geometrie schon gerendert
                    }
                    else
                    {
                        // First occurrence: DEF names the Shape after the geometry, the geometry
                        // text follows, and the material at the same index becomes a DEF
                        // Appearance. Example: geometry Wall_1 with material Brick gives DEF
                        // Wall_1 Shape { geometry ... appearance DEF Brick Appearance { ... }}.
                        ret += _geometries[i].TransfVrmlFormat//Transformation einer Geometrie ausgeben
                    + "\nDEF " + _geometries[i].GetComponent().DefName + " Shape {\n" +
                        "geometry " + _geometries[i].GetComponentVrmlFormat(usedGeometries) + //Componente einer Geometrie ausgeben
                        "\nappearance DEF " + _materials[i].DefineName + " Appearance {\n" + _materials[i].GetVrmlFormat() +
                        "}}\n]}]}]}\n"; //Material einer Geometrie ausgeben
                        // Added after the node is written, so later occurrences in this group, in
                        // sibling groups or in later top-level groups are written as USE.
                        usedGeometries.Add(_geometries[i].GetComponent());
                    }
                }
                return ret;
            }
        }


        /// <summary>
        /// Combines one material definition with an optional texture file and its repeat flags, and
        /// writes them as the body of an Appearance node.
        /// </summary>
        private class BuildingMaterial
        {
            private int _id;

            private MaterialAttributes _attributes; //Ambient Intensity, Dif color, ...

            private bool[] _repeat = new bool[2];//repeatS, repeatT
            private string _texture = "";//Texturen muessen im gleichen Ordner sein wie die wrl-Datei

            private string _defineName = "";

            public BuildingMaterial(int id, string texture, bool repeatS, bool repeatT, MaterialAttributes attributes, string defineName)
            {
                _id = id;
                _texture = texture;
                _repeat[0] = repeatS;
                _repeat[1] = repeatT;
                _attributes = attributes;
                _defineName = defineName;
            }

            /// <summary>
            /// DEF-Name des Materials in der VRML-Export-Datei
            /// </summary>
            public string DefineName { get { return _defineName; } }

            //Vrml Format

            public string GetVrmlFormat()
            {
                // The Material node lists only the values that differ from the VRML defaults, as
                // chosen by MaterialAttributes.ToString.
                string ret = "material Material {\n " + _attributes.ToString() + " }\n";

                // With a texture, an ImageTexture follows the Material in the same Appearance, and
                // its url is the full path built in GetMaterial. Example: repeatS true and repeatT
                // false give "repeatS TRUE" and "repeatT FALSE".
                if (_texture != null)
                {
                    string url = String.Format(" url [ \"{0}\" ]\n", _texture);

                    string repeat = String.Format("\nrepeatS {0}\nrepeatT {1}\n", (_repeat[0] ? "TRUE" : "FALSE"), (_repeat[1] ? "TRUE" : "FALSE"));

                    ret += "texture ImageTexture {" + url + repeat + "}\n";
                }

                return ret;
            }
        }

        private class MaterialAttributes
        {

            //Standard-Material (das blass-weisse Material)
            private float diffuseR = 0.8f;
            private float diffuseG = 0.8f;
            private float diffuseB = 0.8f;
            private float emissiveR = 0;
            private float emissiveG = 0;
            private float emissiveB = 0;
            private float specularR = 0;
            private float specularG = 0;
            private float specularB = 0;
            private float transp = 0;
            private float shininess = 0.2f;
            private float ambientIntensity = 0.2f;

            public float DiffuseR { set { diffuseR = value; } }
            public float DiffuseG { set { diffuseG = value; } }
            public float DiffuseB { set { diffuseB = value; } }
            public float EmissiveR { set { emissiveR = value; } }
            public float EmissiveG { set { emissiveG = value; } }
            public float EmissiveB { set { emissiveB = value; } }
            public float SpecularR { set { specularR = value; } }
            public float SpecularG { set { specularG = value; } }
            public float SpecularB { set { specularB = value; } }
            public float Transparency { set { transp = value; } }
            public float Shininess { set { shininess = value; } }
            public float AmbientIntensity { set { ambientIntensity = value; } }

            /// <summary>
            /// Reads each column as text and parses it with float.Parse in the current culture.
            /// Only OleDbException is caught: if one occurs, fields parsed before the failure keep
            /// their new values and the rest keep their defaults.
            /// </summary>
            public void FillByReader(OleDbDataReader reader)
            {
                try
                {


                    diffuseR = float.Parse(reader.GetValue(reader.GetOrdinal("DiffuseR")).ToString());
                    diffuseG = float.Parse(reader.GetValue(reader.GetOrdinal("DiffuseG")).ToString());
                    diffuseB = float.Parse(reader.GetValue(reader.GetOrdinal("DiffuseB")).ToString());

                    emissiveR = float.Parse(reader.GetValue(reader.GetOrdinal("EmissiveR")).ToString());
                    emissiveG = float.Parse(reader.GetValue(reader.GetOrdinal("EmissiveG")).ToString());
                    emissiveB = float.Parse(reader.GetValue(reader.GetOrdinal("EmissiveB")).ToString());

                    specularR = float.Parse(reader.GetValue(reader.GetOrdinal("SpecularR")).ToString());
                    specularG = float.Parse(reader.GetValue(reader.GetOrdinal("SpecularG")).ToString());
                    specularB = float.Parse(reader.GetValue(reader.GetOrdinal("SpecularB")).ToString());

                    transp = float.Parse(reader.GetValue(reader.GetOrdinal("Transparency")).ToString());
                    shininess = float.Parse(reader.GetValue(reader.GetOrdinal("Shininess")).ToString());
                    ambientIntensity = float.Parse(reader.GetValue(reader.GetOrdinal("AmbientIntensity")).ToString());
                }
                catch (OleDbException)
                {
                }
            }

            public override string ToString()
            {
                string fields = "";

                // A difference below float.Epsilon can only be zero, so this is an exact-equality
                // test. A colour is left out only when all three components equal the default
                // exactly; if any one differs, all three are written.
                bool addDiffuseRGB = !(
                    (Math.Abs(diffuseR - 0.8f) < float.Epsilon) &&
                    (Math.Abs(diffuseG - 0.8f) < float.Epsilon) &&
                    (Math.Abs(diffuseB - 0.8f) < float.Epsilon));


                bool addEmissiveRGB = !(
                    (Math.Abs(emissiveR - 0) < float.Epsilon) &&
                    (Math.Abs(emissiveG - 0) < float.Epsilon) &&
                    (Math.Abs(emissiveB - 0) < float.Epsilon));


                bool addSpecularRGB = !(
                    (Math.Abs(specularR - 0) < float.Epsilon) &&
                    (Math.Abs(specularG - 0) < float.Epsilon) &&
                    (Math.Abs(specularB - 0) < float.Epsilon));


                // The same exact test applies to each single value: transparency is compared with
                // 0, and shininess and ambient intensity with 0.2.
                bool addTransparency = !(Math.Abs(transp - 0) < float.Epsilon);


                bool addShininess = !(Math.Abs(shininess - 0.2f) < float.Epsilon);


                bool addAmbientIntensity = !(Math.Abs(ambientIntensity - 0.2f) < float.Epsilon);

                if (addDiffuseRGB)
                {
                    fields = fields + "diffuseColor " + diffuseR + " " + diffuseG + " " + diffuseB + "\n";
                }
                if (addEmissiveRGB)
                {
                    fields = fields + "emissiveColor " + emissiveR + " " + emissiveG + " " + emissiveB + "\n";
                }
                if (addSpecularRGB)
                {
                    fields = fields + "specularColor " + specularR + " " + specularG + " " + specularB + "\n";
                }
                if (addTransparency)
                {
                    fields = fields + "transparency " + transp + "\n";
                }
                if (addShininess)
                {
                    fields = fields + "shininess " + shininess + "\n";
                }
                if (addAmbientIntensity)
                {
                    fields = fields + "ambientIntensity " + ambientIntensity + "\n";
                }
                // Values are formatted in the current culture, so decimal commas become points
                // here; the values are separated by spaces, so no other commas exist. Example:
                // diffuse 1, 0, 0 gives "diffuseColor 1 0 0".
                fields = fields.Replace(",", ".");

                return fields;
            }
        }
    }
}
