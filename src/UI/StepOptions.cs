/*
 * Lets the user choose the transfer direction with two radio buttons, each shown beside an icon
 * scaled by the control's AutoScaleDimensions. Next is enabled once either button is checked.
 * OnNext writes Wizard.TransferToDC and Wizard.TransferOption, which StepLogin reads to choose its
 * sign-in roles and to detect a changed option.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace TransferUtility.UI
{
	/// <summary>
	/// Wizard step for choosing the transfer direction.
	/// </summary>
	public class StepOptions : BaseStep
    {
        /// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton rdoRC2DC;
        private System.Windows.Forms.RadioButton rdoDC2RC;
        private System.Windows.Forms.PictureBox picRC2DC;
        private System.Windows.Forms.PictureBox picDC2RC;

		public StepOptions()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
        }

        #region Protected/Public methods
        private void StepOptions_Load(object sender, System.EventArgs e)
        {
            // The wizard's Next button is shared between pages, so it is recomputed on load from
            // whichever radio button is checked.
            this.Wizard.btnNext.Enabled = rdoDC2RC.Checked || rdoRC2DC.Checked;
            
            //Solve the truncated issue
            rdoRC2DC.AutoSize = true;
            rdoDC2RC.AutoSize = true;
            // Each icon is read from the wizard's resources, converted to a bitmap, and scaled
            // before it is shown.
            picRC2DC.Image = ScaleImage( ((System.Drawing.Icon)(this.Wizard.ResourceManager.GetObject("TU.TransferRC2DC.ICO"))).ToBitmap());
            picDC2RC.Image = ScaleImage(((System.Drawing.Icon)(this.Wizard.ResourceManager.GetObject("TU.TransferDC2RC.ICO"))).ToBitmap());
        }

        /// <summary>
        /// Called before show step
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeStepLoad(StepEventArgs e)
        {
            base.BeforeStepLoad(e);
            Wizard.SetupHelpID("CC_LibraryTransferGuide_Option_Page");
        }

        private void rdoRC2DC_CheckedChanged(object sender, EventArgs e)
        {
            this.Wizard.btnNext.Enabled = rdoDC2RC.Checked || rdoRC2DC.Checked;
        }

        private void rdoDC2RC_CheckedChanged(object sender, EventArgs e)
        {
            this.Wizard.btnNext.Enabled = rdoDC2RC.Checked || rdoRC2DC.Checked;
        }

        public override void OnNext(StepEventArgs sea)
        {

            // An unchecked RC2DC button is taken to mean DC2RC, because Next is enabled only when
            // one of the two is checked.
            Wizard.TransferToDC = rdoRC2DC.Checked;
            Wizard.TransferOption = rdoRC2DC.Checked ? TransferTo.eDC : TransferTo.eRC;
        }
        #endregion

        public Bitmap ScaleImage(Image image)
        {
            if (image != null)
            {
                // The size is scaled by AutoScaleDimensions over 96 and truncated to an integer. A
                // 32-pixel icon stays 32 at 96, becomes 40 at 120, and becomes 48 at 144.
                int width = (int)(image.Width * AutoScaleDimensions.Width / 96.0);
                int height = (int)(image.Height * AutoScaleDimensions.Height / 96.0);
                Bitmap bitmap = new Bitmap(width, height);
                // Copies the source DPI metadata so the resized bitmap is not re-scaled when
                // drawn. Under Mono an icon's bitmap has no resolution, which SetResolution refuses.
                if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
                    bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // These high-quality settings reduce blur and jagged edges when an icon is
                    // enlarged.
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
                }
                // The new bitmap goes to the caller, and a null image yields null rather than an
                // exception.
                return bitmap;
            }
            else
                return null;
        }

        #region Private Method
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The disposing flag is true only on an explicit Dispose call, so the designer
            // container is released only then.
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepOptions));
            this.rdoRC2DC = new System.Windows.Forms.RadioButton();
            this.rdoDC2RC = new System.Windows.Forms.RadioButton();
            this.picRC2DC = new System.Windows.Forms.PictureBox();
            this.picDC2RC = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picRC2DC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDC2RC)).BeginInit();
            this.SuspendLayout();
            // 
            // rdoRC2DC
            // 
            resources.ApplyResources(this.rdoRC2DC, "rdoRC2DC");
            this.rdoRC2DC.Name = "rdoRC2DC";
            this.rdoRC2DC.TabStop = true;
            this.rdoRC2DC.UseVisualStyleBackColor = true;
            this.rdoRC2DC.CheckedChanged += new System.EventHandler(this.rdoRC2DC_CheckedChanged);
            // 
            // rdoDC2RC
            // 
            resources.ApplyResources(this.rdoDC2RC, "rdoDC2RC");
            this.rdoDC2RC.Name = "rdoDC2RC";
            this.rdoDC2RC.TabStop = true;
            this.rdoDC2RC.UseVisualStyleBackColor = true;
            this.rdoDC2RC.CheckedChanged += new System.EventHandler(this.rdoDC2RC_CheckedChanged);
            // 
            // picRC2DC
            // 
            resources.ApplyResources(this.picRC2DC, "picRC2DC");
            this.picRC2DC.Name = "picRC2DC";
            this.picRC2DC.TabStop = false;
            // 
            // picDC2RC
            // 
            resources.ApplyResources(this.picDC2RC, "picDC2RC");
            this.picDC2RC.Name = "picDC2RC";
            this.picDC2RC.TabStop = false;
            // 
            // StepOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.picDC2RC);
            this.Controls.Add(this.picRC2DC);
            this.Controls.Add(this.rdoDC2RC);
            this.Controls.Add(this.rdoRC2DC);
            this.Name = "StepOptions";
            this.NextStep = "Step2";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.StepOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picRC2DC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDC2RC)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
