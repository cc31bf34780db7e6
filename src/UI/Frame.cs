/*
 * Runs a multi-step wizard. Load registers the step controls by name, Initialize applies the font,
 * initializes each step and loads localized button captions, and then the first step is shown.
 * Next and Back let the current step veto the move through StepEventArgs.Cancel, then follow that
 * step's NextStep or PreviousStep name. Closing asks the current step through OnCancel, and only
 * if it doesn't veto does the frame dispose the transfer command and reset the login flag.
 * WizardLine draws the two-pixel separator used above and below the step area.
 */
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServices.RC;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Connectivity.Library.Common;
using Connectivity.Library.Common.Resources;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.Windows;

namespace TransferUtility.UI
{
    public class WizardFrame : System.Windows.Forms.Form
    {
        /// <summary>
        /// Both captions are static, so every WizardFrame shares them. Initialize overwrites them
        /// with localized resource text, and until then they hold the English defaults.
        /// </summary>
        public static string STRCLOSE = "Close";
        public static string STRCANCEL = "Cancel";

        private BaseStep currentStep = null;
        private bool transferToDC = false;
        private bool m_newLoginNeeded = true;
        private TransferTo transferOption = TransferTo.eNone;
        private string m_dcLocation = null;
        private string m_inventorVersion = null;
        private TransferCommand m_transferCmd = null;
        private CCServerProxies.Security.SecurityContext m_context = null;
        private string m_currentHelpId = null;
        
        ResourceManagerUtil m_res = new ResourceManagerUtil();
        

        /// <summary>
        /// Only stores the context and strings. The steps are not created here but in the Load
        /// handler.
        /// </summary>
        public WizardFrame(CCServerProxies.Security.SecurityContext ctx, string dcLocation, string inventorVer)
        {
            InitializeComponent();
            m_context = ctx;
            m_dcLocation = dcLocation;
            m_inventorVersion = inventorVer;

        }

        /// <summary>
        /// Initialize stuff
        /// </summary>
        private void Initialize()
        {
            Font wizardFont = InvAppWrapper.CurrentFont;
            FontUtil.SetControlFont(this, wizardFont);

            // By this point the Load handler has added every step, so each registered step gets
            // Initialize once per load.
            foreach (BaseStep s in steps.Values)
            {
                s.Initialize();
            }

            ImageList list = new ImageList();
            // Routing the icon through an ImageList scales it to the system small-icon size before
            // it goes on the help button.
            list.ImageSize = SystemInformation.SmallIconSize;
            list.Images.Add((Icon)this.m_res.GetObject("command.help"));
            this.btnHelp.Image = list.Images[0];
            STRCANCEL = this.m_res.GetString("TU.Cancel");
            STRCLOSE = this.m_res.GetString("TU.Close");
        }

        public ResourceManagerUtil ResourceManager
        {
            get
            {
                return m_res;
            }
        }

        /// <summary>
        /// Hides Form.DialogResult and returns the current step's result instead. It returns None
        /// before any step is set, and it is only reached through a WizardFrame-typed reference.
        /// </summary>
        public DialogResult DialogResult
        {
            get
            {
                if (this.currentStep != null)
                {
                    return this.currentStep.DialogResult;
                }
                else
                {
                    return DialogResult.None;
                }
            }
        }

        public string DCLocation
        {
            get
            {
                return m_dcLocation;
            }
        }

        public string InventorVersion
        {
            get
            {
                return m_inventorVersion;
            }
        }

        public CCServerProxies.Security.SecurityContext SecurityContext
        {
            get
            {
                return m_context;
            }
        }

        public TransferCommand TransferCMD
        {
            get
            {
                return m_transferCmd;
            }
            set
            {
                m_transferCmd = value;
            }
        }

        private System.Windows.Forms.Panel bottomPanel;
        protected System.Windows.Forms.Panel wizardTop;
        private System.Windows.Forms.Label stepDescription;
        protected System.Windows.Forms.Panel panelStep;

        /// <summary>
        /// Steps keyed by name. AddStep overwrites an existing entry with the same name, and
        /// GetStep throws KeyNotFoundException for a name that was never added.
        /// </summary>
        private Dictionary<string, BaseStep> steps = new Dictionary<string, BaseStep>();

        private System.Windows.Forms.Button btnHelp;
        private WizardLine wizardLine2;
        private WizardLine wizardLine1;
        private System.Windows.Forms.Label NextStepDescription;
        public System.Windows.Forms.Button btnCancel;
        public System.Windows.Forms.Button btnBack;
        public System.Windows.Forms.Button btnNext;


        public bool NewLoginNeeded { get { return m_newLoginNeeded; } set { m_newLoginNeeded = value; } }
        public bool TransferToDC { get { return transferToDC; } set { transferToDC = value; } }
        public TransferTo TransferOption { get { return transferOption; } set { transferOption = value; } }

        public void SetDescription(string des)
        {
            stepDescription.Text = des;
        }

        /// <summary>
        /// A null or empty NextStep marks the last step. This reads currentStep, so it is valid
        /// only after SetCurrentStep has run.
        /// </summary>
        protected bool IsFinishedStep()
        {
            return string.IsNullOrEmpty(currentStep.NextStep);
        }

