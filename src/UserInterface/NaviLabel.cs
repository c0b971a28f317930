using System;
using System.Windows.Forms;
using ObjectBrowser.Environment;

namespace ObjectBrowser.UserInterface
{
    /// <summary>
    /// Page-number label whose Text and Name are both the page index.
    /// </summary>
    public class NaviLabel : Label, INaviAble,IDisposable
    {
        readonly ToolTip _myToolTip;
        private ctrlObjectBrowser _parent;

        public NaviLabel(int idx,ctrlObjectBrowser parent)
        {
            _parent = parent;
            Text = idx.ToString();
            Name = idx.ToString();

            _myToolTip = new ToolTip();
            _myToolTip.SetToolTip(this, "Navigate to Page: " + idx.ToString());
            MouseMove += naviLabel_MouseMove;
        }

        #region IDisposable Members
        /// <summary>
        /// Explicit interface method: it runs only when Dispose is called through an IDisposable
        /// reference. Dispose(bool) below releases the tooltip before the control.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The parent container disposes the label through its Control reference, which skips the
        /// explicit method above, so the tooltip is released here for both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _myToolTip.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        private void naviLabel_MouseMove(object sender, EventArgs e)
        {
            // Set on every mouse move over the label.
            Cursor = Cursors.Hand;
        }
    }    
}
