namespace AstroBlinker
{
    partial class Form1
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageImageA = new System.Windows.Forms.TabPage();
            this.tabPageImageB = new System.Windows.Forms.TabPage();
            this.tabPageBlink = new System.Windows.Forms.TabPage();
            this.tabPageInfo = new System.Windows.Forms.TabPage();
            this.textBoxInfo = new System.Windows.Forms.TextBox();
            this.tabPageAbout = new System.Windows.Forms.TabPage();
            this.buttonDonate = new System.Windows.Forms.Button();
            this.textBoxAbout = new System.Windows.Forms.TextBox();
            this.buttonSaveGif = new System.Windows.Forms.Button();
            this.buttonSaveTransformed = new System.Windows.Forms.Button();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.imageViewA = new AstroBlinker.ImageView();
            this.imageViewB = new AstroBlinker.ImageView();
            this.imageViewBlink = new AstroBlinker.ImageView();
            this.tabControl1.SuspendLayout();
            this.tabPageImageA.SuspendLayout();
            this.tabPageImageB.SuspendLayout();
            this.tabPageBlink.SuspendLayout();
            this.tabPageInfo.SuspendLayout();
            this.tabPageAbout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPageImageA);
            this.tabControl1.Controls.Add(this.tabPageImageB);
            this.tabControl1.Controls.Add(this.tabPageBlink);
            this.tabControl1.Controls.Add(this.tabPageInfo);
            this.tabControl1.Controls.Add(this.tabPageAbout);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(638, 260);
            this.tabControl1.TabIndex = 4;
            // 
            // tabPageImageA
            // 
            this.tabPageImageA.Controls.Add(this.imageViewA);
            this.tabPageImageA.Location = new System.Drawing.Point(4, 22);
            this.tabPageImageA.Name = "tabPageImageA";
            this.tabPageImageA.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageImageA.Size = new System.Drawing.Size(630, 234);
            this.tabPageImageA.TabIndex = 0;
            this.tabPageImageA.Text = "Image A";
            this.tabPageImageA.UseVisualStyleBackColor = true;
            // 
            // tabPageImageB
            // 
            this.tabPageImageB.Controls.Add(this.imageViewB);
            this.tabPageImageB.Location = new System.Drawing.Point(4, 22);
            this.tabPageImageB.Name = "tabPageImageB";
            this.tabPageImageB.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageImageB.Size = new System.Drawing.Size(630, 234);
            this.tabPageImageB.TabIndex = 1;
            this.tabPageImageB.Text = "Image B";
            this.tabPageImageB.UseVisualStyleBackColor = true;
            // 
            // tabPageBlink
            // 
            this.tabPageBlink.Controls.Add(this.imageViewBlink);
            this.tabPageBlink.Location = new System.Drawing.Point(4, 22);
            this.tabPageBlink.Name = "tabPageBlink";
            this.tabPageBlink.Size = new System.Drawing.Size(630, 234);
            this.tabPageBlink.TabIndex = 2;
            this.tabPageBlink.Text = "Blink";
            this.tabPageBlink.UseVisualStyleBackColor = true;
            // 
            // tabPageInfo
            // 
            this.tabPageInfo.Controls.Add(this.textBoxInfo);
            this.tabPageInfo.Location = new System.Drawing.Point(4, 22);
            this.tabPageInfo.Name = "tabPageInfo";
            this.tabPageInfo.Size = new System.Drawing.Size(630, 234);
            this.tabPageInfo.TabIndex = 3;
            this.tabPageInfo.Text = "Information";
            this.tabPageInfo.UseVisualStyleBackColor = true;
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxInfo.Location = new System.Drawing.Point(0, 0);
            this.textBoxInfo.Multiline = true;
            this.textBoxInfo.Name = "textBoxInfo";
            this.textBoxInfo.ReadOnly = true;
            this.textBoxInfo.Size = new System.Drawing.Size(630, 234);
            this.textBoxInfo.TabIndex = 0;
            // 
            // tabPageAbout
            // 
            this.tabPageAbout.Controls.Add(this.buttonDonate);
            this.tabPageAbout.Controls.Add(this.textBoxAbout);
            this.tabPageAbout.Location = new System.Drawing.Point(4, 22);
            this.tabPageAbout.Name = "tabPageAbout";
            this.tabPageAbout.Size = new System.Drawing.Size(630, 234);
            this.tabPageAbout.TabIndex = 4;
            this.tabPageAbout.Text = "About";
            this.tabPageAbout.UseVisualStyleBackColor = true;
            // 
            // buttonDonate
            // 
            this.buttonDonate.Location = new System.Drawing.Point(8, 3);
            this.buttonDonate.Name = "buttonDonate";
            this.buttonDonate.Size = new System.Drawing.Size(98, 57);
            this.buttonDonate.TabIndex = 1;
            this.buttonDonate.Text = "D O N A T E";
            this.buttonDonate.UseVisualStyleBackColor = true;
            this.buttonDonate.Click += new System.EventHandler(this.buttonDonate_Click);
            // 
            // textBoxAbout
            // 
            this.textBoxAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAbout.Location = new System.Drawing.Point(8, 66);
            this.textBoxAbout.Multiline = true;
            this.textBoxAbout.Name = "textBoxAbout";
            this.textBoxAbout.ReadOnly = true;
            this.textBoxAbout.Size = new System.Drawing.Size(614, 165);
            this.textBoxAbout.TabIndex = 0;
            this.textBoxAbout.Text = resources.GetString("textBoxAbout.Text");
            // 
            // buttonSaveGif
            // 
            this.buttonSaveGif.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSaveGif.Location = new System.Drawing.Point(380, 266);
            this.buttonSaveGif.Name = "buttonSaveGif";
            this.buttonSaveGif.Size = new System.Drawing.Size(120, 23);
            this.buttonSaveGif.TabIndex = 5;
            this.buttonSaveGif.Text = "Save GIF";
            this.buttonSaveGif.UseVisualStyleBackColor = true;
            this.buttonSaveGif.Click += new System.EventHandler(this.buttonSaveGif_Click);
            // 
            // buttonSaveTransformed
            // 
            this.buttonSaveTransformed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSaveTransformed.Location = new System.Drawing.Point(506, 266);
            this.buttonSaveTransformed.Name = "buttonSaveTransformed";
            this.buttonSaveTransformed.Size = new System.Drawing.Size(120, 23);
            this.buttonSaveTransformed.TabIndex = 6;
            this.buttonSaveTransformed.Text = "Save Transformed B";
            this.buttonSaveTransformed.UseVisualStyleBackColor = true;
            this.buttonSaveTransformed.Click += new System.EventHandler(this.buttonSaveTransformed_Click);
            // 
            // buttonLoad
            // 
            this.buttonLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonLoad.Location = new System.Drawing.Point(13, 265);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(120, 23);
            this.buttonLoad.TabIndex = 7;
            this.buttonLoad.Text = "Load Images";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            // 
            // imageViewA
            // 
            this.imageViewA.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.imageViewA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageViewA.Location = new System.Drawing.Point(3, 3);
            this.imageViewA.Name = "imageViewA";
            this.imageViewA.Size = new System.Drawing.Size(624, 228);
            this.imageViewA.TabIndex = 2;
            // 
            // imageViewB
            // 
            this.imageViewB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageViewB.Location = new System.Drawing.Point(3, 3);
            this.imageViewB.Name = "imageViewB";
            this.imageViewB.Size = new System.Drawing.Size(624, 228);
            this.imageViewB.TabIndex = 0;
            // 
            // imageViewBlink
            // 
            this.imageViewBlink.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageViewBlink.Location = new System.Drawing.Point(0, 0);
            this.imageViewBlink.Name = "imageViewBlink";
            this.imageViewBlink.Size = new System.Drawing.Size(630, 234);
            this.imageViewBlink.TabIndex = 1;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(638, 292);
            this.Controls.Add(this.buttonLoad);
            this.Controls.Add(this.buttonSaveTransformed);
            this.Controls.Add(this.buttonSaveGif);
            this.Controls.Add(this.tabControl1);
            this.DoubleBuffered = true;
            this.Name = "Form1";
            this.Text = "Astro Blink - by Jane Doe";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.tabControl1.ResumeLayout(false);
            this.tabPageImageA.ResumeLayout(false);
            this.tabPageImageB.ResumeLayout(false);
            this.tabPageBlink.ResumeLayout(false);
            this.tabPageInfo.ResumeLayout(false);
            this.tabPageInfo.PerformLayout();
            this.tabPageAbout.ResumeLayout(false);
            this.tabPageAbout.PerformLayout();
            this.ResumeLayout(false);

        }

        private ImageView imageViewA;
        private ImageView imageViewB;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageImageA;
        private System.Windows.Forms.TabPage tabPageImageB;
        private System.Windows.Forms.TabPage tabPageBlink;
        private System.Windows.Forms.TabPage tabPageInfo;
        private System.Windows.Forms.TextBox textBoxInfo;
        private System.Windows.Forms.TabPage tabPageAbout;
        private System.Windows.Forms.TextBox textBoxAbout;
        private ImageView imageViewBlink;
        private System.Windows.Forms.Button buttonDonate;
        private System.Windows.Forms.Button buttonSaveGif;
        private System.Windows.Forms.Button buttonSaveTransformed;
        private System.Windows.Forms.Button buttonLoad;
    }
}
