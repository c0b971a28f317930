/*
 * A flat, borderless Windows Forms button that shows only an image and sizes itself to it. The
 * image can come from a file path, a stream or an Image object. A failed file or stream load falls
 * back to the system error icon instead of throwing. The button owns its current image and
 * disposes it with itself.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Extensions;

namespace ObjectBrowser.UserInterface
{
    class BitmapButton : Button, INaviAble, IDisposable
    {
        public BitmapButton()
        {
            CreateStyle();
        }

        void BitmapButton_MouseMove(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        public BitmapButton(string imagePath)
        {
            CreateStyle();
            // A missing file shows the error icon without attempting a load.
            if (File.Exists(imagePath)) { SetImage(imagePath); }
            else { this.Image = SystemIcons.Error.ToBitmap(); }
            // The button's size always follows the image, here and in every other setter.
            this.Size = this.Image.Size;
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The parent container disposes the button through its Control reference, which skips the
        /// explicit method above, so the image is released here for both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.Image != null)
                this.Image.Dispose();
            base.Dispose(disposing);
        }

        public BitmapButton(Stream datastream)
        {
            CreateStyle();
            try
            {
                // A copy, so that the image outlives the stream, which the callers close.
                using (Bitmap fromStream = new Bitmap(datastream))
                {
                    this.Image = new Bitmap(fromStream);
                }
            }
            catch (Exception)
            {
                // Unreadable stream data also ends in the error icon, and the finally block sizes
                // the button in both cases.
                this.Image = SystemIcons.Error.ToBitmap();
            }
            finally
            {
                this.Size = this.Image.Size;
            }
        }

        public BitmapButton(Image bitmap)
        {
            CreateStyle();
            this.Image = bitmap;
            this.Size = this.Image.Size;
        }

        public void SetImage(string imagePath)
        {
            // The image shown before is released once the new one is set.
            Image previous = this.Image;
            try
            {
                this.Image = new Bitmap(imagePath);
            }
            catch (Exception)
            {
                this.Image = SystemIcons.Error.ToBitmap();
            }
            finally
            {
                this.Size = this.Image.Size;
                if (previous != null)
                    previous.Dispose();
            }
        }

        public void SetImage(Image bitmap)
        {
            // The caller's image becomes owned by the button; this overload does not dispose the
            // image it replaces.
            this.Image = bitmap;
            this.Size = this.Image.Size;
        }

        private void CreateStyle()
        {
            TabStop = false;
            FlatStyle = FlatStyle.Flat;
            // With every state color set to white and no border, hover and press show no visual
            // change; the cursor alone signals clickability.
            FlatAppearance.BorderSize = 0;
            FlatAppearance.BorderColor = Color.White;
            FlatAppearance.CheckedBackColor = Color.White;
            FlatAppearance.MouseDownBackColor = Color.White;
            FlatAppearance.MouseOverBackColor = Color.White;
            // The handler sets the hand cursor on every mouse move over the button.
            MouseMove += new MouseEventHandler(BitmapButton_MouseMove);
            BackgroundImageLayout = ImageLayout.Stretch;
        }
    }
}