        protected bool IsFirstStep()
        {
            return string.IsNullOrEmpty(currentStep.PreviousStep);
        }

         
        /// <summary>
        /// Runs after currentStep is replaced, so the buttons reflect the new step. On a step with
        /// an empty PreviousStep, Back is disabled. On a step with an empty NextStep, Next is
        /// disabled and Cancel is relabelled Close.
        /// </summary>
        protected void AdjustButtonState()
        {
            btnBack.Enabled = !IsFirstStep();
            btnNext.Enabled = !IsFinishedStep();

            if (IsFinishedStep())
                btnCancel.Text = STRCLOSE;
            else
                btnCancel.Text = STRCANCEL;

        }

        public void AddStep(string name, BaseStep step)
        {
            steps[name] = step;
        }

        public BaseStep GetStep(string name)
        {
            return steps[name];
        }

        /// <summary>
        /// Removes the step from the panel and clears its Wizard back-reference, so the detached
        /// step no longer points at this frame.
        /// </summary>
        private void DetatchStep()
        {
            panelStep.Controls.Remove(this.currentStep);
            this.currentStep.Wizard = null;
        }

        private void AttachStep()
        {
            // Wizard is set before the control joins the panel, so the step can reach the frame
            // while it is being laid out and loaded.
            this.currentStep.Wizard = this;
            this.currentStep.Dock = DockStyle.Fill;
            this.currentStep.PerformAutoScale();
            panelStep.Controls.Add(this.currentStep);
        }

        public void SetCurrentStep(string name)
        {
            // Next is disabled on the last step, so the Next button doesn't normally bring an
            // empty NextStep name here.
            if (name == null || name == "")
            {
                throw new ArgumentException("Step is null or empty", "step");
            }

            // The indexer throws KeyNotFoundException for a name never added with AddStep.
            BaseStep newStep = steps[name];

            if (newStep == null)
            {
                throw new ArgumentException("Step does not contain the name of a step in the wizard", "name");
            }

            // Layout stays suspended during the swap and is resumed in finally, so a step throwing
            // from BeforeStepLoad still leaves the form laid out.
            this.SuspendLayout();
            try
            {
                if (this.currentStep != null)
                {
                    DetatchStep();
                }

                this.currentStep = newStep;

                AdjustButtonState();

                AttachStep();

                this.stepDescription.Text = newStep.StepTitle;
                NextStepDescription.Text = newStep.StepFoot;

                StepEventArgs e = new StepEventArgs();
                // Called last, after the step is attached and both captions are set; the Cancel
                // flag on these args is not read afterwards.
                currentStep.BeforeStepLoad(e);
            }
            finally
            {
                this.ResumeLayout(true);
            }
        }

        private void btnBack_Click(object sender, System.EventArgs e)
        {
            StepEventArgs args = new StepEventArgs();
            try
            {
                // The step can set Cancel to stay where it is. Any exception from the step or from
                // the move shows a message and closes the form, which goes on through FormClosing
                // to the current step's OnCancel.
                currentStep.OnPrev(args);

                if (!args.Cancel)
                {
                    OnPrev();
                }
            }
            catch (Exception ex)
            {
                HandleUnhandledException(ex);
                Close();
            }
        }

        private void btnNext_Click(object sender, System.EventArgs e)
        {
            StepEventArgs args = new StepEventArgs();
            try
            {
                // Same veto and error handling as Back, but the move follows the step's NextStep
                // name.
                currentStep.OnNext(args);

                if (!args.Cancel)
                {
                    OnNext();
                }
            }
            catch (Exception ex)
            {
                HandleUnhandledException(ex);
                Close();
            }
        }

