/*
 * Collection draws a catalogue-level entry as a beige cell with the provider's logo and a blue
 * border with two stacked outlines; Manufacturer is the collection for a whole provider, which on
 * click lists all of its entries and shows them with pager navigation.
 */
using System.Drawing;
using ObjectBrowser.UserInterface;

namespace ObjectBrowser
{
    internal abstract class Collection<TProvider> : Item<TProvider> where TProvider : IDataProvider
    {
        public abstract string GetID();
        public abstract string GetName();

        public Collection(TProvider provider) :
            base(provider)
        {
        }

        protected override Image PreviewImage
        {
            get { return this.DataProvider.Logo; }
        }

        public override void Draw(Graphics g, Rectangle r)
        {
            using (Brush collectionMarker = new SolidBrush(Color.Beige))
            {
                g.FillRectangle(collectionMarker, r);
            }

            // call base first, otherwise the bg occludes the preview
            base.Draw(g, r);

            PostDecoratePreview(g, r);
        }

        private void PostDecoratePreview(Graphics g, Rectangle rect)
        {
            using (Pen borderpen = new Pen(Color.Blue))
            {
                g.DrawRectangle(borderpen, rect);
                // Two open outlines, each shifted 3 pixels further right and up: off 0 starts at
                // rect.Left+3, rect.Top and off 1 at rect.Left+6, rect.Top-3; each runs up 3,
                // across the width, down the height and back 3 to the left.
                for (int off = 0; off < 2; off++)
                {
                    int left = rect.Left + (off + 1) * 3;
                    int top = rect.Top - off * 3;

                    g.DrawLines(borderpen,
                        new[]{
                        new Point(left, top),
                        new Point(left, top-3),
                        new Point(left + rect.Width, top-3),
                        new Point(left + rect.Width, top-3+rect.Height),
                        new Point(left + rect.Width-3, top-3+rect.Height)});
                }
            }
        }

    }

    internal sealed class Manufacturer<TProvider> : Collection<TProvider> where TProvider : IDataProvider
    {
        public Manufacturer(TProvider provider) :
            base(provider)
        {
        }

        public override void Clicked(BrowserForm f)
        {
            DataProvider.ExtractManufacturer();
            f.ShowWithPagerNavigation();
        }
        public override string GetID()
        {
            return "";
        }
        public override string GetName()
        {
            return "";
        }
    }
}
