using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
namespace ObjectBrowser.DebugHelp
{
/// <summary>
/// Every member is Conditional on DEBUG: without that symbol, the calls and the evaluation of their
/// arguments are dropped from callers. Every member locks _syncRoot.
/// </summary>
public static class ObjectBrowserDebug
    {
        private static Dictionary<Thread, ThreadInfo> _loggedThreads;
        private static DebugPanel _panel;

        private delegate ThreadInfo AddThreadUIFunction( Thread t );
        private delegate void DelThreadUIFunction( ThreadInfo ti );
        private delegate void IntSetter( int i );
        private delegate void TextSetter( string s );

        [Conditional( "DEBUG" )]
        internal static void LogThread( Thread t )
        {
            ThreadInfo ti;
            // Invoke waits until the UI thread has created the entry, because the ThreadInfo is
            // needed as the dictionary value; the lock is taken only after the wait, so the UI
            // thread can take it meanwhile. StartPanel must have run first.
            ti = (ThreadInfo)_panel.Invoke( new AddThreadUIFunction( _panel.AddInfo ), t );
            lock( _syncRoot ) {
                _loggedThreads[t] = ti;
            }
        }

        [Conditional( "DEBUG" )]
        internal static void RemoveThread( Thread t ) {
            lock( _syncRoot ) {
                // A thread whose entry a clear or restart has dropped has nothing left to remove.
                ThreadInfo ti;
                if( _panel != null && _loggedThreads.TryGetValue( t, out ti ) )
                    _panel.BeginInvoke( new DelThreadUIFunction( _panel.DelInfo ), ti );
                _loggedThreads.Remove( t );
            }
        }

        [Conditional( "DEBUG" )]
        internal static void SetText( string text ) {
            lock(_syncRoot) {
                ThreadInfo ti;
                // A thread that LogThread did not register, or whose entry a clear dropped, shows
                // nothing.
                if( _panel != null && _loggedThreads.TryGetValue( Thread.CurrentThread, out ti ) ) {
                    _panel.BeginInvoke( new TextSetter( ti.SetText ), text );
                }
            }
        }

        [Conditional( "DEBUG" )]
        internal static void SetCount( int count ) {
            lock( _syncRoot ) {
                ThreadInfo ti;
                if( _panel != null && _loggedThreads.TryGetValue( Thread.CurrentThread, out ti ) ) {
                    _panel.BeginInvoke( new IntSetter( ti.SetCount ), count );
                }
            }
        }

        [Conditional( "DEBUG" )]
        internal static void StartPanel() {
            lock( _syncRoot ) {
                if( _panel == null )
                    _panel = new DebugPanel();
                _panel.Clear();
                // Each start begins with an empty thread map, even when the panel is reused.
                _loggedThreads = new Dictionary<Thread, ThreadInfo>();
                _panel.TopMost = true;
                _panel.Show();
            }
        }

        [Conditional( "DEBUG" )]
        internal static void StopPanel() {
            lock( _syncRoot ) {
                _panel.Clear();
                _loggedThreads.Clear();
                // StopPanel and ClearPanel assume StartPanel ran; the panel reference is null
                // after this.
                _panel.Close();
                _panel.Dispose();
                _panel = null;
            }
        }

        [Conditional( "DEBUG" )]
        internal static void ClearPanel() {
            lock( _syncRoot ) {
                _panel.Clear();
                _loggedThreads.Clear();
            }
        }

        private static readonly object _syncRoot = new object();
    }
}
