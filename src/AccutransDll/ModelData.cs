using System;
using System.Collections.Generic;
using System.Linq;

namespace ObjectBrowser.AccutransDll
{
    /// <summary>
    /// Base class for object data to be imported.
    /// </summary>
    public abstract class ModelData
    {
        /// <summary>
        /// Default empty instance of ModelData class.
        /// </summary>
        internal static ModelData Default = new BufferedModelData( "", InType._3DSTUDIO );

        // parameter for reading data
        protected readonly InType _type;

        // files, that model data refers to
        private string [] _externalFiles = new string[0];

        /// <summary>
        /// Utility method. Reads data into given At3dModule instance.
        /// </summary>
        /// <param name="atm">Instance of At3dModule to read data into. </param>
        /// <returns>true if successful read, otherwise false.</returns>
        internal abstract bool ReadTo( At3dModule atm );

        /// <summary>
        /// Generate 3dmodel.dat file into given location.
        /// </summary>
        /// <param name="modelPath">Model path to generate 3dmodel.dat into.</param>
        public abstract void GenerateModel3dsFile( string modelPath );

        // initializing
        protected ModelData( InType type ) {
            // _type is fixed at construction and is what ReadTo hands to At3dModule in every
            // subclass. ExternalFiles is never null: it starts empty and AttachExternalFiles
            // replaces it with a copy, but the getter returns that array itself, not a copy.
            _type = type;
        }

        /// <summary>
        /// Assoting external files with object data (for example pdb, att attributes
        /// files).
        /// </summary>
        /// <param name="files">List of external file paths.</param>
        public void AttachExternalFiles( IEnumerable<string> files ) {
            // simple copy to internal array
            // so clients can modify their container afterwards
            _externalFiles = files.ToArray();
        }

        /// <summary>
        /// Array of external files' paths.
        /// </summary>
        public string[] ExternalFiles { get { return _externalFiles; } }
    }
}
