/*
 * A wizard page that runs the library transfer on a thread-pool task and shows its progress and
 * final result. On load it disables navigation and starts TransferCMD.Run with this page as the
 * progress handler. TransferDone then runs on the UI thread, turns a faulted run into a failed
 * result and calls SetFinishState. The label and progress-bar callbacks can be called from the
 * worker thread, so each one moves itself onto the UI thread with Invoke before touching controls.
 * m_runResult stays null while the run is in progress, and OnCancel relies on that: during a run
 * it only records the request in m_canceled, which is exposed through Canceled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;

namespace TransferUtility.UI
{
    /// <summary>
    /// Summary description for Step4.
    /// </summary>
    public class StepTransfering : BaseStep, IProgressingFormHandler
    {
        /// <summary>
        /// Set by OnCancel while the run is in progress and read or reset through Canceled; the
        /// page itself never acts on it.
        /// </summary>
        private bool m_canceled = false;
        /// <summary>
        /// Stays null while the run is in progress; OnCancel treats null as running, and
        /// SetFinishState reads it without a null check, so it must be set before that call.
        /// </summary>
        RunResult m_runResult = null;

        /// <summary>
        /// Holds the default None until SetFinishState sets OK, whatever the outcome.
        /// </summary>
        private System.Windows.Forms.DialogResult m_DlgResult;
        public override System.Windows.Forms.DialogResult DialogResult
        {
            get { return m_DlgResult; }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblLibraryProgress;
        private System.Windows.Forms.Label lblFamilyProgress;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.LinkLabel lnkReport;

        public StepTransfering()
        {
            InitializeComponent();
        }

        protected override void AlignControls()
        {
            base.AlignControls();
            progressBar1.Width = Right - 30 - progressBar1.Left;
            // Keeps the family label 2 pixels above the bar.
            lblFamilyProgress.Top = progressBar1.Top - 2 - lblFamilyProgress.Height;
        }

        private void StepTransfering_Load(object sender, System.EventArgs e)
        {
            // Back and Next stay disabled for the whole run, and SetFinishState keeps them
            // disabled afterwards.
            Wizard.btnNext.Enabled = false;
            Wizard.btnBack.Enabled = false;
            Wizard.btnCancel.Text = WizardFrame.STRCANCEL;
            Wizard.SetupHelpID("CC_LibraryTransferGuide_Transfer_Page");

            // The run goes to the thread pool, leaving the UI thread free to handle the Invoke
            // calls of the progress callbacks; ContinueWith calls TransferDone with the finished
            // task whether it completed or faulted.
            Task.Run(() =>
            {
                TransferLibrary();
            }
            ).ContinueWith(TransferDone);
        }

        private void TransferLibrary()
        {
            // Blocks this worker until the run ends and assigns the result only if Run returns;
            // this page is passed as the progress handler.
            m_runResult = Wizard.TransferCMD.Run(this, Wizard.TransferCMD.GetSelectedLibs());  // pass in TU form
        }

        private void TransferDone(object result)
        {
            if (this.InvokeRequired)
            {
                // Re-enters on the UI thread with the same task; Invoke waits until that call
                // finishes.
                this.Invoke(new AsyncCallback(TransferDone), new object[] { result });
                return;
            }
            // A run that threw returns no result: its error is shown, and the run ends as failed so
            // that the page still finishes and can be closed.
            Task run = (Task)result;
            if (run.IsFaulted)
            {
                // The failure is recorded before SetFinishState, which needs m_runResult to be
                // set.
                m_runResult = new RunResult { Result = RunResult.TransferResult.eFail };
                // Task.Exception wraps what Run threw in an AggregateException, so its first inner
                // exception is the one handled and shown.
                Exception ex = run.Exception.InnerException;
                if (!HandleKnownException(ex))
                    MessageBox.Show(string.Format(Wizard.ResourceManager.GetString("TU.UnknownEx"), ex.Message), Wizard.ResourceManager.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            SetFinishState();
        }

        private delegate void VoidDelegate();

        /// <summary>
        /// Shows the final counts and switches Cancel to Close; it is reached after Run returns or
        /// throws, and TransferDone has set m_runResult either way.
        /// </summary>
        public void SetFinishState()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidDelegate(SetFinishState));  // this method must run on the same thread as the controls it manipulats
                return;
            }

            // OK is set for finished, failed and cancelled runs alike.
            m_DlgResult = DialogResult.OK;

            // Any outcome but cancel, including a failure, shows the finish text and fills the
            // bar; a cancelled run leaves the bar where it stopped.
            if (m_runResult.Result != RunResult.TransferResult.eCancel)
            {
                // The success and failure counts are the format's first two arguments.
                lblLibraryProgress.Text = string.Format(Wizard.ResourceManager.GetString("TU.TransferResultFinish"), m_runResult.NumSuccess, m_runResult.NumFailed);
                StepTitle = Wizard.ResourceManager.GetString("TU.TransferFinish");
                progressBar1.Value = progressBar1.Maximum;
            }
            else
            {
                lblLibraryProgress.Text = string.Format(Wizard.ResourceManager.GetString("TU.TransferResultCancel"), m_runResult.NumSuccess, m_runResult.NumFailed);
                StepTitle = Wizard.ResourceManager.GetString("TU.TransferCancel");
            }
            Wizard.SetDescription(StepTitle); // Step title is not refreshed once Wizard is in "ModalState = 2"
            // Once Cancel reads Close, OnCancel lets the page close because m_runResult is now
            // set.
            Wizard.btnCancel.Text = WizardFrame.STRCLOSE;
            Wizard.btnBack.Enabled = false;
            Wizard.btnNext.Enabled = false;
            this.lblFamilyProgress.Visible = false;
            this.lnkReport.Visible = m_runResult.LogFilePath != null; // a run that threw names no log
            Wizard.SetupHelpID("CC_LibraryTransferGuide_Finish_Page");
        }

        /// <summary>
        /// Cancel during a run only records the request in m_canceled and keeps the page open;
        /// after the run, with m_runResult set, it lets the wizard close.
        /// </summary>
        public override void OnCancel(StepEventArgs e)
        {
            if (m_runResult == null) // in the middle of run
            {
                m_canceled = true; // let the run determine what to do
                e.Cancel = true;
            }
            else // run is done
                e.Cancel = false;
        }

        private delegate void SetLabelTextDelegate(string text, int current, int total);
        public void SetLibraryLabelText(string libName, int current, int total)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetLabelTextDelegate(SetLibraryLabelText), libName, current, total);  // this method must run on the same thread as the controls it manipulats
                return;
            }

            // A total of zero or less shows just the name with no position counter; with total 5
            // and current 2, the name and both numbers fill the format.
            if (total > 0)
                lblLibraryProgress.Text = string.Format(Wizard.ResourceManager.GetString("TU.ProcessLibrary"), libName, current, total);
            else
                lblLibraryProgress.Text = libName;

            // Repaints now rather than waiting for the next paint message.
            lblLibraryProgress.Refresh();
        }
        public void SetFamilyLabelText(string famName, int current, int total)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetLabelTextDelegate(SetFamilyLabelText), famName, current, total);  // this method must run on the same thread as the controls it manipulats
                return;
            }

            if (total > 0)
                lblFamilyProgress.Text = string.Format(Wizard.ResourceManager.GetString("TU.ProcessFamily"), famName, current, total);
            else
                lblFamilyProgress.Text = famName;

            lblFamilyProgress.Refresh();
        }

        /// <summary>
        /// The post-processing phase reuses both labels with its own format strings.
        /// </summary>
        public void SetPostProcessLibLabelText(string libName, int current, int total)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetLabelTextDelegate(SetPostProcessLibLabelText), libName, current, total);  // this method must run on the same thread as the controls it manipulats
                return;
            }

            if (total > 0)
                lblLibraryProgress.Text = string.Format(Wizard.ResourceManager.GetString("TU.PostProcessLibrary"), libName, current, total);
            else
                lblLibraryProgress.Text = libName;

            lblLibraryProgress.Refresh();
        }
        public void SetPostProcessFamilyLabelText(string famName, int current, int total)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetLabelTextDelegate(SetPostProcessFamilyLabelText), famName, current, total);  // this method must run on the same thread as the controls it manipulats
                return;
            }

            if (total > 0)
                lblFamilyProgress.Text = string.Format(Wizard.ResourceManager.GetString("TU.PostProcessFamily"), famName, current, total);
            else
                lblFamilyProgress.Text = famName;

            lblFamilyProgress.Refresh();
        }

        public void UpdateFamilyStep()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidDelegate(UpdateFamilyStep));
                return;
            }
            // Step is reset to 1 because UpdateLibCatStep may have left a larger step; PerformStep
            // clamps Value at Maximum, so extra calls do not throw.
            progressBar1.Step = 1;
            progressBar1.PerformStep();
            progressBar1.Refresh();
        }

        private delegate void UpdateLibCatStepDelegate(int step);
        public void UpdateLibCatStep(int step)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateLibCatStepDelegate(UpdateLibCatStep), step);
                return;
            }
            // The step size stays on the bar until the next call sets it again.
            progressBar1.Step = step;
            progressBar1.PerformStep();
            progressBar1.Refresh();
        }

        /// <summary>
        /// Read by the run to learn of a cancel request; the setter can clear or set the flag
        /// directly.
        /// </summary>
        public bool Canceled
        {
            get { return m_canceled; }
            set { m_canceled = value; }
        }

        private delegate void InitProgressBarDelegate(int families);
        /// <summary>
        /// With families 40 the bar runs from 0 to 40 and starts empty; with 0 or fewer it becomes
        /// a full one-unit bar, and later steps stay clamped at full.
        /// </summary>
        public void InitProgressBar(int families)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new InitProgressBarDelegate(InitProgressBar), families);  // this method must run on the same thread as the controls it manipulats
                return;
            }

            progressBar1.Minimum = 0;
            if (families > 0)
            {
                progressBar1.Maximum = families;
                progressBar1.Value = 0;
            }
            else
            {
                progressBar1.Maximum = 1;
                progressBar1.Value = 1;
            }
            progressBar1.Refresh();
        } // InitProgressBar()

        /// <summary>
        /// True only on Yes; No is the default button, so pressing Enter keeps the run going.
        /// </summary>
        public bool CancelConfirm()
        {
            return (DialogResult.Yes == MessageBox.Show(Wizard.ResourceManager.GetString("TU.TransferCloseConfirm"), Wizard.ResourceManager.GetString("TU.TransferTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2));
        }

        private delegate void SetEnabledDelegate(bool value);

        /// <summary>
        /// Builds the message from the state the run failed in, shows it in an error box and
        /// returns it. Create and delete show the exception's own message for access and IO errors.
        /// A SOAP error in any state maps to the resource key TU.SoapExCode: plus the code, so code
        /// 12 looks up TU.SoapExCode:12. Category and family failures are wrapped with libName into
        /// TU.LibTransFailed.
        /// </summary>
        public string DisplayErrorDialog(TransferCommand.TransferState state, string libName, string entityName, System.Exception ex)
        {
            string exMsg = string.Empty;
            if (state == TransferCommand.TransferState.eCreateLibrary)
            {
                if ((ex is System.UnauthorizedAccessException) || (ex is System.IO.IOException))
                    exMsg = string.Format("{0}\n\n{1}", Wizard.ResourceManager.GetString("Err.CreateLibFailed"), ex.Message);
                else if (ex is ProxyContent.ProxySoapException)
                {
                    ProxyContent.ProxySoapException psex = ex as ProxyContent.ProxySoapException;
                    // A code with no resource entry makes GetString return null, which
                    // string.Format writes as empty text after the generic line.
                    exMsg = string.Format("{0}\n\n{1}", Wizard.ResourceManager.GetString("Err.CreateLibFailed"), Wizard.ResourceManager.GetString(string.Format("{0}{1}", "TU.SoapExCode:", psex.SoapCode)));
                }
                else
                    exMsg = string.Format("{0}\n\n{1}", Wizard.ResourceManager.GetString("Err.CreateLibFailed"), Wizard.ResourceManager.GetString("Text.GeneralFailReason"));
            }
            else if (state == TransferCommand.TransferState.eDeleteLibrary)
            {
                if ((ex is System.UnauthorizedAccessException) || (ex is System.IO.IOException))
                    exMsg = string.Format("{0}\n\n{1}", Wizard.ResourceManager.GetString("Text.DeleteLibFailed"), ex.Message);
                else if (ex is ProxyContent.ProxySoapException)
                {
                    ProxyContent.ProxySoapException psex = ex as ProxyContent.ProxySoapException;
                    exMsg = string.Format("{0}\n\n{1}", Wizard.ResourceManager.GetString("Text.DeleteLibFailed"), Wizard.ResourceManager.GetString(string.Format("{0}{1}", "TU.SoapExCode:", psex.SoapCode)));
                }
                else
                    exMsg = string.Format("{0}\n\n{1}", Wizard.ResourceManager.GetString("Text.DeleteLibFailed"), Wizard.ResourceManager.GetString("Text.GeneralFailReason"));
            }
            else if (state == TransferCommand.TransferState.eTransferCategory)
            {
                if (ex is ProxyContent.ProxySoapException)
                {
                    ProxyContent.ProxySoapException psex = ex as ProxyContent.ProxySoapException;
                    // The reason has two lines, the generic category message and the SOAP code
                    // text, placed in TU.LibTransFailed beside libName.
                    string strReason = string.Format("{0}\n{1}", Wizard.ResourceManager.GetString("TU.UnableTransCat"), Wizard.ResourceManager.GetString(string.Format("{0}{1}", "TU.SoapExCode:", psex.SoapCode)));
                    exMsg = string.Format(Wizard.ResourceManager.GetString("TU.LibTransFailed"), libName, strReason);
                }
                else
                    exMsg = string.Format(Wizard.ResourceManager.GetString("TU.LibTransFailed"), libName, Wizard.ResourceManager.GetString("TU.UnableTransCat"));
            }
            else if (state == TransferCommand.TransferState.eTransferFamily)
            {
                if (ex is ProxyContent.ProxySoapException)
                {
                    ProxyContent.ProxySoapException psex = ex as ProxyContent.ProxySoapException;
                    // Same as the category case, except that the first line names the family
                    // through entityName.
                    string strReason = string.Format("{0}\n{1}", string.Format(Wizard.ResourceManager.GetString("TU.UnableTransFam"), entityName), Wizard.ResourceManager.GetString(string.Format("{0}{1}", "TU.SoapExCode:", psex.SoapCode)));
                    exMsg = string.Format(Wizard.ResourceManager.GetString("TU.LibTransFailed"), libName, strReason);
                }
                else
                    exMsg = string.Format(Wizard.ResourceManager.GetString("TU.LibTransFailed"), libName, string.Format(Wizard.ResourceManager.GetString("TU.UnableTransFam"), entityName));
            }
            else
                exMsg = string.Format(Wizard.ResourceManager.GetString("TU.LibTransFailed"), libName, Wizard.ResourceManager.GetString("TU.UnknonwErrInRun"));

            MessageBox.Show(exMsg, Wizard.ResourceManager.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);

            // The text shown in the box is also returned to the caller.
            return exMsg;
        }

        /// <summary>
        /// Reachable only after SetFinishState has made the link visible, which requires a non-null
        /// LogFilePath; on Unix the path is quoted so that spaces keep it one argument for
        /// xdg-open.
        /// </summary>
        private void lnkReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // On Windows, UseShellExecute opens the log with the program associated with its file
            // type; .NET 8 defaults this to false. Mono on Linux has no shell open, so there the
            // log's path goes to xdg-open.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + m_runResult.LogFilePath + "\"") { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(m_runResult.LogFilePath) { UseShellExecute = true });
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepTransfering));
            lblLibraryProgress = new System.Windows.Forms.Label();
            lblFamilyProgress = new System.Windows.Forms.Label();
            progressBar1 = new System.Windows.Forms.ProgressBar();
            lnkReport = new System.Windows.Forms.LinkLabel();
            SuspendLayout();
            // 
            // lblLibraryProgress
            // 
            resources.ApplyResources(lblLibraryProgress, "lblLibraryProgress");
            lblLibraryProgress.Name = "lblLibraryProgress";
            // 
            // lblFamilyProgress
            // 
            resources.ApplyResources(lblFamilyProgress, "lblFamilyProgress");
            lblFamilyProgress.Name = "lblFamilyProgress";
            // 
            // progressBar1
            // 
            resources.ApplyResources(progressBar1, "progressBar1");
            progressBar1.Name = "progressBar1";
            // 
            // lnkReport
            // 
            resources.ApplyResources(lnkReport, "lnkReport");
            lnkReport.Name = "lnkReport";
            lnkReport.TabStop = true;
            lnkReport.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkReport_LinkClicked);
            // 
            // StepTransfering
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            Controls.Add(lnkReport);
            Controls.Add(progressBar1);
            Controls.Add(lblFamilyProgress);
            Controls.Add(lblLibraryProgress);
            Name = "StepTransfering";
            PreviousStep = "Step3";
            resources.ApplyResources(this, "$this");
            Load += new System.EventHandler(StepTransfering_Load);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

    }
}
