/*
 * Shows a minimized form holding one ThreadInfo control per added thread, stacked top-down in a
 * flow panel. Callers add an entry for a thread, remove a single entry, or clear all of them, and
 * each change is wrapped in SuspendLayout and ResumeLayout.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObjectBrowser.DebugHelp
{
    public class DebugPanel : Form
    {
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flowPanel;

        public DebugPanel() {
            InitializeComponent();
        }

        public void Clear() {
            flowPanel.SuspendLayout();
            // Counts down because disposing a control also takes it out of its parent's Controls,
            // which shifts later indices.
            for( int i = flowPanel.Controls.Count - 1; i >= 0; i-- )
                flowPanel.Controls[i].Dispose();
            flowPanel.Controls.Clear();
            flowPanel.ResumeLayout();
        }

        public ThreadInfo AddInfo( System.Threading.Thread t ) {
            ThreadInfo ti = new ThreadInfo();
            ti.MyThread = t;
            flowPanel.SuspendLayout();
            flowPanel.Controls.Add( ti );
            flowPanel.ResumeLayout();
            // The caller keeps this entry to pass back to DelInfo.
            return ti;
        }

        public void DelInfo( ThreadInfo ti ) {
            flowPanel.SuspendLayout();
            flowPanel.Controls.Remove( ti );
            ti.Dispose();
            flowPanel.ResumeLayout();
        }

        protected override void Dispose( bool disposing ) {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flowPanel
            // 
            this.flowPanel.AutoSize = true;
            this.flowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowPanel.Location = new System.Drawing.Point( 0, 0 );
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.Size = new System.Drawing.Size( 701, 443 );
            this.flowPanel.TabIndex = 0;
            // 
            // DebugPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 701, 443 );
            this.Controls.Add( this.flowPanel );
            this.Name = "DebugPanel";
            this.Text = "DebugPanel";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
