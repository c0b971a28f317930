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

            int browserCount = _listToManage.Count;
            int padding = SizeToGrow() / browserCount;
            int nextTop = 0;
            ctrlObjectBrowser browser = null;

            for (int i = 0; i < browserCount; i++)
            {
                browser = _listToManage[i];

                Size imageListSize, previewSize;
                browser.GetImageListSizes(out imageListSize, out previewSize);

                int listHeight = (int)(imageListSize.Height * 3.5) + (browser.GetBrowserHeaderSize().Height) + (browser.GetListViewMargin().Top * 2) + padding;

                int top = 0 + _marginOfViews;
                if (i == 0)
                {
                    top = nextTop + _marginOfViews;
                }
                else
                {
                    top = nextTop + _marginOfViews;
                }
                browser.Location = new System.Drawing.Point(0 + _marginOfViews, top);
                browser.Size = new System.Drawing.Size(_parentPanel.Width - _marginOfViews * 2, listHeight);
                browser.RecalcLayout(top, listHeight);
                _parentPanel.Controls.Add(browser);

                nextTop = top + listHeight;
            }

        }

        public void HandleResizeEvent()
        {
            if (_listToManage.Count == 0) { return; }

            int browserCount = _listToManage.Count;
            int padding = SizeToGrow() / browserCount;
            int nextTop = 0;
            ctrlObjectBrowser browser = null;

            for (int i = 0; i < browserCount; i++)
            {
                browser = _listToManage[i];

                Size imageListSize, previewSize;
                browser.GetImageListSizes(out imageListSize, out previewSize);

                int listHeight = (int)(imageListSize.Height * 3.5) + (browser.GetBrowserHeaderSize().Height) + (browser.GetListViewMargin().Top * 2) + padding;

                int top = 0 + _marginOfViews;
                if (i == 0)
                {
                    top = nextTop + _marginOfViews;
                }
                else
                {
                    top = nextTop + _marginOfViews;
                }
                browser.Location = new System.Drawing.Point(0 + _marginOfViews, top);
                browser.Size = new System.Drawing.Size(_parentPanel.Width - _marginOfViews * 2, listHeight);
                browser.RecalcLayout(top, listHeight);

                nextTop = top + listHeight;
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
