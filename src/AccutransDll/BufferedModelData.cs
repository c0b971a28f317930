namespace ObjectBrowser.AccutransDll
{
    /// <summary>
    /// Allows buffered data to be imported into accutrans module instead of file, for example.
    /// </summary>
    internal class BufferedModelData : ModelData
    {
        /// <summary>
        /// _bufferedData is null when only the type was given; ReadTo passes it to ReadFromBuffer
        /// as it is.
        /// </summary>
        string _bufferedData;

        /// <summary>
        /// Initializes type of buffered data to be read by Accutrans module. Note that
        /// there's no data itself yet.
        /// </summary>
        internal BufferedModelData( InType type ) : base( type ) { }

        /// <summary>
        /// Initializes data container and specifies its data type. 
        /// </summary>
        internal BufferedModelData( string buffereddata, InType type ) : this( type ){ _bufferedData = buffereddata; }

        /// <summary>
        /// Creates the model path if it doesn't exist yet.
        /// </summary>
        public override void GenerateModel3dsFile( string modelPath ) {
            // This only makes sure the path exists; no file is written here.
            System.IO.PathExt.CreatePathIfNeed( modelPath );
        }

        /// <summary>
        /// Utility method. Reads data into given At3dModule instance.
        /// </summary>
        /// <param name="atm">Instance of At3dModule to read data into. </param>
        /// <returns>true if successful read, otherwise false.</returns>
        internal override bool ReadTo( At3dModule atm ) {
            return atm.ReadFromBuffer( _type, _bufferedData );
        }

    }
}
