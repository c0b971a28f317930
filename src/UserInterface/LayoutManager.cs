using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObjectBrowser.UserInterface
{
#if !_lay_2
    public class LayoutManager
    {
        public LayoutManager(Panel parentPanel)
        {
            _parentPanel = parentPanel;
            _originalHeight = parentPanel.Height;
        }

        public int IndexOfBrowser(ctrlObjectBrowser browser)
        {
            return _listToManage.IndexOf(browser);
        }

        public ctrlObjectBrowser BrowserAt(int index)
        {
            return _listToManage[index];
        }

        public void ManageBrowser(ctrlObjectBrowser browser)
        {
            _listToManage.Add(browser);
        }

        public void DisposeManagedBrowsers()
        {
            for (int i = 0; i < _listToManage.Count; i++)
            {
                ((IDisposable)_listToManage[i]).Dispose();
            }
            _listToManage.Clear();
        }

        public void RecalcLayoutForViews()
        {
            if (_listToManage.Count == 0) { return; }
            _parentPanel.Controls.Clear();

            int modelCount = _listToManage.Count;
            int toGrow = SizeToGrow();
            int padding = toGrow / modelCount;
            int expectHeight = 0;
            ctrlObjectBrowser browser = null;

            for (int i = 0; i < modelCount; i++)
            {
                browser = _listToManage[i];

                Size tbmSz, sbmSz;
                tbmSz = new Size(); sbmSz = new Size();
                browser.GetImageListSizes(out tbmSz, out sbmSz);

                int listHeight = (int)(tbmSz.Height * 3.5) + (browser.GetBrowserHeaderSize().Height) + (browser.GetListViewMargin().Top * 2) + padding;

                int sy = 0 + _marginOfViews;
                if (i == 0)
                {
                    sy = expectHeight + _marginOfViews;
                }
                else
                {
                    sy = expectHeight + _marginOfViews;
                }
                browser.Location = new System.Drawing.Point(0 + _marginOfViews, sy);
                browser.Size = new System.Drawing.Size(_parentPanel.Width - _marginOfViews * 2, listHeight);
                browser.RecalcLayout(sy, listHeight);
                _parentPanel.Controls.Add(browser);

                expectHeight = sy + listHeight;
            }

        }

        public void HandleResizeEvent()
        {
            if (_listToManage.Count == 0) { return; }

            int modelCount = _listToManage.Count;
            int toGrow = SizeToGrow();
            int padding = toGrow / modelCount;
            int expectHeight = 0;
            ctrlObjectBrowser browser = null;

            for (int i = 0; i < modelCount; i++)
            {
                browser = _listToManage[i];

                Size tbmSz, sbmSz;
                tbmSz = new Size(); sbmSz = new Size();
                browser.GetImageListSizes(out tbmSz, out sbmSz);

                int listHeight = (int)(tbmSz.Height * 3.5) + (browser.GetBrowserHeaderSize().Height) + (browser.GetListViewMargin().Top * 2) + padding;

                int sy = 0 + _marginOfViews;
                if (i == 0)
                {
                    sy = expectHeight + _marginOfViews;
                }
                else
                {
                    sy = expectHeight + _marginOfViews;
                }
                browser.Location = new System.Drawing.Point(0 + _marginOfViews, sy);
                browser.Size = new System.Drawing.Size(_parentPanel.Width - _marginOfViews * 2, listHeight);
                browser.RecalcLayout(sy, listHeight);

                expectHeight = sy + listHeight;
            }
        }

        private int SizeToGrow()
        {
            return _parentPanel.Size.Height - _originalHeight;
        }

        private List<ctrlObjectBrowser> _listToManage = new List<ctrlObjectBrowser>();

        private const int _marginOfViews = 0;
        private readonly Panel _parentPanel;
        private int _originalHeight;
    }
#endif
}
