namespace ObjectBrowser.UserInterface
{
	partial class ModelPreviewPanel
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
			this._previewHost = new System.Windows.Forms.Label();
			this._btnDownload = new System.Windows.Forms.Button();
			this._descriptionLbl = new System.Windows.Forms.Label();
			this._descriptionText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _previewHost
			// 
			this._previewHost.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._previewHost.Location = new System.Drawing.Point(14, 12);
			this._previewHost.Margin = new System.Windows.Forms.Padding(0);
			this._previewHost.Name = "_previewHost";
			this._previewHost.Size = new System.Drawing.Size(425, 594);
			this._previewHost.TabIndex = 1;
			this._previewHost.Text = "Preview failed!";
			// 
			// _btnDownload
			// 
			this._btnDownload.Location = new System.Drawing.Point(442, 584);
			this._btnDownload.Name = "_btnDownload";
			this._btnDownload.Size = new System.Drawing.Size(380, 23);
			this._btnDownload.TabIndex = 2;
			this._btnDownload.Text = "Download Model";
			this._btnDownload.UseVisualStyleBackColor = true;
			this._btnDownload.Click += new System.EventHandler(this._btnDownload_Click);
			// 
			// _descriptionLbl
			// 
			this._descriptionLbl.AutoSize = true;
			this._descriptionLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this._descriptionLbl.Location = new System.Drawing.Point(442, 207);
			this._descriptionLbl.Name = "_descriptionLbl";
			this._descriptionLbl.Size = new System.Drawing.Size(84, 15);
			this._descriptionLbl.TabIndex = 3;
			this._descriptionLbl.Text = "Description:";
			// 
			// _descriptionText
			// 
			this._descriptionText.Location = new System.Drawing.Point(445, 228);
			this._descriptionText.Name = "_descriptionText";
			this._descriptionText.Size = new System.Drawing.Size(377, 69);
			this._descriptionText.TabIndex = 4;
			this._descriptionText.Text = "Error!";
			// 
			// ModelPreviewPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._descriptionText);
			this.Controls.Add(this._descriptionLbl);
			this.Controls.Add(this._btnDownload);
			this.Controls.Add(this._previewHost);
			this.Name = "ModelPreviewPanel";
			this.Size = new System.Drawing.Size(834, 620);
			this.Load += new System.EventHandler(this.ModelPreviewPanel_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label _previewHost;
		private System.Windows.Forms.Button _btnDownload;
		private System.Windows.Forms.Label _descriptionLbl;
		private System.Windows.Forms.Label _descriptionText;
	}
}