        private void HandleUnhandledException(Exception ex)
        {
            // The resource string receives the exception message as its {0} argument.
            MessageBox.Show(string.Format(m_res.GetString("TU.UnknownEx"), ex.Message),
                                            m_res.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void OnPrev()
        {
            SetCurrentStep(currentStep.PreviousStep);
        }

        private void OnNext()
        {
            SetCurrentStep(currentStep.NextStep);
        }

        private void CleanUp()
        {
            // Disposing and clearing the command together means a second CleanUp does nothing
            // further. NewLoginNeeded returns to true for the next run of the wizard.
            if (m_transferCmd != null)
            {
                m_transferCmd.Dispose();
                m_transferCmd = null;
            }
            this.m_newLoginNeeded = true;
        }

        /// <summary>
        /// Setup the currentHelpID
        /// </summary>
        /// <param name="helpID"></param>
        public void SetupHelpID(string helpID)
        {
            // For example, "abc" becomes "abc.htm". Until this is called, m_currentHelpId is null
            // when help is shown.
            m_currentHelpId = string.Format("{0}.htm", helpID);

        }

        #region Events

        private void WizardFrame_Load(object sender, System.EventArgs e)
        {
            //First create all the steps
            AddStep("Step1", new StepOptions());
            AddStep("Step2", new StepLogin());
            AddStep("Step3", new StepSelectLib());
            AddStep("Step4", new StepTransfering());

            //Initial the UI
            Initialize();
            SetCurrentStep("Step1");
        }

        private void WizardFrame_FormClosing(object sender, FormClosingEventArgs e)
        {

            // If the current step sets Cancel, the form stays open and CleanUp is skipped, so the
            // transfer command survives.
            e.Cancel = handleClosing();

            if (!e.Cancel)
            {
                CleanUp();
            }
        }

        #endregion

        private void btnHelp_Click(object sender, EventArgs e)
        {
            RegistryUtils.ShowHelpOfTheTopic(m_currentHelpId);
        }

        private bool handleClosing()
        {
            StepEventArgs args = new StepEventArgs();
            // Depends on currentStep being set; the Load handler sets Step1 before the user can
            // close the form.
            currentStep.OnCancel(args);

            return args.Cancel;
        }

        private void WizardFrame_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // Routes F1 to the same help topic as the help button and marks the request handled so
            // it isn't processed again.
            if (hlpevent != null && !hlpevent.Handled)
            {
                btnHelp_Click(null, null);
                hlpevent.Handled = true;
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardFrame));
            this.btnCancel = new System.Windows.Forms.Button();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.wizardLine2 = new WizardLine();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.wizardTop = new System.Windows.Forms.Panel();
            this.stepDescription = new System.Windows.Forms.Label();
            this.panelStep = new System.Windows.Forms.Panel();
            this.NextStepDescription = new System.Windows.Forms.Label();
            this.wizardLine1 = new WizardLine();
            this.bottomPanel.SuspendLayout();
            this.wizardTop.SuspendLayout();
            this.panelStep.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.wizardLine2);
            this.bottomPanel.Controls.Add(this.btnHelp);
            this.bottomPanel.Controls.Add(this.btnCancel);
            this.bottomPanel.Controls.Add(this.btnBack);
            this.bottomPanel.Controls.Add(this.btnNext);
            resources.ApplyResources(this.bottomPanel, "bottomPanel");
            this.bottomPanel.Name = "bottomPanel";
            // 
            // wizardLine2
            // 
            resources.ApplyResources(this.wizardLine2, "wizardLine2");
            this.wizardLine2.Name = "wizardLine2";
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.Name = "btnBack";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Name = "btnNext";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // wizardTop
            // 
            this.wizardTop.BackColor = System.Drawing.SystemColors.Control;
            this.wizardTop.Controls.Add(this.stepDescription);
            resources.ApplyResources(this.wizardTop, "wizardTop");
            this.wizardTop.Name = "wizardTop";
            // 
            // stepDescription
            // 
            resources.ApplyResources(this.stepDescription, "stepDescription");
            this.stepDescription.Name = "stepDescription";
            // 
            // panelStep
            // 
            resources.ApplyResources(this.panelStep, "panelStep");
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            this.panelStep.Controls.Add(this.NextStepDescription);
            this.panelStep.Name = "panelStep";
            // 
            // NextStepDescription
            // 
            resources.ApplyResources(this.NextStepDescription, "NextStepDescription");
            this.NextStepDescription.Name = "NextStepDescription";
            // 
            // wizardLine1
            // 
            resources.ApplyResources(this.wizardLine1, "wizardLine1");
            this.wizardLine1.Name = "wizardLine1";
            // 
            // WizardFrame
            // 
            this.AcceptButton = this.btnNext;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.wizardLine1);
            this.Controls.Add(this.wizardTop);
            this.Controls.Add(this.panelStep);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardFrame";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WizardFrame_FormClosing);
            this.Load += new System.EventHandler(this.WizardFrame_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.WizardFrame_HelpRequested);
            this.bottomPanel.ResumeLayout(false);
            this.wizardTop.ResumeLayout(false);
            this.panelStep.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }


    /// <summary>
    /// Summary description for WizardLine.
    /// </summary>
    public class WizardLine : System.Windows.Forms.Control
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Public Methods

        protected override void OnPaint(PaintEventArgs pe)
        {
            Graphics g = pe.Graphics;
            // The grey line on row 0 and the white line on row 1 give an etched look, which fits
            // the control's fixed height of two pixels.
            using (Pen darkPen = new Pen(Color.FromArgb(0x80, 0x80, 0x80)))
            {
                g.DrawLine(darkPen, new System.Drawing.Point(0, 0), new System.Drawing.Point(Width, 0));
            }
            g.DrawLine(Pens.White, new System.Drawing.Point(0, 1), new System.Drawing.Point(Width, 1));
            base.OnPaint(pe);
        }
        #endregion

        #region Public Properties

        protected override Size DefaultSize
        {
            get
            {
                // A new line starts at 75 by 2 pixels.
                return new Size(75, 2);
            }
        }

        /// <summary>
        /// Hides Control.Width, and any width set through it forces the height back to 2: setting
        /// Width to 300 gives a Size of 300 by 2.
        /// </summary>
        [Browsable(true)]
        [Category("Layout")]
        [Description("Gets/Sets the width of the line")]
        public int Width
        {
            get
            {
                return Size.Width;
            }
            set
            {
                Size = new Size(value, 2);
            }
        }

        #endregion

        #region Construction and Destruction

        public WizardLine()
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
