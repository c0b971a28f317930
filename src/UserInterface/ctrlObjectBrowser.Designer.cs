namespace ObjectBrowser.UserInterface
{
	partial class ctrlObjectBrowser
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.browseNavigator = new System.Windows.Forms.Panel();
			this.browserHeader = new System.Windows.Forms.Panel();
			this.panelObjects = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// browseNavigator
			// 
			this.browseNavigator.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.browseNavigator.BackColor = System.Drawing.SystemColors.Window;
			this.browseNavigator.Location = new System.Drawing.Point(0, 513);
			this.browseNavigator.Margin = new System.Windows.Forms.Padding(0);
			this.browseNavigator.Name = "browseNavigator";
			this.browseNavigator.Size = new System.Drawing.Size(830, 50);
			this.browseNavigator.TabIndex = 1;
			// 
			// browserHeader
			// 
			this.browserHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(245)))), ((int)(((byte)(249)))));
			this.browserHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.browserHeader.Location = new System.Drawing.Point(0, 0);
			this.browserHeader.Margin = new System.Windows.Forms.Padding(0);
			this.browserHeader.Name = "browserHeader";
			this.browserHeader.Size = new System.Drawing.Size(830, 37);
			this.browserHeader.TabIndex = 2;
			// 
			// panelObjects
			// 
			this.panelObjects.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.panelObjects.BackColor = System.Drawing.SystemColors.Window;
			this.panelObjects.Location = new System.Drawing.Point(0, 37);
			this.panelObjects.Margin = new System.Windows.Forms.Padding(0);
			this.panelObjects.Name = "panelObjects";
			this.panelObjects.Size = new System.Drawing.Size(830, 476);
			this.panelObjects.TabIndex = 3;
			// 
			// ObjectBrowser
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.panelObjects);
			this.Controls.Add(this.browserHeader);
			this.Controls.Add(this.browseNavigator);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "ctrlObjectBrowser";
			this.Size = new System.Drawing.Size(830, 565);
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.Panel browseNavigator;
		private System.Windows.Forms.Panel browserHeader;
		private System.Windows.Forms.Panel panelObjects;
		private System.Windows.Forms.ListView _listViewObjects = new System.Windows.Forms.ListView();
		
	}
}
