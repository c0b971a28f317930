//----------------------------------------------------------------------------
// 	Objective : Definition of Some Flag of at3d.dll
//----------------------------------------------------------------------------
namespace ObjectBrowser.AccutransDll
{
	/// <summary>
	/// Flag for switching some function.
	/// </summary>
	public enum FlagSwitch
	{
		/// <summary>
		/// Values are character codes passed to ToggleSwitch.
		/// </summary>
		_USE_OPENGL = 'N', 
		_OGL_RENDER ='O',
		_OGL_USE_TEXTURES='R',
		_TEXTURESEARCH_PROMPT = 'W',
		_OGL_ERROR = 'v',
		_OGL_USE_DEFAULT_TEXTURE = 'y',
		/// <summary>
		/// The trailing comments give each character's hex value.
		/// </summary>
		_LIBFLAG_MERGE_LAYERS_PROMPT = ']',	// 0x5d
		_LIBFLAG_SAVE_TEXTUREPATH = 'm',	// 0x6d
	}
}
