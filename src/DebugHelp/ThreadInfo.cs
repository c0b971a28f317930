using System.Threading;
using System.Windows.Forms;

namespace ObjectBrowser.DebugHelp
{
    /// <summary>
    /// One line of the debug panel: the name of a logged thread with its last text and count.
    /// </summary>
    public class ThreadInfo : Label
    {
        private Thread _thread;
        private string _text = "";
        private int _count;

        public ThreadInfo()
        {
            AutoSize = true;
        }

        public Thread MyThread
        {
            get { return _thread; }
            set { _thread = value; ShowInfo(); }
        }

        public void SetText( string s )
        {
            _text = s;
            ShowInfo();
        }

        public void SetCount( int i )
        {
            _count = i;
            ShowInfo();
        }

        private void ShowInfo()
        {
            Text = ( _thread == null ? "" : _thread.Name ) + ": " + _text + " (" + _count + ")";
        }
    }
}
