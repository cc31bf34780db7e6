/*
 * A wizard page that lists the user's source libraries as a checkbox list, with the destination
 * libraries shown beside them for reference. When Wizard.NewLoginNeeded is set, BeforeStepLoad
 * clears and refills both lists from Wizard.TransferCMD. Source libraries that conflict by name or
 * ID start unchecked, and unmigrated legacy libraries are left out. Next is enabled only while at
 * least one source library is checked, a rule kept both on page entry and on every check change.
 * OnNext runs the conflict check, then the unselected-parent warning, and passes the checked
 * library names to TransferCMD only if neither cancels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using ProxyContent.Content;

namespace TransferUtility.UI
{
    /// <summary>
    /// Summary description for Step2.
    /// </summary>
    public class StepSelectLib : BaseStep
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Caption above the destination list; AlignControls moves it to 15 pixels below the source
        /// list.
        /// </summary>
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Shows destination libraries for reference only: it has no checkboxes, and nothing in
        /// this page reads its items after they are added.
        /// </summary>
        private System.Windows.Forms.ListView lstDestLibs;
        /// <summary>
        /// Checkbox list whose checked items are the selection; each item's Name is the library
        /// name and its Text is the display name.
        /// </summary>
        private System.Windows.Forms.ListView lstSourceLibs;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;

        public StepSelectLib()
        {
            // This call is required by the Windows Form Designer
            InitializeComponent();
        }

        private void StepSelectLib_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Both lists are rebuilt only when Wizard.NewLoginNeeded is set, so returning to this page
        /// otherwise keeps the user's checks.
        /// </summary>
        public override void BeforeStepLoad(StepEventArgs e)
        {
            base.BeforeStepLoad(e);
            Wizard.SetupHelpID("CC_LibraryTransferGuide_SelectLib_Page");

            try
            {
                if (Wizard.NewLoginNeeded)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Wizard.btnNext.Enabled = false;

                    // Cleared first because both Display methods only append items.
                    lstSourceLibs.Items.Clear();
                    lstDestLibs.Items.Clear();
                    DisplayDestLibs();
                    DisplaySourceLibs();

                    // Reset only after both lists have loaded; if either call throws, the flag
                    // stays set and the next visit reloads.
                    Wizard.NewLoginNeeded = false;
                }
            }
            catch (Exception ex)
            {
                // A handled exception is swallowed and the page shows whatever was loaded; any
                // other is rethrown after finally restores the cursor.
                if (!HandleKnownException(ex))
                    throw;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            // Runs whether or not the lists were rebuilt: Next is enabled exactly when at least
            // one source library is checked, the same rule lstSourceLibs_ItemChecked keeps.
            if (lstSourceLibs.CheckedItems.Count > 0)
                Wizard.btnNext.Enabled = true;
            else
                Wizard.btnNext.Enabled = false;
        }

        /// <summary>
        /// The source list takes half the page height less 30 pixels, the label sits 15 below it,
        /// and the destination list fills down to 35 above the bottom; for Height 400 the source
        /// list is 170 high.
        /// </summary>
        protected override void AlignControls()
        {
            base.AlignControls();
            // Right margin of 30: with Right 500 and a list Left of 20, both lists become 450
            // wide.
            int nRight = Right - 30;

            lstSourceLibs.Width = nRight - lstSourceLibs.Left;
            lstSourceLibs.Height = Height / 2 - 30;
            label2.Top = lstSourceLibs.Bottom + 15;
            lstDestLibs.Top = label2.Bottom + 3;
            lstDestLibs.Width = lstSourceLibs.Width;
            lstDestLibs.Height = Bottom - 35 - lstDestLibs.Top;
        }

        private void DisplayDestLibs()
        {
            Dictionary<string, LibraryInfo> libInfo = Wizard.TransferCMD.GetDestUserLibsInfo();

            foreach (string libName in libInfo.Keys)
            {
                LibraryInfo lib = libInfo[libName];
                // Text shows the display name; Name and the tooltip hold the library name.
                ListViewItem item = new ListViewItem(lib.DisplayName);
                item.Name = lib.LibraryName;
                item.ToolTipText = lib.LibraryName;
                lstDestLibs.Items.Add(item);
            }

            lstDestLibs.Sorting = SortOrder.Ascending; // Must follow the lstDestLibs.Items.Add

        } // DisplayDestLibs()

        private void DisplaySourceLibs()
        {
            // A null result leaves the list empty, so Next stays disabled.
            Dictionary<string, LibraryInfo> libInfo = Wizard.TransferCMD.GetSourceUserLibsInfo();
            if (libInfo == null)
                return;

            // Check for name/guid conflicts.
            Dictionary<string, System.Guid> dictSourceLibNames = new Dictionary<string, System.Guid>();
            // Keys are library names mapped to library IDs, the form the conflict check expects.
            foreach (string libName in libInfo.Keys)
                dictSourceLibNames[libName] = libInfo[libName].LibraryId;

            StringCollection nameConflicts;
            StringCollection guidConflicts;
            // Fills two collections of conflicting library names, one for name conflicts and one
            // for ID conflicts; both are tested for each library below.
            Wizard.TransferCMD.GetConflictLibraries(dictSourceLibNames, out nameConflicts, out guidConflicts);

            foreach (string libName in libInfo.Keys)
            {
                LibraryInfo lib = libInfo[libName];
                // Unmigrated legacy libraries are left out of the list, so they can never be
                // selected.
                if (Wizard.TransferCMD.IsUnmigratedLegacyLibrary(lib.LibraryName))
                    continue;

                ListViewItem item = new ListViewItem(lib.DisplayName);
                item.Name = lib.LibraryName;
                item.ToolTipText = lib.LibraryName;
                // A library is pre-checked only when its lowercased library name is in neither
                // conflict set, so the sets must hold lowercase names or every library would be
                // pre-checked.
                item.Checked = (!nameConflicts.Contains(libName.ToLower()) && !guidConflicts.Contains(libName.ToLower()));
                lstSourceLibs.Items.Add(item);
            }

            // Make sure it's ordered by display name
            lstSourceLibs.Sorting = SortOrder.Ascending;  // Must follow the lstSourceLibs.Items.Add
        } // DisplaySourceLibs()

        /// <summary>
        /// Maps each checked library name to its display name and asks TransferCMD whether any of
        /// them conflict for Wizard.TransferToDC; a true result cancels leaving the page.
        /// </summary>
        private void ValidateSelectedLib(StepEventArgs sea)
        {
            Dictionary<string, string> libNameDisplayNameDict = new Dictionary<string, string>();
            foreach (ListViewItem item in lstSourceLibs.CheckedItems)
            {
                libNameDisplayNameDict[item.Name] = item.Text;
            }

            StringCollection conflictLibraries;
            if (Wizard.TransferCMD.ReportNameGuidConflict(libNameDisplayNameDict, Wizard.TransferToDC, out conflictLibraries))
            {
                // return if conflicting library is selected
                sea.Cancel = true;
            }
        } // ValidateSelectedLib()

        /// <summary>
        /// A null or empty message means there is nothing to warn about; otherwise a Yes/No warning
        /// with No as the default is shown, and only No cancels.
        /// </summary>
        private void ReportUnselectedParents(StepEventArgs sea)
        {
            string msg = Wizard.TransferCMD.ReportUnselectedParents(GetSelectedLibNames());
            if (msg != null && msg.Length > 0)
            {
                if (MessageBox.Show(msg, Wizard.ResourceManager.GetString("TU.TransferTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    sea.Cancel = true;
            }
        } // ReportUnselectedParents()

        /// <summary>
        /// The checks run in order, and each later step runs only if no earlier one set Cancel, so
        /// the selected names are passed on only after both checks pass.
        /// </summary>
        public override void OnNext(StepEventArgs sea)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                ValidateSelectedLib(sea);

                if (!sea.Cancel)
                    ReportUnselectedParents(sea);

                if (!sea.Cancel)
                    Wizard.TransferCMD.PassSelectedLibNames(GetSelectedLibNames());
            }
            catch (Exception ex)
            {
                if (!HandleKnownException(ex))
                    throw;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns library names from item Name, not display names, in the list's display-name
        /// order.
        /// </summary>
        private StringCollection GetSelectedLibNames()
        {
            StringCollection retVal = new StringCollection();
            foreach (ListViewItem item in lstSourceLibs.CheckedItems)
            {
                retVal.Add(item.Name);
            }
            return retVal;
        }

        /// <summary>
        /// Updates Next on every check change, so it never allows moving on with nothing selected.
        /// </summary>
        private void lstSourceLibs_ItemChecked(object sender, System.Windows.Forms.ItemCheckedEventArgs e)
        {
            if (lstSourceLibs.CheckedItems.Count > 0)
                Wizard.btnNext.Enabled = true;
            else
                Wizard.btnNext.Enabled = false;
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StepSelectLib));
            label2 = new System.Windows.Forms.Label();
            lstDestLibs = new System.Windows.Forms.ListView();
            columnHeader2 = new System.Windows.Forms.ColumnHeader();
            lstSourceLibs = new System.Windows.Forms.ListView();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // lstDestLibs
            // 
            lstDestLibs.BackColor = System.Drawing.SystemColors.Control;
            lstDestLibs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeader2 });
            lstDestLibs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(lstDestLibs, "lstDestLibs");
            lstDestLibs.MultiSelect = false;
            lstDestLibs.Name = "lstDestLibs";
            lstDestLibs.ShowItemToolTips = true;
            lstDestLibs.UseCompatibleStateImageBehavior = false;
            lstDestLibs.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            resources.ApplyResources(columnHeader2, "columnHeader2");
            // 
            // lstSourceLibs
            // 
            lstSourceLibs.CheckBoxes = true;
            lstSourceLibs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeader1 });
            lstSourceLibs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(lstSourceLibs, "lstSourceLibs");
            lstSourceLibs.Name = "lstSourceLibs";
            lstSourceLibs.ShowItemToolTips = true;
            lstSourceLibs.UseCompatibleStateImageBehavior = false;
            lstSourceLibs.View = System.Windows.Forms.View.Details;
            lstSourceLibs.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(lstSourceLibs_ItemChecked);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(columnHeader1, "columnHeader1");
            // 
            // StepSelectLib
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            Controls.Add(lstSourceLibs);
            Controls.Add(lstDestLibs);
            Controls.Add(label2);
            Name = "StepSelectLib";
            NextStep = "Step4";
            PreviousStep = "Step2";
            resources.ApplyResources(this, "$this");
            Load += new System.EventHandler(StepSelectLib_Load);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

    }
}
