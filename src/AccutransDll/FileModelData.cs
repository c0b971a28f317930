namespace ObjectBrowser.AccutransDll
{
    /// <summary>
    /// Utilizes file data to be imported into Accutrans module.
    /// </summary>
    public class FileModelData : ModelData
    {
        /// <summary>
        /// _filePath stays null when the type-only constructor is used, and ReadTo then passes null
        /// on to ReadFromFile.
        /// </summary>
        string _filePath;

        /// <summary>
        /// Initializes type container.
        /// </summary>
        public FileModelData( InType type ) : base( type ) { }

        /// <summary>
        /// Initializes type of file to be read by Accutrans module and filepath. 
        /// </summary>
        public FileModelData( string filepath, InType type ) : this( type ) { _filePath = filepath; }

        /// <summary>
        /// Utility method. Reads data into given At3dModule instance.
        /// </summary>
        /// <param name="atm">Instance of At3dModule to read data into. </param>
        /// <returns>true if successful read, otherwise false.</returns>
        internal override bool ReadTo( At3dModule atm ) {
            return atm.ReadFromFile( _type, _filePath );
        }

        /// <summary>
        /// Generates nothing for file based data.
        /// </summary>
        public override void GenerateModel3dsFile( string modelPath ) {

        }
    }
}
