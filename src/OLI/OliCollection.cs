/*
 * Holds one node of a tree of named collections for an OLI catalog, with child collections and
 * model items kept in two lists. Lookups go segment by segment: IsCollectionExists and
 * FindCollection match the leading part of a name (GetPathRoot) against direct children and
 * recurse with the rest (CutPathRoot). CreateCollection walks the tree the same way, creating
 * missing nodes, and builds each new node's relative path by joining segments with backslashes in
 * a ref string. Setting Name also stores a translated visible name. Clicking asks the catalog to
 * extract the collection by its relative path.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic; 

namespace ObjectBrowser.OLI
{
	//---------------------------------------------------------------------------
	class OliCollection : Collection<OliCatalog>
	{
		// exceptions: 
	
		public class InvalidPathException : ApplicationException
		{
			public InvalidPathException( string message ) : base() {} 
			public InvalidPathException( string message, Exception inner ) : base() {}
			protected InvalidPathException( SerializationInfo info, StreamingContext context ) {}
		}

		public class InvalidSearchException : ApplicationException 
		{
			public InvalidSearchException( string message ) : base() {} 
			public InvalidSearchException( string message, Exception inner ) : base() {}
			protected InvalidSearchException( SerializationInfo info, StreamingContext context ) {}
		}

        // constructor: 
        
        public OliCollection( OliCatalog catalog, string strName, string strRelPath ) : base( catalog ) 
        {
            Name = strName; 
			_strRelPath = strRelPath; 
		}
		
		// access: 
		
        public int Count {
            // Counts child collections and items together; 2 collections and 5 items give 7, while
            // GetElementCount gives 5.
            get { 
                return _arrCollections.Count + _arrItems.Count; 
			}
		}

		public int CountOfCollections { 
            get {
                return _arrCollections.Count;
            }
        }
		public OliCollection GetCollection( int nIndex ) {
			return _arrCollections[nIndex]; 
        }
 
        public int CountOfItems { 
            get { 
                return _arrItems.Count; 
            }
        }
        public OliModel GetItem( int nIndex ) {
			return _arrItems[nIndex]; 
        }

        /// <summary>
        /// Returns an empty string; the node's name is held in the Name property instead.
        /// </summary>
        public override String GetID()
        {
            return "";
        }

        public override String GetName()
        {
            return "";
        }

		/// <summary>
		/// For a name with leading part A and rest B, the method finds child A and asks it about B.
		/// Only the first child whose name matches is searched, and it returns false when no direct
		/// child matches.
		/// </summary>
		public bool IsCollectionExists( string strName ) 
        {
			string strCollection = System.IO.PathExt.GetPathRoot( strName );
            foreach ( OliCollection child in _arrCollections ) {
				if ( child.Name == strCollection ) {
					if ( strName != strCollection ) {
						return child.IsCollectionExists( System.IO.PathExt.CutPathRoot( strName ));
					} else {
						return true;
					}
				}
			}
			return false; 
		}
		
		/// <summary>
		/// Unlike IsCollectionExists, this throws InvalidSearchException instead of returning a
		/// value when no match is found at any level.
		/// </summary>
		public OliCollection FindCollection( string strName ) 
        {
			string strCollection = System.IO.PathExt.GetPathRoot( strName );
            foreach ( OliCollection child in _arrCollections ) {
				if ( child.Name == strCollection ) {
					if ( strName != strCollection ) {
						return child.FindCollection( System.IO.PathExt.CutPathRoot( strName ));
					} else {
						return child;
					}
				}
			}
			throw new InvalidSearchException( "FindCollection()" );  
        }

        // operations: 
        
        public OliCollection CreateCollection( OliCatalog Catalog, string strCollection, ref string strPath ) {
			// An empty name throws. The recursion never passes an empty rest, because both
			// branches check strNext.Length first.
			if ( strCollection.Length == 0 ) {
				throw new InvalidPathException( "CreateCollection() - Empty collection name" );  
			} 
			string strName = System.IO.PathExt.GetPathRoot( strCollection );	
			if ( IsCollectionExists( strName )) {
				// strPath is passed by ref and grows across the recursion. A backslash goes only
				// between segments, so starting from an empty path, segments A then B give A\B.
				if ( strPath.Length > 0 ) {
					strPath += '\\'; 
				}
				strPath += strName;
                // FindCollection cannot throw here, because the existence check just above
                // succeeded.
                OliCollection existing = FindCollection( strName );
				string strNext = System.IO.PathExt.CutPathRoot( strCollection ); 
				if ( strNext.Length == 0 ) {
					return existing; 
				} else {
					return existing.CreateCollection( Catalog, strNext, ref strPath );
				}
			} else {
				if ( strPath.Length > 0 ) {
					strPath += '\\'; 
				}
				strPath += strName; 
                // The new node stores the path accumulated up to and including its own segment.
                OliCollection created = new OliCollection( Catalog, strName, strPath );
                created.Properties.Add( new MajorPropertyData( strName )); 
                created.Properties.Add( new MinorPropertyData( "ARCHline.XP" ));
                // The node is added to this node's children before the recursion continues into
                // it.
                _arrCollections.Add( created );
                string strNext = System.IO.PathExt.CutPathRoot( strCollection ); 
				if ( strNext.Length > 0 ) {
					return created.CreateCollection( Catalog, strNext, ref strPath );
				} else {
					return created;
				}
			}
		}

		public void AddItem( OliModel Item ) {
			_arrItems.Add( Item ); 
		}

		private List<OliModel> _arrItems = new List<OliModel>();

		private List<OliCollection> _arrCollections = new List<OliCollection>();

		/// <summary>
		/// Counts only model items, not child collections.
		/// </summary>
		public override int GetElementCount() {
			return _arrItems.Count;
		}

        public override void Clicked(UserInterface.BrowserForm f)
        {
			DataProvider.ExtractCollection( _strRelPath ); 
			f.ShowWithPagerNavigation();
        }
		public string Name {
			get {
				return _strName; 
			}
			set {
				_strName = value;
				// The translation runs on every set, and the constructor sets Name through this
				// setter, so VisibleName always follows Name.
				_strVisibleName = ArchlineXP.TranslateStringFromEngToNat( value, 0 );
			}
		}
	    public string RelPath {
	        get {
	            return _strRelPath;
	        }
	    }
		public string VisibleName {
			get {
				return _strVisibleName; 
			}
		}
		private string _strName;	// we force values from the user end in ARCHline name encoding

		private string _strRelPath;	// the used path, used for searches 
		
		private string _strVisibleName;	// visible name 
    }
}
