/*
 * Collects the server, database, user name and password, and on Next signs in to both transfer
 * targets through a new TransferCommand. The step remembers the trimmed values from the last
 * sign-in and the last transfer option. When any field differs, compared case-insensitively, or
 * the option has changed, it sets Wizard.NewLoginNeeded, and a fresh command is built when that
 * flag is set or no command exists yet. Next is enabled only while the server, database and user
 * name boxes are non-empty. The Windows-account checkbox fills in and locks the user name and
 * password boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Principal;

using Autodesk.Connectivity.WebServices;
using ProxyContent;

using CCServerProxies.Security;
using System.Drawing.Drawing2D;
using Connectivity.Library.Common.ContentCenter.Objects;

namespace TransferUtility.UI
{
	/// <summary>
	/// Wizard step for signing in to the server.
	/// </summary>
	public class StepLogin : BaseStep
	{
        /// <summary>
        /// This placeholder is shown in the password box while the checkbox is ticked. OnNext
        /// passes it as the password together with chkUseWA.Checked.
        /// </summary>
        private const string WA_PWD = "********";
        /// <summary>
        /// This format string is passed to every TransferCommand built here.
        /// </summary>
        private const string TU_LOG_FILE_NAME = "Library Transfer Guide {0}.log";
        /// <summary>
        /// These cached fields hold the trimmed values from the last Next that forced a new login.
        /// They start empty, so the first Next with any filled field counts as a change.
        /// </summary>
        private string cacheUserName = "";
        private string cachePWD = "";
        private string cacheDBName = "";
        private string cacheServer = "";

        /// <summary>
        /// This stays eNone until the first OnNext records the wizard's option. After that, a
        /// differing option forces a new login.
        /// </summary>
        private TransferTo lastOption = TransferTo.eNone;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.CheckBox chkUseWA;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtDatabase;
        private System.Windows.Forms.TextBox txtServer;

		public StepLogin()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        #region Member methods
        /// <summary>
        /// The password is not required, and the raw text is tested, so a whitespace-only entry
        /// counts as filled here even though OnNext trims it.
        /// </summary>
        private bool NextEnabled()
        {
            return 
                !(this.txtDatabase.Text == "") && 
                !(this.txtServer.Text == "") && 
                !(this.txtUserName.Text == "");
        }
        #endregion

        #region Protected/Public methods
        /// <summary>
        /// Called before show step
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeStepLoad(StepEventArgs e)
        {
            base.BeforeStepLoad(e);

            Wizard.SetupHelpID("CC_LibraryTransferGuide_Login_Page");
            // The Next button belongs to the wizard and StepOptions sets it too, so its state is
            // recomputed each time this page is shown.
            this.Wizard.btnNext.Enabled = NextEnabled();
        }

        private void StepLogin_Load(object sender, System.EventArgs e)
        {
            // Fields are prefilled only from an existing manual-access security context. The
            // password is always left blank.
            if ((Wizard.SecurityContext != null) && (Wizard.SecurityContext.AccessOption == SecurityContext.AccessOptionEnum.eManual))
            {
                txtUserName.Text = Wizard.SecurityContext.UserName;
                txtPassword.Text = "";
                txtServer.Text = Wizard.SecurityContext.RemoteHost;
                txtDatabase.Text = Wizard.SecurityContext.KnowledgeVault;
            }
        }

        /// <summary>
        /// Each text-change handler recomputes the Next state. The password handler does too, even
        /// though the password does not affect the result.
        /// </summary>
        private void txtUserName_TextChanged(object sender, System.EventArgs e)
        {
            this.Wizard.btnNext.Enabled = NextEnabled();
        }

        private void txtPassword_TextChanged(object sender, System.EventArgs e)
        {
            this.Wizard.btnNext.Enabled = NextEnabled();
        }

        private void txtServer_TextChanged(object sender, System.EventArgs e)
        {
            this.Wizard.btnNext.Enabled = NextEnabled();
        }

        private void txtDatabase_TextChanged(object sender, System.EventArgs e)
        {
            this.Wizard.btnNext.Enabled = NextEnabled();
        }

        private bool IsUserNameChanged()
        {
            // With ignoreCase set to true, "Admin" against "admin" is not a change. The same rule
            // applies to the password in IsPWDChanged, so a change of letter case alone does not
            // force a new login.
            if ( String.Compare(cacheUserName, txtUserName.Text.Trim(), true) != 0) 
                return true;
            return false;
        }


        private bool IsPWDChanged()
        {
            if ( String.Compare(cachePWD, txtPassword.Text.Trim(), true) != 0) 
                return true;
            return false;
        }


        private bool IsDBNameChanged()
        {
            if ( String.Compare(cacheDBName, txtDatabase.Text.Trim(), true) != 0) 
                return true;
            return false;
        }


        private bool IsServerChanged()
        {
            if ( String.Compare(cacheServer, txtServer.Text.Trim(), true) != 0) 
                return true;
            return false;
        }


        public override void OnNext(StepEventArgs sea)
        {
            // If any one field changed, all four are re-cached together.
            if (IsUserNameChanged() || IsPWDChanged() || IsDBNameChanged() || IsServerChanged()) 
            {
                cacheUserName = txtUserName.Text.Trim();
                cachePWD = txtPassword.Text.Trim();
                cacheDBName = txtDatabase.Text.Trim();
                cacheServer = txtServer.Text.Trim();

                Wizard.NewLoginNeeded = true;
            }

            if (lastOption == TransferTo.eNone)
                lastOption = Wizard.TransferOption;
            else if(lastOption != Wizard.TransferOption)
            {
                Wizard.NewLoginNeeded = true;
                lastOption = Wizard.TransferOption;
            }

            if (Wizard.NewLoginNeeded || (Wizard.TransferCMD == null))
            {
                Wizard.TransferCMD = new TransferCommand(Wizard.InventorVersion, TU_LOG_FILE_NAME);
                TransferCommand.Target dcTarget, rcTarget;
                // TransferToDC makes the DC target the destination and the RC target the source.
                // Otherwise the roles are swapped.
                if (Wizard.TransferToDC)
                {
                    dcTarget = TransferCommand.Target.eDestination;
                    rcTarget = TransferCommand.Target.eSource;
                }
                else
                {
                    dcTarget = TransferCommand.Target.eSource;
                    rcTarget = TransferCommand.Target.eDestination;
                }

                try
                { 
                    // SignInDC runs before the wait cursor is shown and before Next is disabled.
                    // SignInRC then gets the trimmed field values and the checkbox state.
                    Wizard.TransferCMD.SignInDC(dcTarget, Wizard.DCLocation);
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    this.Wizard.btnNext.Enabled = false;
                    Wizard.TransferCMD.SignInRC(rcTarget, txtUserName.Text.Trim(), txtPassword.Text.Trim(), txtDatabase.Text.Trim(), txtServer.Text.Trim(), chkUseWA.Checked);
                }
                catch (Exception ex)
                {
                    // Known errors have already been shown to the user, so cancelling keeps the
                    // wizard on this page, with Next enabled again for a retry. Unknown errors are
                    // rethrown unchanged.
                    if (HandleKnownException(ex))
                    {
                        sea.Cancel = true;
                        this.Wizard.btnNext.Enabled = NextEnabled();
                    }
                    else
                        throw;
                }
                finally
                {
                    // This restores the cursor whether sign-in succeeded, was handled or was
                    // rethrown.
                    Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
        }
        #endregion

        private void chkUseWA_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkUseWA.Checked)
            {
                txtUserName.Text = WindowsIdentity.GetCurrent().Name;
                txtPassword.Text = WA_PWD;
                txtUserName.ReadOnly = true;
                txtPassword.ReadOnly = true;
            }
            else
            {
                // Unticking unlocks both boxes and clears the password, but it leaves the account
                // name in the user name box.
                txtUserName.ReadOnly = false;
                txtPassword.ReadOnly = false;
                txtPassword.Text = "";
            }
        }

        #region Protected Method
        /// <summary>
        /// Align controls
        /// </summary>
        protected override void AlignControls()
        {
            base.AlignControls();
            // Each field is stretched to 30 pixels short of this control's Right edge. For
            // example, with Right at 500 and a text box at Left 120, the width becomes 350.
            int uiRightMargin = base.Right - 30;

            txtUserName.Width = uiRightMargin - txtUserName.Left;
            txtPassword.Width = uiRightMargin - txtPassword.Left;
            txtServer.Width = uiRightMargin - txtServer.Left;
            txtDatabase.Width = uiRightMargin - txtDatabase.Left;
            chkUseWA.Width = uiRightMargin - chkUseWA.Left;

        }
        #endregion

        #region Private Method
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepLogin));
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.chkUseWA = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtDatabase = new System.Windows.Forms.TextBox();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtUserName
            // 
            resources.ApplyResources(this.txtUserName, "txtUserName");
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.TextChanged += new System.EventHandler(this.txtUserName_TextChanged);
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
            // 
            // chkUseWA
            // 
            resources.ApplyResources(this.chkUseWA, "chkUseWA");
            this.chkUseWA.Name = "chkUseWA";
            this.chkUseWA.UseVisualStyleBackColor = true;
            this.chkUseWA.CheckedChanged += new System.EventHandler(this.chkUseWA_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // txtDatabase
            // 
            resources.ApplyResources(this.txtDatabase, "txtDatabase");
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.TextChanged += new System.EventHandler(this.txtDatabase_TextChanged);
            // 
            // txtServer
            // 
            resources.ApplyResources(this.txtServer, "txtServer");
            this.txtServer.Name = "txtServer";
            this.txtServer.TextChanged += new System.EventHandler(this.txtServer_TextChanged);
            // 
            // StepLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkUseWA);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtDatabase);
            this.Controls.Add(this.txtServer);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUserName);
            this.Name = "StepLogin";
            this.NextStep = "Step3";
            this.PreviousStep = "Step1";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.StepLogin_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
