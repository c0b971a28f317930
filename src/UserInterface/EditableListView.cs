using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace ObjectBrowser.UserInterface
{
    // List View with support for in-place item editing, which is turned on with double clicking
    // the value sub-item of the fourth item (model data value) (index 3).
    public class EditableListView : ListView
    {
        /// <summary>
        /// clickedItem is the item under the last mouse-down and is null when the press was outside
        /// any item. The edit handlers read it together with subItemSelected.
        /// </summary>
        private ListViewItem clickedItem;
        private int mouseDownX, mouseDownY;
        private string subItemText;
        private int subItemSelected;
        private TextBox editBox = new TextBox();

        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        // image drawn in the upper right corner of the editable value cell
        Image pencilImage;

        /// <summary>
        /// Initializing.
        /// </summary>
        public EditableListView()
        {
            // With OwnerDraw on, items, cells and headers are painted only by the handlers below.
            OwnerDraw = true; // to be able to use our own drawing routines (see below)
            this.DrawItem += new DrawListViewItemEventHandler( listView_DrawItem );
            this.DrawSubItem += new DrawListViewSubItemEventHandler( listView_DrawSubItem );
            this.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler( listView_DrawColumnHeader );
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2} );
            this.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );

            this.FullRowSelect = true;
            this.Name = "listView1";
            this.TabIndex = 0;
            this.View = System.Windows.Forms.View.Details;
            this.MouseDown += new MouseEventHandler( this.EditMouseDown );
            this.DoubleClick += new EventHandler( this.EditDoubleClick );
            this.GridLines = true;
            this.Margin = new Padding( 0 );
            this.columnHeader1.Text = "Property";
            this.columnHeader1.Width = 150;
            this.columnHeader2.Text = "Value";
            this.columnHeader2.Width = 220;
            for( int ci = 0; ci < this.Columns.Count; ci++ )
                Columns[ci].Text = ArchlineXP.TranslateStringFromEngToNat( Columns[ci].Text, 1 );

            this.editBox.Size = new Size( 0, 0 );
            this.editBox.Location = new Point( 0, 0 );

            // The edit box is a child of the list, so its location is in the list's client
            // coordinates, matching the column offsets computed in EditDoubleClick.
            this.Controls.AddRange( new Control[] { this.editBox } );
            this.editBox.KeyPress += new KeyPressEventHandler( this.EditKeyPress );
            this.editBox.LostFocus += new EventHandler( this.EditLostFocus );
            this.editBox.Font = new Font( "Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)) );
            this.editBox.BackColor = Color.LightYellow;
            this.editBox.BorderStyle = BorderStyle.Fixed3D;
            this.editBox.Hide();
            this.editBox.Text = "";

            // A copy, so that the image outlives the stream.
            using( Stream stream = GetType().Assembly.GetManifestResourceStream( "ObjectBrowser.Resources.pencil_16.ico" ) )
            using( Bitmap fromStream = new Bitmap( stream ) ) {
                pencilImage = new Bitmap( fromStream );
            }
        }

        /// <summary>
        /// This is left empty: in Details view, all painting happens per cell in
        /// listView_DrawSubItem.
        /// </summary>
        private void listView_DrawItem( object sender, DrawListViewItemEventArgs e ) {
        }

        private void listView_DrawSubItem( object sender, DrawListViewSubItemEventArgs e ) {
            // Around this project, besides the general graphics-related code below, you can find 'EditDoubleClick' routine, 
            // which is called whenever item is double-clicked (called upon 'double-click' event initiated).
            // Painting image with callback here 'DrawSubItem'.
            TextFormatFlags flags = TextFormatFlags.Default;
            using( StringFormat sf = new StringFormat() ) {
                switch( e.Header.TextAlign ) {
                    case HorizontalAlignment.Center:
                        sf.Alignment = StringAlignment.Center;
                        flags = TextFormatFlags.HorizontalCenter;
                        break;
                    case HorizontalAlignment.Right:
                        sf.Alignment = StringAlignment.Far;
                        flags = TextFormatFlags.Right;
                        break;
                }

                // Unselected rows get their background, selected ones the highlight.
                if( ( e.ItemState & ListViewItemStates.Selected ) == 0 )
                    e.DrawBackground();
                else
                    e.Graphics.FillRectangle( SystemBrushes.Highlight, e.Bounds );
                e.DrawText( flags );

                // The pencil marks the only cell that EditDoubleClick opens for editing, drawn
                // flush with the cell's top-right corner.
                if( e.ItemIndex == 3 && e.ColumnIndex == 1) {
                    // the value subitem of the item at index 3, which may potentially be edited
                    // show edit image in the right sub-item
                    Rectangle rectBounds = e.Bounds;
                    e.Graphics.DrawImage( pencilImage, new Point( rectBounds.Right - pencilImage.Width, rectBounds.Top ) );

                }
            }
        }

        private void listView_DrawColumnHeader( object sender, DrawListViewColumnHeaderEventArgs e ) {
            using( StringFormat sf = new StringFormat() ) {
                switch( e.Header.TextAlign ) {
                    case HorizontalAlignment.Center:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }

                e.DrawBackground();
                using( Font f = new Font( "Helvetica", 10, FontStyle.Bold ) )
                    e.Graphics.DrawString( e.Header.Text, f, Brushes.Black, e.Bounds, sf );
            }
        }
    
        // renewing box text (edit box means text box here)
        private void EditKeyPress( object sender, KeyPressEventArgs e )
        {

            // event when edit box is closing for updating the subitem
            if( e.KeyChar == 13 ) {/*Enter key*/
                clickedItem.SubItems[subItemSelected].Text = editBox.Text;
                editBox.Hide();
            }
            // cancel the edit on escape
            if( e.KeyChar == 27 ) {  /*Escape key*/
                // The text is restored before hiding. If hiding the focused box raises LostFocus,
                // EditLostFocus then writes this original text back to the cell.
                editBox.Text = subItemText;
                editBox.Hide();
            }
        }

        // Handles the LostFocus input event
        private void EditLostFocus( object sender,EventArgs e )
        {
            // Any loss of focus commits the typed text, so clicking elsewhere accepts the edit.
            clickedItem.SubItems[subItemSelected].Text = editBox.Text;
            editBox.Hide();
        }

        // Handles the DoubleClick event
        public void EditDoubleClick( object sender, EventArgs e )
        {
            // The column is found from the mouse-down X against the running column widths. With
            // widths 150 and 220, X = 200 gives columnLeft 150, columnRight 370 and
            // subItemSelected 1.
            int columnLeft = 0;
            int columnRight = 0;
            subItemSelected = 0;
            for( int i = 0; i < this.Columns.Count; i++ ) {
                columnRight += Columns[i].Width;
                if( ( mouseDownX > columnLeft ) & ( mouseDownX < columnRight ) ) {
                    subItemSelected = i;	// Index of the subitem (column clicked, zero based)
                    break;
                }
                columnLeft = columnRight;
            }
            // When no column matched, e.g. X exactly 150 or past 370, subItemSelected stays 0 and
            // no edit box opens.
            if( subItemSelected == 0 || clickedItem.Index != 3 )
                return; // don't show editbox for names or anything except the fourth item (model data value) (index 3)
            subItemText = clickedItem.SubItems[subItemSelected].Text; // Text in the subitem

            // The box covers exactly the clicked cell: 220 px wide for the value column and one
            // row high.
            editBox.Size = new Size( columnRight - columnLeft, clickedItem.Bounds.Bottom - clickedItem.Bounds.Top );
            editBox.Location = new Point( columnLeft, clickedItem.Bounds.Y );

            // The box is shown before Focus is called, since a hidden control cannot take focus.
            editBox.Show();
            editBox.Text = subItemText;
            editBox.SelectAll();
            editBox.Focus();
        }
        // Handles the MouseDown event
        public void EditMouseDown( object sender, MouseEventArgs e )
        {
            clickedItem = this.GetItemAt( e.X, e.Y ); // Finds the item that was clicked
            mouseDownX = e.X;
            mouseDownY = e.Y;
        }

        // Gets the specified cell text
        public string GetCellText( int row, int subitem ) {
            try {
                // An out-of-range row or sub-item returns an empty string instead of throwing.
                return Items[row].SubItems[subitem].Text;
            } catch {
            }
            return "";
        }

    }
}
