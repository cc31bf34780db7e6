/*
 * Drives the transfer wizard form through its steps as a user would, by checking radio buttons,
 * filling text boxes and clicking Next, then asserts on the visible step, the button states and
 * the libraries that the wizard's TransferCMD reports. TestStores supplies temporary desktop and
 * server folders that each test fills with libraries before the wizard opens. OpenOnLibraries
 * repeats the direction choice and the sign-in, so most tests begin on Step3. Parallel runs are
 * turned off because the tests share process-wide state: one prepends to PATH and another closes
 * every other form in Application.OpenForms.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TransferUtility.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TransferUtility.Tests
{
    public class WizardTests
    {
        [Fact]
        public void OpensOnDirectionPageAndAChoiceEnablesNext()
        {
            // No sign-in happens in this test, so the desktop folder argument is never read and a
            // placeholder path is enough.
            using (WizardFrame wizard = new WizardFrame(null, "unused", "2025"))
            {
                wizard.Show();
                BaseStep options = wizard.GetStep("Step1");
                Assert.True(options.Visible);
                // Next stays disabled until a direction is picked on Step1.
                Assert.False(wizard.btnNext.Enabled);

                ((RadioButton)options.Controls["rdoDC2RC"]).Checked = true;
                Assert.True(wizard.btnNext.Enabled);

                // Per these asserts, rdoDC2RC means TransferToDC is false and TransferOption is
                // TransferTo.eRC.
                wizard.btnNext.PerformClick();
                Assert.False(wizard.TransferToDC);
                Assert.Equal(TransferTo.eRC, wizard.TransferOption);
                Assert.True(wizard.GetStep("Step2").Visible);
            }
        }

        [Fact]
        public void SignsInToTheDesktopFolderAndTheServerInBothDirections()
        {
            using (TestStores stores = new TestStores())
            {
                TestStores.Store(stores.DesktopFolder).CreateLibrary("OnDesktop", Guid.NewGuid());
                TestStores.Store(stores.VaultFolder).CreateLibrary("OnServer", Guid.NewGuid());

                // With toDC false, rdoDC2RC is chosen, so the source is the desktop store
                // ("OnDesktop") and the destination is the server store ("OnServer"). With toDC
                // true the two swap.
                foreach (bool toDC in new[] { false, true })
                {
                    using (WizardFrame wizard = OpenOnLibraries(stores, toDC))
                    {
                        Assert.True(wizard.GetStep("Step3").Visible);
                        Assert.Equal(new[] { toDC ? "OnServer" : "OnDesktop" }, wizard.TransferCMD.GetSourceUserLibsInfo().Keys);
                        Assert.Equal(new[] { toDC ? "OnDesktop" : "OnServer" }, wizard.TransferCMD.GetDestUserLibsInfo().Keys);
                        // The form is closed before the using block disposes it, and the next pass
                        // opens a fresh wizard.
                        wizard.Close();
                    }
                }
            }
        }

        [Fact]
        public void ListsUserLibrariesAndUnchecksThoseTheDestinationHolds()
        {
            using (TestStores stores = new TestStores())
            {
                // The server's "Other" and the desktop's "SameGuid" share this guid, so they match
                // by guid only.
                Guid taken = Guid.NewGuid();
                TestStores.Store(stores.VaultFolder).CreateLibrary("SameName", Guid.NewGuid());
                TestStores.Store(stores.VaultFolder).CreateLibrary("Other", taken);
                var desktop = TestStores.Store(stores.DesktopFolder);
                desktop.CreateLibrary("Fresh", Guid.NewGuid());
                desktop.CreateLibrary("SameName", Guid.NewGuid());
                desktop.CreateLibrary("SameGuid", taken);
                // Standard gets this fixed guid and is kept out of the list, as the assert below
                // shows.
                desktop.CreateLibrary("Standard", new Guid("7c4b738e-bdd6-4b6b-8700-5bf288a284c0"));
                desktop.CreateLibrary("Legacy", Guid.NewGuid());
                string legacy = Path.Combine(stores.DesktopFolder, "Legacy.xml");
                // Rewrites the file CreateLibrary produced so that Legacy is flagged as unmigrated
                // legacy, and it is then left out of the list.
                File.WriteAllText(legacy, File.ReadAllText(legacy).Replace("<UnmigratedLegacy>false", "<UnmigratedLegacy>true"));

                using (WizardFrame wizard = OpenOnLibraries(stores, false))
                {
                    ListView list = (ListView)wizard.GetStep("Step3").Controls["lstSourceLibs"];
                    var items = list.Items.Cast<ListViewItem>().ToDictionary(i => i.Name, i => i.Checked);
                    // Of the five desktop libraries, only Fresh, SameGuid and SameName are listed.
                    Assert.Equal(new[] { "Fresh", "SameGuid", "SameName" }, items.Keys.OrderBy(k => k));
                    Assert.True(items["Fresh"]);
                    // SameName clashes by name and SameGuid clashes by guid, so both start
                    // unchecked, while Fresh has no clash and stays checked.
                    Assert.False(items["SameName"]);
                    Assert.False(items["SameGuid"]);
                    wizard.Close();
                }
            }
        }

        [Fact]
        public void TransfersTheSampleLibrariesToTheServer()
        {
            using (TestStores stores = new TestStores())
            {
                // Climbs four levels from the test output folder to the repository's sample
                // desktop content and copies its files flat into the desktop store.
                string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "sample", "DesktopContent");
                foreach (string file in Directory.GetFiles(sample))
                {
                    File.Copy(file, Path.Combine(stores.DesktopFolder, Path.GetFileName(file)));
                }

                using (WizardFrame wizard = OpenOnLibraries(stores, false))
                {
                    // Clicking Next on Step3 starts the transfer, which keeps running after the
                    // click returns, so the loop below pumps messages until the report link shows.
                    wizard.btnNext.PerformClick();
                    BaseStep finish = wizard.GetStep("Step4");
                    Control report = finish.Controls["lnkReport"];
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (!report.Visible && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }

                    Assert.True(report.Visible);
                    // The finish text is the TU.TransferResultFinish format filled with 2 and 0,
                    // which matches the two sample libraries, Bolts and BoltsCustom, landing on
                    // the server.
                    Assert.Equal(string.Format(wizard.ResourceManager.GetString("TU.TransferResultFinish"), 2, 0), finish.Controls["lblLibraryProgress"].Text);
                    Assert.Equal(new[] { "Bolts", "BoltsCustom" }, wizard.TransferCMD.GetDestUserLibsInfo().Keys.OrderBy(k => k));

                    // The report link hands the log's path to a recording xdg-open, first on PATH.
                    string opened = Path.Combine(stores.Root, "opened");
                    string opener = Path.Combine(stores.Root, "xdg-open");
                    // The script writes its first argument, the path it was asked to open, into
                    // the "opened" file.
                    File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > '" + opened + "'\n");
                    Process.Start("chmod", "+x '" + opener + "'").WaitForExit();
                    // Putting the store root first on PATH makes this script the xdg-open that is
                    // found. The change lasts for the rest of the process.
                    Environment.SetEnvironmentVariable("PATH", stores.Root + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
                    // OnLinkClicked is not public, so reflection calls it with the label's first
                    // link, which raises LinkClicked the same way a real click would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(report, new object[] { new LinkLabelLinkClickedEventArgs(((LinkLabel)report).Links[0]) });
                    end = DateTime.Now.AddSeconds(10);
                    // No message pumping is needed here, because the opener runs as its own
                    // process and only the file is awaited.
                    while (!File.Exists(opened) && DateTime.Now < end)
                    {
                        Thread.Sleep(10);
                    }

                    string log = File.ReadAllText(opened);
                    // The log must sit directly in the temp folder, which is why a separator is
                    // appended to match the trailing one on GetTempPath.
                    Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(log) + Path.DirectorySeparatorChar);
                    Assert.Contains("BoltsCustom", File.ReadAllText(log));
                    Assert.True(finish.Visible);
                    wizard.Close();
                }
            }
        }

        [Fact]
        public void ARunThatThrowsShowsItsErrorFinishesAsFailedAndCloses()
        {
            using (TestStores stores = new TestStores())
            {
                TestStores.Store(stores.DesktopFolder).CreateLibrary("Lib", Guid.NewGuid());
                using (WizardFrame wizard = OpenOnLibraries(stores, false))
                {
                    wizard.btnNext.PerformClick();
                    // The server's library list, read once the libraries are copied, fails to load.
                    File.WriteAllText(Path.Combine(stores.VaultFolder, "Unreadable.xml"), "");
                    string error = null;
                    // A Windows Forms timer ticks on the UI thread while DoEvents runs below, so
                    // it can close any form other than the wizard, the error box, and keep its
                    // caption.
                    System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
                    closer.Tick += (sender, e) =>
                    {
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != wizard).ToList())
                        {
                            error = box.Text;
                            box.Close();
                        }
                    };
                    closer.Start();
                    DateTime end = DateTime.Now.AddSeconds(20);
                    // The failed run is finished once Cancel changes its text to STRCLOSE, and the
                    // loop waits at most 20 seconds for that.
                    while (wizard.btnCancel.Text != WizardFrame.STRCLOSE && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    closer.Stop();

                    Assert.Equal(wizard.ResourceManager.GetString("TU.TransferTitle"), error);
                    Assert.Equal(WizardFrame.STRCLOSE, wizard.btnCancel.Text);
                    // After a failure the report link stays hidden.
                    Assert.False(wizard.GetStep("Step4").Controls["lnkReport"].Visible);
                    wizard.Close();
                    // Closing the form hides it, even while the using block still holds it.
                    Assert.False(wizard.Visible);
                }
            }
        }

        /// <summary>
        /// Chooses the direction, signs in as Administrator and moves on to the library page.
        /// </summary>
        private static WizardFrame OpenOnLibraries(TestStores stores, bool toDC)
        {
            // The wizard is returned shown and open on Step3, and the caller owns its disposal and
            // must close it.
            WizardFrame wizard = new WizardFrame(null, stores.DesktopFolder, "2025");
            wizard.Show();
            ((RadioButton)wizard.GetStep("Step1").Controls[toDC ? "rdoRC2DC" : "rdoDC2RC"]).Checked = true;
            wizard.btnNext.PerformClick();
            BaseStep login = wizard.GetStep("Step2");
            login.Controls["txtUserName"].Text = "Administrator";
            login.Controls["txtPassword"].Text = "admin";
            // The server and database come from the TestStores constants, so the sign-in reaches
            // the test store's server folder.
            login.Controls["txtServer"].Text = TestStores.HOST;
            login.Controls["txtDatabase"].Text = TestStores.VAULT;
            // This second Next signs in and, per the callers' asserts, opens Step3 with both
            // library lists loaded.
            wizard.btnNext.PerformClick();
            return wizard;
        }
    }
}
