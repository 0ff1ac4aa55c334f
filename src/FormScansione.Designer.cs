namespace UrbiUpComponent
{
    partial class FormScansione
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormScansione));
            this.acquisisciBtn = new System.Windows.Forms.Button();
            this.useADF = new System.Windows.Forms.CheckBox();
            this.scannerList = new System.Windows.Forms.ComboBox();
            this.useDuplex = new System.Windows.Forms.CheckBox();
            this.colore = new System.Windows.Forms.ComboBox();
            this.risoluzione = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.annullaBtn = new System.Windows.Forms.Button();
            this.scanProgress = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.SaveButton = new System.Windows.Forms.Button();
            this.bottone_avanti = new System.Windows.Forms.Button();
            this.bottone_indietro = new System.Windows.Forms.Button();
            this.Proprieta = new System.Windows.Forms.Button();
            this.txtBoxPagCorrente = new System.Windows.Forms.TextBox();
            this.txtBoxPagineTotali = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.qualitaUpDown = new System.Windows.Forms.NumericUpDown();
            this.barraQualita = new System.Windows.Forms.TrackBar();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.formatoBox = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.qualitaUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barraQualita)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // acquisisciBtn
            // 
            this.acquisisciBtn.Enabled = false;
            this.acquisisciBtn.Location = new System.Drawing.Point(6, 384);
            this.acquisisciBtn.Margin = new System.Windows.Forms.Padding(2);
            this.acquisisciBtn.Name = "acquisisciBtn";
            this.acquisisciBtn.Size = new System.Drawing.Size(129, 28);
            this.acquisisciBtn.TabIndex = 0;
            this.acquisisciBtn.Text = "Acquisisci";
            this.acquisisciBtn.UseVisualStyleBackColor = true;
            this.acquisisciBtn.Click += new System.EventHandler(this.acquisisciBtn_Click);
            // 
            // useADF
            // 
            this.useADF.AutoSize = true;
            this.useADF.Enabled = false;
            this.useADF.Location = new System.Drawing.Point(6, 108);
            this.useADF.Margin = new System.Windows.Forms.Padding(2);
            this.useADF.Name = "useADF";
            this.useADF.Size = new System.Drawing.Size(76, 17);
            this.useADF.TabIndex = 1;
            this.useADF.Text = "* Usa ADF";
            this.toolTip1.SetToolTip(this.useADF, "Utilizza l'auto document feeder");
            this.useADF.UseVisualStyleBackColor = true;
            this.useADF.CheckedChanged += new System.EventHandler(this.useADF_CheckedChanged);
            // 
            // scannerList
            // 
            this.scannerList.FormattingEnabled = true;
            this.scannerList.Items.AddRange(new object[] {
            "--- Seleziona ---"});
            this.scannerList.Location = new System.Drawing.Point(6, 35);
            this.scannerList.Margin = new System.Windows.Forms.Padding(2);
            this.scannerList.Name = "scannerList";
            this.scannerList.Size = new System.Drawing.Size(259, 21);
            this.scannerList.TabIndex = 2;
            // 
            // useDuplex
            // 
            this.useDuplex.AutoSize = true;
            this.useDuplex.Enabled = false;
            this.useDuplex.Location = new System.Drawing.Point(6, 128);
            this.useDuplex.Margin = new System.Windows.Forms.Padding(2);
            this.useDuplex.Name = "useDuplex";
            this.useDuplex.Size = new System.Drawing.Size(147, 17);
            this.useDuplex.TabIndex = 4;
            this.useDuplex.Text = "* Scansione Fronte/Retro";
            this.toolTip1.SetToolTip(this.useDuplex, "Abilita scansione fronte-retro");
            this.useDuplex.UseVisualStyleBackColor = true;
            this.useDuplex.CheckedChanged += new System.EventHandler(this.useDuplex_CheckedChanged);
            // 
            // colore
            // 
            this.colore.Enabled = false;
            this.colore.FormattingEnabled = true;
            this.colore.Location = new System.Drawing.Point(6, 73);
            this.colore.Margin = new System.Windows.Forms.Padding(2);
            this.colore.Name = "colore";
            this.colore.Size = new System.Drawing.Size(124, 21);
            this.colore.TabIndex = 5;
            // 
            // risoluzione
            // 
            this.risoluzione.Enabled = false;
            this.risoluzione.FormattingEnabled = true;
            this.risoluzione.Location = new System.Drawing.Point(134, 73);
            this.risoluzione.Margin = new System.Windows.Forms.Padding(2);
            this.risoluzione.Name = "risoluzione";
            this.risoluzione.Size = new System.Drawing.Size(131, 21);
            this.risoluzione.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 20);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Scanner:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 58);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Colore:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(131, 58);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Risoluzione DPI:";
            // 
            // annullaBtn
            // 
            this.annullaBtn.Location = new System.Drawing.Point(147, 415);
            this.annullaBtn.Margin = new System.Windows.Forms.Padding(2);
            this.annullaBtn.Name = "annullaBtn";
            this.annullaBtn.Size = new System.Drawing.Size(129, 28);
            this.annullaBtn.TabIndex = 14;
            this.annullaBtn.Text = "Annulla";
            this.annullaBtn.UseVisualStyleBackColor = true;
            this.annullaBtn.Click += new System.EventHandler(this.annullaBtn_Click);
            // 
            // scanProgress
            // 
            this.scanProgress.AutoSize = true;
            this.scanProgress.Enabled = false;
            this.scanProgress.Location = new System.Drawing.Point(6, 148);
            this.scanProgress.Margin = new System.Windows.Forms.Padding(2);
            this.scanProgress.Name = "scanProgress";
            this.scanProgress.Size = new System.Drawing.Size(209, 17);
            this.scanProgress.TabIndex = 15;
            this.scanProgress.Text = "* Mostra stato avanzamento scansione";
            this.toolTip1.SetToolTip(this.scanProgress, "Mostra una barra di avanzamento della scansione");
            this.scanProgress.UseVisualStyleBackColor = true;
            this.scanProgress.CheckedChanged += new System.EventHandler(this.scanProgress_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(2, 176);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(208, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "* Necessita di supporto driver dallo scanner";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Location = new System.Drawing.Point(279, 1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(444, 414);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Anteprima";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(3, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(438, 395);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // SaveButton
            // 
            this.SaveButton.Enabled = false;
            this.SaveButton.Location = new System.Drawing.Point(147, 384);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(129, 28);
            this.SaveButton.TabIndex = 18;
            this.SaveButton.Text = "Salva";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // bottone_avanti
            // 
            this.bottone_avanti.BackColor = System.Drawing.Color.Transparent;
            this.bottone_avanti.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bottone_avanti.Enabled = false;
            this.bottone_avanti.FlatAppearance.BorderSize = 0;
            this.bottone_avanti.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bottone_avanti.Image = global::UrbiUpComponent.Properties.Resources.navigate_right2;
            this.bottone_avanti.Location = new System.Drawing.Point(550, 418);
            this.bottone_avanti.Name = "bottone_avanti";
            this.bottone_avanti.Size = new System.Drawing.Size(34, 26);
            this.bottone_avanti.TabIndex = 19;
            this.bottone_avanti.UseVisualStyleBackColor = false;
            this.bottone_avanti.Click += new System.EventHandler(this.bottone_avanti_Click);
            // 
            // bottone_indietro
            // 
            this.bottone_indietro.BackColor = System.Drawing.Color.Transparent;
            this.bottone_indietro.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bottone_indietro.Enabled = false;
            this.bottone_indietro.FlatAppearance.BorderSize = 0;
            this.bottone_indietro.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bottone_indietro.Image = global::UrbiUpComponent.Properties.Resources.navigate_left2;
            this.bottone_indietro.Location = new System.Drawing.Point(410, 418);
            this.bottone_indietro.Name = "bottone_indietro";
            this.bottone_indietro.Size = new System.Drawing.Size(34, 26);
            this.bottone_indietro.TabIndex = 20;
            this.bottone_indietro.UseVisualStyleBackColor = false;
            this.bottone_indietro.Click += new System.EventHandler(this.bottone_indietro_Click);
            // 
            // Proprieta
            // 
            this.Proprieta.Enabled = false;
            this.Proprieta.Location = new System.Drawing.Point(6, 415);
            this.Proprieta.Margin = new System.Windows.Forms.Padding(2);
            this.Proprieta.Name = "Proprieta";
            this.Proprieta.Size = new System.Drawing.Size(129, 28);
            this.Proprieta.TabIndex = 21;
            this.Proprieta.Text = "Proprietà";
            this.Proprieta.UseVisualStyleBackColor = true;
            this.Proprieta.Click += new System.EventHandler(this.Proprieta_Click);
            // 
            // txtBoxPagCorrente
            // 
            this.txtBoxPagCorrente.Enabled = false;
            this.txtBoxPagCorrente.Location = new System.Drawing.Point(451, 421);
            this.txtBoxPagCorrente.Name = "txtBoxPagCorrente";
            this.txtBoxPagCorrente.Size = new System.Drawing.Size(33, 20);
            this.txtBoxPagCorrente.TabIndex = 22;
            this.txtBoxPagCorrente.Text = "0";
            this.txtBoxPagCorrente.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtBoxPagCorrente.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBoxPagCorrente_KeyPress);
            this.txtBoxPagCorrente.Leave += new System.EventHandler(this.txtBoxPagCorrente_Leave);
            // 
            // txtBoxPagineTotali
            // 
            this.txtBoxPagineTotali.Enabled = false;
            this.txtBoxPagineTotali.Location = new System.Drawing.Point(510, 421);
            this.txtBoxPagineTotali.Name = "txtBoxPagineTotali";
            this.txtBoxPagineTotali.Size = new System.Drawing.Size(33, 20);
            this.txtBoxPagineTotali.TabIndex = 23;
            this.txtBoxPagineTotali.Text = "0";
            this.txtBoxPagineTotali.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(491, 425);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(12, 13);
            this.label5.TabIndex = 24;
            this.label5.Text = "/";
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
            this.barraQualita.ValueChanged += new System.EventHandler(this.barraQualita_ValueChanged);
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
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(2, 22);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(45, 13);
            this.label6.TabIndex = 32;
            this.label6.Text = "Formato";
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
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.scanProgress);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.risoluzione);
            this.groupBox2.Controls.Add(this.colore);
            this.groupBox2.Controls.Add(this.useDuplex);
            this.groupBox2.Controls.Add(this.scannerList);
            this.groupBox2.Controls.Add(this.useADF);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(5, 1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(271, 192);
            this.groupBox2.TabIndex = 36;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Parametri acquisizione";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.qualitaUpDown);
            this.groupBox3.Controls.Add(this.barraQualita);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.formatoBox);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Location = new System.Drawing.Point(6, 210);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(270, 156);
            this.groupBox3.TabIndex = 37;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Parametri salvataggio";
            // 
            // FormScansione
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(726, 452);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtBoxPagineTotali);
            this.Controls.Add(this.txtBoxPagCorrente);
            this.Controls.Add(this.Proprieta);
            this.Controls.Add(this.bottone_indietro);
            this.Controls.Add(this.bottone_avanti);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.annullaBtn);
            this.Controls.Add(this.acquisisciBtn);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FormScansione";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UrbiUp Scanner";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormScansione_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormScansione_FormClosed);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.qualitaUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barraQualita)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button acquisisciBtn;
        private System.Windows.Forms.CheckBox useADF;
        private System.Windows.Forms.ComboBox scannerList;
        private System.Windows.Forms.CheckBox useDuplex;
        private System.Windows.Forms.ComboBox colore;
        private System.Windows.Forms.ComboBox risoluzione;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button annullaBtn;
        private System.Windows.Forms.CheckBox scanProgress;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.Button bottone_avanti;
        private System.Windows.Forms.Button bottone_indietro;
        private System.Windows.Forms.Button Proprieta;
        private System.Windows.Forms.TextBox txtBoxPagCorrente;
        private System.Windows.Forms.TextBox txtBoxPagineTotali;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown qualitaUpDown;
        private System.Windows.Forms.TrackBar barraQualita;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox formatoBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
    }
}
