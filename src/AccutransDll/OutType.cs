//----------------------------------------------------------------------------
// 	Objective : Definition of Output File Type.
//----------------------------------------------------------------------------
namespace ObjectBrowser.AccutransDll
{
	using System;
	
	/// <summary>
	/// OutType is Typing of Output File
	/// </summary>
	public enum OutType
	{
		/// <summary>
		/// Output format codes; _BMP shares the value 18 with InType._VRML, so the two enums must
		/// not be mixed.
		/// </summary>
		_3DSTUDIO_BINARY = 8,
		_BMP = 18,
	}
}
