using CommonUtils;
using ObjectBrowser.Environment;

namespace ObjectBrowser {
    /// <summary>
    /// Definition of interface.
    /// </summary>
	public interface IObjectBrowser	{
		/// <summary>
		/// The version number is passed in by the host.
		/// </summary>
		void SetVersion(int nVersion);
		void Run();
        // set working directory for a previews
        void SetWorkingDir( string previewDir );
	}
}
