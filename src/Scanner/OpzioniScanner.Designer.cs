namespace UrbiUpComponent.Scanner
{
    partial class OpzioniScanner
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpzioniScanner));
            this.OpzioniGroupBox = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.scanProgress = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.risoluzione = new System.Windows.Forms.ComboBox();
            this.colore = new System.Windows.Forms.ComboBox();
            this.useDuplex = new System.Windows.Forms.CheckBox();
            this.scannerList = new System.Windows.Forms.ComboBox();
            this.useADF = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Button();
            this.AnnullaButton = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.qualitaUpDown = new System.Windows.Forms.NumericUpDown();
            this.barraQualita = new System.Windows.Forms.TrackBar();
            this.label7 = new System.Windows.Forms.Label();
            this.formatoBox = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.OpzioniGroupBox.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qualitaUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barraQualita)).BeginInit();
            this.SuspendLayout();
            // 
            // OpzioniGroupBox
            // 
            this.OpzioniGroupBox.Controls.Add(this.label4);
            this.OpzioniGroupBox.Controls.Add(this.scanProgress);
            this.OpzioniGroupBox.Controls.Add(this.label3);
            this.OpzioniGroupBox.Controls.Add(this.risoluzione);
            this.OpzioniGroupBox.Controls.Add(this.colore);
            this.OpzioniGroupBox.Controls.Add(this.useDuplex);
            this.OpzioniGroupBox.Controls.Add(this.scannerList);
            this.OpzioniGroupBox.Controls.Add(this.useADF);
            this.OpzioniGroupBox.Controls.Add(this.label1);
            this.OpzioniGroupBox.Controls.Add(this.label2);
            this.OpzioniGroupBox.Location = new System.Drawing.Point(6, 6);
            this.OpzioniGroupBox.Name = "OpzioniGroupBox";
            this.OpzioniGroupBox.Size = new System.Drawing.Size(275, 187);
            this.OpzioniGroupBox.TabIndex = 0;
            this.OpzioniGroupBox.TabStop = false;
            this.OpzioniGroupBox.Text = "Opzioni";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(5, 163);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(208, 13);
            this.label4.TabIndex = 25;
            this.label4.Text = "* Necessita di supporto driver dallo scanner";
            // 
            // scanProgress
            // 
            this.scanProgress.AutoSize = true;
            this.scanProgress.Location = new System.Drawing.Point(8, 144);
            this.scanProgress.Margin = new System.Windows.Forms.Padding(2);
            this.scanProgress.Name = "scanProgress";
            this.scanProgress.Size = new System.Drawing.Size(209, 17);
            this.scanProgress.TabIndex = 24;
            this.scanProgress.Text = "* Mostra stato avanzamento scansione";
            this.scanProgress.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(133, 54);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 23;
            this.label3.Text = "Risoluzione DPI:";
            // 
            // risoluzione
            // 
            this.risoluzione.FormattingEnabled = true;
            this.risoluzione.Location = new System.Drawing.Point(136, 69);
            this.risoluzione.Margin = new System.Windows.Forms.Padding(2);
            this.risoluzione.Name = "risoluzione";
            this.risoluzione.Size = new System.Drawing.Size(131, 21);
            this.risoluzione.TabIndex = 20;
            // 
            // colore
            // 
            this.colore.FormattingEnabled = true;
            this.colore.Location = new System.Drawing.Point(8, 69);
            this.colore.Margin = new System.Windows.Forms.Padding(2);
            this.colore.Name = "colore";
            this.colore.Size = new System.Drawing.Size(124, 21);
            this.colore.TabIndex = 19;
            // 
            // useDuplex
            // 
            this.useDuplex.AutoSize = true;
            this.useDuplex.Location = new System.Drawing.Point(8, 124);
            this.useDuplex.Margin = new System.Windows.Forms.Padding(2);
            this.useDuplex.Name = "useDuplex";
            this.useDuplex.Size = new System.Drawing.Size(147, 17);
            this.useDuplex.TabIndex = 18;
            this.useDuplex.Text = "* Scansione Fronte/Retro";
            this.useDuplex.UseVisualStyleBackColor = true;
            // 
            // scannerList
            // 
            this.scannerList.FormattingEnabled = true;
            this.scannerList.Items.AddRange(new object[] {
            "--- Seleziona ---"});
            this.scannerList.Location = new System.Drawing.Point(8, 31);
            this.scannerList.Margin = new System.Windows.Forms.Padding(2);
            this.scannerList.Name = "scannerList";
            this.scannerList.Size = new System.Drawing.Size(259, 21);
            this.scannerList.TabIndex = 17;
            // 
            // useADF
            // 
            this.useADF.AutoSize = true;
            this.useADF.Location = new System.Drawing.Point(8, 104);
            this.useADF.Margin = new System.Windows.Forms.Padding(2);
            this.useADF.Name = "useADF";
            this.useADF.Size = new System.Drawing.Size(76, 17);
            this.useADF.TabIndex = 16;
            this.useADF.Text = "* Usa ADF";
            this.useADF.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 16);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 21;
            this.label1.Text = "Scanner:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 54);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "Colore:";
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(147, 361);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(64, 27);
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // AnnullaButton
            // 
            this.AnnullaButton.Location = new System.Drawing.Point(217, 361);
            this.AnnullaButton.Name = "AnnullaButton";
            this.AnnullaButton.Size = new System.Drawing.Size(64, 27);
            this.AnnullaButton.TabIndex = 2;
            this.AnnullaButton.Text = "Annulla";
            this.AnnullaButton.UseVisualStyleBackColor = true;
            this.AnnullaButton.Click += new System.EventHandler(this.AnnullaButton_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.qualitaUpDown);
            this.groupBox3.Controls.Add(this.barraQualita);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.formatoBox);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Location = new System.Drawing.Point(6, 199);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(275, 156);
            this.groupBox3.TabIndex = 38;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Parametri salvataggio";
            // 
            // qualitaUpDown
            // 
            this.qualitaUpDown.Location = new System.Drawing.Point(48, 71);
            this.qualitaUpDown.Name = "qualitaUpDown";
            this.qualitaUpDown.Size = new System.Drawing.Size(70, 20);
            this.qualitaUpDown.TabIndex = 35;
            this.qualitaUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.qualitaUpDown.ValueChanged += new System.EventHandler(this.qualitaUpDown_ValueChanged);
            // 
            // barraQualita
            // 
            this.barraQualita.Location = new System.Drawing.Point(5, 101);
            this.barraQualita.Maximum = 100;
            this.barraQualita.Name = "barraQualita";
            this.barraQualita.Size = new System.Drawing.Size(260, 45);
            this.barraQualita.TabIndex = 34;
            this.barraQualita.Scroll += new System.EventHandler(this.barraQualita_Scroll);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(2, 73);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(40, 13);
            this.label7.TabIndex = 33;
            this.label7.Text = "Qualità";
            // 
            // formatoBox
            // 
            this.formatoBox.FormattingEnabled = true;
            this.formatoBox.Items.AddRange(new object[] {
            "PDF",
            "TIFF"});
            this.formatoBox.Location = new System.Drawing.Point(5, 38);
            this.formatoBox.Name = "formatoBox";
            this.formatoBox.Size = new System.Drawing.Size(259, 21);
            this.formatoBox.TabIndex = 31;
            this.formatoBox.SelectedIndexChanged += new System.EventHandler(this.formatoBox_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(2, 22);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(45, 13);
            this.label6.TabIndex = 32;
            this.label6.Text = "Formato";
            // 
            // OpzioniScanner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(289, 397);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.AnnullaButton);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.OpzioniGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(305, 436);
            this.MinimumSize = new System.Drawing.Size(305, 436);
            this.Name = "OpzioniScanner";
            this.Text = "Opzioni Scanner";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OpzioniScanner_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OpzioniScanner_FormClosed);
            this.OpzioniGroupBox.ResumeLayout(false);
            this.OpzioniGroupBox.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qualitaUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barraQualita)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox OpzioniGroupBox;
        private System.Windows.Forms.CheckBox scanProgress;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox risoluzione;
        private System.Windows.Forms.ComboBox colore;
        private System.Windows.Forms.CheckBox useDuplex;
        private System.Windows.Forms.ComboBox scannerList;
        private System.Windows.Forms.CheckBox useADF;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button AnnullaButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.NumericUpDown qualitaUpDown;
        private System.Windows.Forms.TrackBar barraQualita;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox formatoBox;
        private System.Windows.Forms.Label label6;
    }
}
