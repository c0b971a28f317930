//----------------------------------------------------------------------------
// 	Objective : Definition of Input File Type.
//----------------------------------------------------------------------------
namespace ObjectBrowser.AccutransDll
{
	using System;
	
	/// <summary>
	/// InType is Typing of Input File
	/// </summary>
	public enum InType
	{
		/// <summary>
		/// Input format codes; the numbers are passed straight through and must not be renumbered.
		/// </summary>
		_3DSTUDIO = 6,
		_VRML = 18,
	}
}
