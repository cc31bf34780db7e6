/*
 * Provides the shared base for the transfer wizard's pages. It is a user control that holds each
 * page's title and footer text, the names of the pages before and after it, and a reference to the
 * hosting WizardFrame. Subclasses override OnNext, OnPrev, OnCancel and BeforeStepLoad, and
 * BeforeStepLoad runs AlignControls so a page can size its controls just before it is shown.
 * HandleKnownException turns recognised exception types into error boxes built from the wizard's
 * resource strings and returns whether it did so, so callers can rethrow the rest. StepEventArgs
 * carries a Cancel flag that StepLogin sets after a handled sign-in error.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

using ProxyContent;
using Connectivity.Library.Common.Windows;
using Connectivity.Library.Common.ContentCenter.Objects;

namespace TransferUtility.UI
{
    /// <summary>
    /// Base class for the steps of the transfer wizard.
    /// </summary>
    [
    DefaultEvent("ShowStep")
    ]   
    public class BaseStep : System.Windows.Forms.UserControl
    {
        #region Private Member
        /// <summary>
        /// Stays null until the Wizard property is assigned, and HandleKnownException and derived
        /// pages dereference it without a check, so it must be set before they run.
        /// </summary>
        private WizardFrame wizard = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        //default internal properties
        private string previousStep = "";
        /// <summary>
        /// Both step names start empty, which matches the DefaultValue("") on their properties, so
        /// the designer writes them out only when a page changes them.
        /// </summary>
        private string nextStep = "";
        /// <summary>
        /// The DefaultValue attributes on StepTitle and StepFoot only steer designer serialization
        /// and reset, so these fields start null until the designer or code sets them.
        /// </summary>
        private string stepTitle = null;
        private string stepFoot = null;
        #endregion
        #region Constructor
        public BaseStep()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

        }
        #endregion

        #region Public Method
        /// <summary>
        /// The base does nothing. Overrides do the page's work when Next is pressed and may set
        /// e.Cancel, as StepLogin does after a handled sign-in failure.
        /// </summary>
        public virtual void OnNext(StepEventArgs e)
        {
        }

        public virtual void OnPrev(StepEventArgs e)
        {
            
        }

        public virtual void OnCancel(StepEventArgs e)
        {
        }

        /// <summary>
        /// Called before the step is loaded
        /// </summary>
        /// <param name="e"></param>
        public virtual void BeforeStepLoad(StepEventArgs e)
        {
            // Because AlignControls is virtual, a derived page's layout runs each time it is about
            // to load. StepLogin's override stretches its fields to the current right edge this
            // way.
            AlignControls();
        }

        /// <summary>
        /// Apply font to base step controls
        /// </summary>
        public void Initialize()
        {
            // The constructor does not call this, so a caller must call it for the page to take on
            // InvAppWrapper.CurrentFont.
            FontUtil.SetControlFont(this, InvAppWrapper.CurrentFont);
        }
        #endregion

        #region Protected Method
        /// <summary>
        /// Align controls, this is automatically handled in the parents
        /// </summary>
        protected virtual void AlignControls()
        {
        }
        #endregion

        #region Public Proerty
        /// <summary>
        /// The base always reports None, and derived pages can override it to report a different
        /// result.
        /// </summary>
        public virtual DialogResult DialogResult
        {
            get { return DialogResult.None; }
        }
        #endregion

        #region Protected Method
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The disposing flag is true only on an explicit Dispose call, so the designer
            // container is released only on that path. The finalizer path goes straight to the
            // base.
            if ( disposing )
            {
                if (components != null) 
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseStep));
            this.SuspendLayout();
            // 
            // BaseStep
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "BaseStep";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Gets/Sets the step title
        /// </summary>
        [Browsable( true ),
        Description( "Gets/Sets the step title" ),
		DefaultValue( "Title" ),
        Localizable( true )]
        public string StepTitle
        {
            get
            {
                return stepTitle;
            }
            set
            {
                stepTitle = value;
            }
        }

        /// <summary>
        /// Gets/Sets the step foot
        /// </summary>
        [Browsable(true),
        Description( "Gets/Sets the step foot" ),
        DefaultValue( "Foot" ),
		Localizable( true )]
        public string StepFoot
        {
            get
            {
                return stepFoot;
            }
            set
            {
                stepFoot = value;
            }
        }
        /// <summary>
        /// Get/Set the next step in the wizard process
        /// </summary>
        [
        Browsable( true ),
        Category("Wizard Step"),
        Description("Gets/Sets the next step in the wizard process"),
        DefaultValue("")
        ]
        public string NextStep
        {
            get
            {
                return nextStep;
            }

            set
            {
                nextStep = value;
            }
        }
	    /// <summary>
	    /// Get/Set the previous step in the wizard process
	    /// </summary>
        [
        Browsable( true ),
        Category("Wizard Step"),
        Description("Gets/Sets the previous step in the wizard process"),
        DefaultValue("")
        ]
        public string PreviousStep
        {
            get
            {
                return previousStep;
            }

            set
            {
                previousStep = value;
            }
        }

        /// <summary>
        /// Reference to the Wizard
        /// </summary>
        [Browsable(false)]
        public WizardFrame Wizard
        {
            get 
            {
                return wizard;
            }
            set
            {
                wizard = value;
            }
        }

        /// <summary>
        /// Handle common known exceptions
        /// </summary>
        protected virtual Boolean HandleKnownException(Exception ex)
        {
            // This starts true and is cleared only in the two branches that leave an exception
            // unrecognised.
            bool bHandled = true;
            if (ex is ProxySoapException)
            {
                ProxySoapException pSoapEx = ex as ProxySoapException;
                // The message key is "TU.SoapExCode:" followed by the fault's SoapCode. For
                // example, a SoapCode of 300 looks up "TU.SoapExCode:300".
                MessageBox.Show(Wizard.ResourceManager.GetString(string.Format("{0}{1}", "TU.SoapExCode:", pSoapEx.SoapCode)), Wizard.ResourceManager.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (ex is TUGeneralException)
            {
                TUGeneralException tuGEx = ex as TUGeneralException;
                string errTitle = Wizard.ResourceManager.GetString("TU.TransferTitle");
                // Only this one error code gets an extended title, in the form "<transfer title> -
                // <unsupported-vault title>". Every other code uses the plain transfer title.
                if (tuGEx.ErrCode == "TU.UNSUPPORTEDVAULT_TEXT")
                {
                    errTitle += " - " + Wizard.ResourceManager.GetString("TU.UNSUPPORTEDVAULT_TITLE");
                }
                // The exception's ErrCode itself is used as the resource key for the message text.
                MessageBox.Show(Wizard.ResourceManager.GetString(tuGEx.ErrCode), errTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (ex is System.IO.IOException)
            {
                System.IO.IOException ioEx = ex as System.IO.IOException;
                // The TU.IOException resource is used as a format string, and the I/O exception's
                // message fills its {0}.
                MessageBox.Show(string.Format( Wizard.ResourceManager.GetString("TU.IOException"), ioEx.Message), Wizard.ResourceManager.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if ((ex is InvalidOperationException))
            {
                // ErrorWrapper takes the exception's HRESULT as ErrorCode. Only the two codes
                // below are handled, and any other InvalidOperationException is left to the
                // caller.
                ErrorWrapper errWrapper = new ErrorWrapper(ex);
                if ((errWrapper.ErrorCode == -2146233079) || (errWrapper.ErrorCode == -2146233088))
                {
                    string productversion = "";
                    string occurence_text = Wizard.ResourceManager.GetString("TU.VER");

                    // Each host product adds one TU.VER-formatted entry, with {0} as its display
                    // name and {1} as its version. With two host products, two entries are
                    // appended in order.
                    foreach (Autodesk.Connectivity.WebServices.Product hProduct in TransferCommand.HostProducts)
                    {
                        productversion += string.Format(occurence_text, hProduct.DisplayName, hProduct.ProductVersion);
                    }

                    string finalHostMessage = Wizard.ResourceManager.GetString("TU.INCOMPATIBLEWITHVER");
                    // The result is the incompatibility header, then a newline, then the product
                    // entries.
                    finalHostMessage = string.Format("{0}\n{1}", finalHostMessage, productversion);

                    MessageBox.Show(finalHostMessage, Wizard.ResourceManager.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    bHandled = false;
            }
            else
                bHandled = false;

            // False tells the caller that no message was shown, so it must deal with the exception
            // itself.
            return bHandled;
        }
        #region EventHandler

        private static object showStep = new object();

        #endregion
    }
    
    #region Event Wrapper Class
    /// <summary>
    /// Event arguments for wizard step navigation
    /// </summary>
	public class StepEventArgs : System.EventArgs
	{
        /// <summary>
        /// Defaults to false, so navigation goes ahead unless a handler sets it.
        /// </summary>
        private bool cancel = false;

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
    #endregion
}
