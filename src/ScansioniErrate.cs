/*
 * Shows a list of page image files one at a time in a picture box, with back and forward buttons
 * to step through them. The index field and the enabled state of both buttons are kept in step:
 * back is off on the first page and forward is off on the last. Each step disposes the shown
 * bitmap before loading the next one, and closing the form releases the last one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace UrbiUpComponent
{
    public class ScansioniErrate : Form
    {
        private IContainer components;
        private PictureBox pictureBox1;
        private Button indietroBtn;
        private Button avantiBtn;

        public ScansioniErrate()
        {
            InitializeComponent();
        }

        private List<FileInfo> pagine = new List<FileInfo>();
        /// <summary>
        /// Stays -1 until the first page is loaded, then always indexes into pagine.
        /// </summary>
        private int immagineVisualizzata = -1;

        public ScansioniErrate(List<FileInfo> pagineErrate)
        {
            InitializeComponent();
            this.pagine = pagineErrate;
            // With no pages, this shows a message and returns before any image is loaded, so the
            // index stays -1.
            if (pagine.Count == 0)
            {
                MessageBox.Show("Nessuna pagina da visualizzare");
                this.Close();
                return;
            }
            immagineVisualizzata = 0;
            // The path's backslashes are changed to the system separator before Bitmap opens the
            // file.
            pictureBox1.Image = new Bitmap(Utils.percorsoNativo(pagine[0].FullName));
            indietroBtn.Enabled = false;
            if (pagine.Count == 1)
            {
                avantiBtn.Enabled = false;
            }
        }

        private void avantiBtn_Click(object sender, EventArgs e)
        {
            // Guards the step, so with 3 pages the index goes 0, 1, 2 and forward is then
            // disabled.
            if (immagineVisualizzata < pagine.Count - 1)
            {
                immagineVisualizzata++;
                // The current bitmap is disposed before it is replaced, freeing the memory it
                // holds.
                pictureBox1.Image.Dispose();
                pictureBox1.Image = new Bitmap(Utils.percorsoNativo(pagine[immagineVisualizzata].FullName));
                if (immagineVisualizzata == pagine.Count - 1)
                {
                    avantiBtn.Enabled = false;
                }
                indietroBtn.Enabled = true;
            }
        }

        private void indietroBtn_Click(object sender, EventArgs e)
        {
            if (immagineVisualizzata > 0)
            {
                immagineVisualizzata--;
                pictureBox1.Image.Dispose();
                pictureBox1.Image = new Bitmap(Utils.percorsoNativo(pagine[immagineVisualizzata].FullName));
                if (immagineVisualizzata == 0)
                {
                    indietroBtn.Enabled = false;
                }
                avantiBtn.Enabled = true;
            }
        }

        private void ScansioniErrate_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The image may already be null if no page was ever loaded.
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
            }
            pictureBox1.Image = null;
            pictureBox1.Dispose();
            GC.Collect();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScansioniErrate));
            this.avantiBtn = new Button();
            this.indietroBtn = new Button();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // avantiBtn
            // 
            this.avantiBtn.Anchor = AnchorStyles.Bottom;
            this.avantiBtn.BackColor = Color.Transparent;
            this.avantiBtn.BackgroundImageLayout = ImageLayout.None;
            this.avantiBtn.FlatAppearance.BorderSize = 0;
            this.avantiBtn.FlatStyle = FlatStyle.Flat;
            this.avantiBtn.Image = global::UrbiUpComponent.Properties.Resources.navigate_right2;
            this.avantiBtn.Location = new Point(248, 615);
            this.avantiBtn.Name = "avantiBtn";
            this.avantiBtn.Size = new Size(34, 23);
            this.avantiBtn.TabIndex = 2;
            this.avantiBtn.UseVisualStyleBackColor = false;
            this.avantiBtn.Click += new EventHandler(this.avantiBtn_Click);
            // 
            // indietroBtn
            // 
            this.indietroBtn.Anchor = AnchorStyles.Bottom;
            this.indietroBtn.BackColor = Color.Transparent;
            this.indietroBtn.BackgroundImageLayout = ImageLayout.Stretch;
            this.indietroBtn.FlatAppearance.BorderSize = 0;
            this.indietroBtn.FlatStyle = FlatStyle.Flat;
            this.indietroBtn.Image = global::UrbiUpComponent.Properties.Resources.navigate_left2;
            this.indietroBtn.Location = new Point(162, 615);
            this.indietroBtn.Name = "indietroBtn";
            this.indietroBtn.Size = new Size(34, 23);
            this.indietroBtn.TabIndex = 1;
            this.indietroBtn.UseVisualStyleBackColor = false;
            this.indietroBtn.Click += new EventHandler(this.indietroBtn_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pictureBox1.Location = new Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(420, 594);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // ScansioniErrate
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(446, 650);
            this.Controls.Add(this.avantiBtn);
            this.Controls.Add(this.indietroBtn);
            this.Controls.Add(this.pictureBox1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(454, 690);
            this.Name = "ScansioniErrate";
            this.Text = "Scansioni non riconosciute";
            this.FormClosed += new FormClosedEventHandler(this.ScansioniErrate_FormClosed);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
