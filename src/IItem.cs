/*
 * A browsable item that can join or leave a ListView, carries properties and draws itself into a
 * rectangle.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObjectBrowser
{

    public interface IItem : IBrowsable
    {
        void RemoveFromListView();
        void AddToListView(ListView view);
        List<PropertyData> Properties { get; }
        void Draw(Graphics g, Rectangle r);
    }
}
