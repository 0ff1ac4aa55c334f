namespace UrbiUpComponent
{
    partial class FormPrincipale
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrincipale));
            this.labelServer = new System.Windows.Forms.Label();
            this.opzioniScannerBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelServer
            // 
            this.labelServer.AutoSize = true;
            this.labelServer.Location = new System.Drawing.Point(12, 15);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new System.Drawing.Size(0, 13);
            this.labelServer.TabIndex = 0;
            // 
            // opzioniScannerBtn
            // 
            this.opzioniScannerBtn.Location = new System.Drawing.Point(12, 45);
            this.opzioniScannerBtn.Name = "opzioniScannerBtn";
            this.opzioniScannerBtn.Size = new System.Drawing.Size(129, 28);
            this.opzioniScannerBtn.TabIndex = 1;
            this.opzioniScannerBtn.Text = "Opzioni scanner";
            this.opzioniScannerBtn.UseVisualStyleBackColor = true;
            this.opzioniScannerBtn.Click += new System.EventHandler(this.opzioniScannerBtn_Click);
            // 
            // FormPrincipale
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 90);
            this.Controls.Add(this.opzioniScannerBtn);
            this.Controls.Add(this.labelServer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormPrincipale";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UrbiUp";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormPrincipale_FormClosed);
            this.Load += new System.EventHandler(this.FormPrincipale_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelServer;
        private System.Windows.Forms.Button opzioniScannerBtn;
    }
}
