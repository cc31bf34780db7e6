/*
 * xUnit tests that drive TransferCommand against the on-disk stores of TestStores: sign-in checks,
 * conflict detection, the report of unselected parents, Run with its success, failure and cancel
 * paths, and post-processing of derived families, plus culture normalization. Each test opens its
 * own TestStores and command in using blocks, so the folders go away even when an assertion fails.
 * Run selects libraries by name and passes them with a RecordingProgress. Visible and Hidden are
 * category GUIDs: AddTwoDomainLibrary puts Visible in the visible "Parts" domain and Hidden in the
 * hidden "Templates" one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using ProxyContent;
using ProxyContent.Content;
using ProxyContent.TransferInterface;
using Xunit;

namespace TransferUtility.Tests
{
    public class TransferCommandTests
    {
        /// <summary>
        /// Static, so every test in one run shares the same two category GUIDs.
        /// </summary>
        private static readonly Guid Visible = Guid.NewGuid();
        private static readonly Guid Hidden = Guid.NewGuid();

        [Fact]
        public void SignInRefusesNonAdminDestinationUnsupportedServerAndWrongPassword()
        {
            using (TestStores stores = new TestStores())
            using (TransferCommand cmd = new TransferCommand("2025", "tu-tests {0}.log"))
            {
                stores.AddServer("oldhost", "29.0");
                // Viewer has the right password but not IsCCAdmin, so as a destination the sign-in
                // is expected to fail with TU.InvalidCCAdmin.
                TUGeneralException notAdmin = Assert.Throws<TUGeneralException>(() =>
                    cmd.SignInRC(TransferCommand.Target.eDestination, "Viewer", "viewer", TestStores.VAULT, TestStores.HOST, false));
                Assert.Equal("TU.InvalidCCAdmin", notAdmin.ErrCode);

                // "oldhost" reports product version "29.0", against "30.0.1" for HOST.
                TUGeneralException oldServer = Assert.Throws<TUGeneralException>(() =>
                    cmd.SignInRC(TransferCommand.Target.eSource, "Administrator", "admin", TestStores.VAULT, "oldhost", false));
                Assert.Equal("TU.UNSUPPORTEDVAULT_TEXT", oldServer.ErrCode);

                // A wrong password is expected to come through as the proxy's ProxySoapException
                // rather than a TUGeneralException.
                Assert.Throws<ProxySoapException>(() =>
                    cmd.SignInRC(TransferCommand.Target.eSource, "Administrator", "wrong", TestStores.VAULT, TestStores.HOST, false));
            }
        }

        [Fact]
        public void ConflictsByNameInAnyPartitionAndByGuidInTheCurrentOne()
        {
            using (TestStores stores = new TestStores())
            using (TransferCommand cmd = stores.SignInToServer())
            {
                Guid current = Guid.NewGuid();
                Guid other = Guid.NewGuid();
                // "Here" sits in the vault root, the current partition; "Elsewhere" sits in the
                // "Other" subfolder, another partition.
                TestStores.Store(stores.VaultFolder).CreateLibrary("Here", current);
                TestStores.Store(Path.Combine(stores.VaultFolder, "Other")).CreateLibrary("Elsewhere", other);

                StringCollection names, guids;
                // "ELSEWHERE" conflicts by name regardless of case and partition. "SameGuidHere"
                // conflicts by GUID in the current partition, while "SameGuidElsewhere" matches
                // only a GUID in another partition and is expected to pass.
                cmd.GetConflictLibraries(new Dictionary<string, Guid>
                {
                    { "ELSEWHERE", Guid.NewGuid() },
                    { "SameGuidHere", current },
                    { "SameGuidElsewhere", other }
                }, out names, out guids);

                // Both lists are expected to hold lowercased names.
                Assert.Equal(new[] { "elsewhere" }, names.Cast<string>());
                Assert.Equal(new[] { "sameguidhere" }, guids.Cast<string>());
            }
        }

        [Fact]
        public void ReportsUnselectedParentsThroughTheChainButNotThoseTheDestinationHolds()
        {
            using (TestStores stores = new TestStores())
            using (TransferCommand cmd = stores.SignInToServer())
            {
                // D derives from C, C from B, B from A; the destination holds B already.
                ISetContent desktop = TestStores.Store(stores.DesktopFolder);
                // Each library's single family names the previous library's id as its source, so A
                // has Guid.Empty (no parent), B points to A, C to B and D to C.
                Guid parent = Guid.Empty;
                foreach (string name in new[] { "A", "B", "C", "D" })
                {
                    Guid id = Guid.NewGuid();
                    desktop.CreateLibrary(name, id);
                    TestStores.AddFamily(desktop, name, Guid.NewGuid(), Visible, "Parts", null, parent);
                    parent = id;
                }
                // Only the name matches, since this B gets a new GUID; A, reached through B, is
                // still expected in the report.
                TestStores.Store(stores.VaultFolder).CreateLibrary("B", Guid.NewGuid());

                string report = cmd.ReportUnselectedParents(new StringCollection { "D" });

                Assert.Contains("\"C\"", report);
                Assert.Contains("\"A\"", report);
                Assert.DoesNotContain("\"B\"", report);
            }
        }

        [Fact]
        public void RunLeavesOutHiddenFamiliesCorrectsTheDomainAndAddsTheHelperAspect()
        {
            using (TestStores stores = new TestStores())
            using (TransferCommand cmd = stores.SignInToServer())
            {
                ISetContent desktop = TestStores.Store(stores.DesktopFolder);
                Guid shown = Guid.NewGuid();
                Guid hidden = Guid.NewGuid();
                AddTwoDomainLibrary(desktop, "Lib");
                // Category Visible belongs to "Parts", so the stated "WrongDomain" is expected to
                // be corrected to "Parts".
                TestStores.AddFamily(desktop, "Lib", shown, Visible, "WrongDomain");
                // A family in the hidden domain's category, expected to be absent from the
                // destination.
                TestStores.AddFamily(desktop, "Lib", hidden, Hidden, "Templates", "ClientFamilyRevision=\"1\"");
                // Aspects longer than one write of the serializer are written back without padding.
                Guid indexed = Guid.NewGuid();
                // Each repeated string is 86 characters, so 100 copies make each aspect about
                // 8,600 bytes.
                string category = string.Format("<Category><InternalName>{0}</InternalName></Category>", Visible);
                string parameter = "<ParameterValues><ParameterValue><ParameterValue /></ParameterValue></ParameterValues>";
                desktop.AddFamily("Lib", "en-US", indexed, Guid.Empty, indexed, Guid.Empty, true,
                    new[] { new FamilyAspect { AspectName = "FamilyParameters" }, new FamilyAspect { AspectName = "FamilyIndex" } },
                    new[]
                    {
                        Encoding.UTF8.GetBytes("<FamilyParameters><Category>" + string.Concat(Enumerable.Repeat(category, 100)) + "</Category><DomainName>WrongDomain</DomainName></FamilyParameters>"),
                        Encoding.UTF8.GetBytes("<FamilyIndex><ParameterIndex>" + string.Concat(Enumerable.Repeat(parameter, 100)) + "</ParameterIndex><resources /></FamilyIndex>")
                    });

                RunResult result = Run(cmd, new RecordingProgress(), "Lib");

                Assert.Equal(RunResult.TransferResult.eSuccess, result.Result);
                ISetContent vault = TestStores.Store(stores.VaultFolder);
                // Expected in the order they were added, with the hidden family left out.
                Assert.Equal(new[] { shown, indexed }, Array.ConvertAll(vault.GetTOC("Lib", "en-US").Families, f => f.InternalName));
                byte[] parameters = null, helper = null;
                vault.GetFamilyAspect("Lib", shown, "FamilyParameters", null, ref parameters);
                // The helper aspect is expected on the copied family although the source family
                // had none.
                vault.GetFamilyAspect("Lib", shown, "TransferWizardHelper", null, ref helper);
                Assert.Contains("<DomainName>Parts</DomainName>", Encoding.UTF8.GetString(parameters));
                Assert.NotNull(helper);
                foreach (string aspect in new[] { "FamilyParameters", "FamilyIndex" })
                {
                    byte[] data = null;
                    vault.GetFamilyAspect("Lib", indexed, aspect, null, ref data);
                    Assert.DoesNotContain((byte)0, data);
                }
            }
        }

        [Fact]
        public void RunDeletesAFailedLibraryLogsItAndGoesOn()
        {
            using (TestStores stores = new TestStores())
            using (TransferCommand cmd = stores.SignInToServer())
            {
                ISetContent desktop = TestStores.Store(stores.DesktopFolder);
                AddTwoDomainLibrary(desktop, "Good");
                AddTwoDomainLibrary(desktop, "Bad");
                // A category that no domain of the library holds is not a fault; an empty
                // FamilyParameters category list is.
                desktop.AddFamily("Bad", "en-US", Guid.NewGuid(), Guid.Empty, Guid.NewGuid(), Guid.Empty, true,
                    new[] { new FamilyAspect { AspectName = "FamilyParameters" } },
                    new[] { Encoding.UTF8.GetBytes("<FamilyParameters><Category /><DomainName>Parts</DomainName></FamilyParameters>") });
                RecordingProgress progress = new RecordingProgress();

                // "Bad" comes first, so the test shows the run going on to "Good" after a failure.
                RunResult result = Run(cmd, progress, "Bad", "Good");

                Assert.Equal(RunResult.TransferResult.eFail, result.Result);
                Assert.Equal(1, result.NumSuccess);
                Assert.Equal(1, result.NumFailed);
                // The failed library is expected to be deleted from the destination, leaving only
                // "Good".
                Assert.Equal(new[] { "Good" }, cmd.GetDestUserLibsInfo().Keys);
                Assert.Single(progress.Errors);
                // The command is disposed before its log is read; the using block disposes it
                // again at the end.
                cmd.Dispose();
                string log = File.ReadAllText(result.LogFilePath);
                Assert.Contains("Failed\tBad", log);
                Assert.Contains("Succeeded\tGood(Good)", log);
                Assert.Contains("Total: 2, succeeded: 1, failed: 1", log);
            }
        }

        [Fact]
        public void ConfirmedCancelDeletesTheCurrentLibraryAndReturnsTheCounts()
        {
            using (TestStores stores = new TestStores())
            using (TransferCommand cmd = stores.SignInToServer())
            {
                ISetContent desktop = TestStores.Store(stores.DesktopFolder);
                AddTwoDomainLibrary(desktop, "First");
                AddTwoDomainLibrary(desktop, "Second");
                // Canceled is already true when Run starts, so the cancel is confirmed at the
                // first library; both libraries count as failed and nothing is left in the
                // destination.
                RecordingProgress progress = new RecordingProgress { Canceled = true, ConfirmCancel = true };

                RunResult result = Run(cmd, progress, "First", "Second");

                Assert.Equal(RunResult.TransferResult.eCancel, result.Result);
                Assert.Equal(0, result.NumSuccess);
                Assert.Equal(2, result.NumFailed);
                Assert.Empty(cmd.GetDestUserLibsInfo());
            }
        }

        [Fact]
        public void PostProcessRelinksADerivedFamilyOnlyWhenTheRevisionsMatch()
        {
            using (TestStores stores = new TestStores())
            using (TransferCommand cmd = stores.SignInToServer())
            {
                ISetContent desktop = TestStores.Store(stores.DesktopFolder);
                Guid parentLib = Guid.NewGuid();
                Guid parentFamily = Guid.NewGuid();
                Guid matching = Guid.NewGuid();
                Guid stale = Guid.NewGuid();
                TestStores.AddLibrary(desktop, "Parent", parentLib, "Parts", true, Visible);
                // The parent family carries client revision 7. The child's "matching" family names
                // source revision 7 and "stale" names 6, so only the first is expected to take the
                // copied parent's new RevisionId.
                TestStores.AddFamily(desktop, "Parent", parentFamily, Visible, "Parts", "ClientFamilyRevision=\"7\"");
                TestStores.AddLibrary(desktop, "Child", Guid.NewGuid(), "Parts", true, Visible);
                TestStores.AddFamily(desktop, "Child", matching, Visible, "Parts", "SourceFamilyRevision=\"7\"", parentLib, parentFamily);
                TestStores.AddFamily(desktop, "Child", stale, Visible, "Parts", "SourceFamilyRevision=\"6\"", parentLib, parentFamily);

                Run(cmd, new RecordingProgress(), "Parent", "Child");

                ISetContent vault = TestStores.Store(stores.VaultFolder);
                Guid copiedRevision = vault.GetFamilyByGuid("Parent", parentFamily).RevisionId;
                Assert.Equal(copiedRevision, vault.GetFamilyByGuid("Child", matching).SourceRevisionId);
                Assert.NotEqual(copiedRevision, vault.GetFamilyByGuid("Child", stale).SourceRevisionId);
            }
        }

        [Fact]
        public void NormalizesNeutralAndEmptyCulturesToSpecificOnes()
        {
            // The nested subcategory shows normalization reaching into Subcategories: neutral "fr"
            // becomes "fr-FR", an empty culture becomes "en-US", and the resource's "de" becomes
            // "de-DE".
            Category category = new Category { FallbackCulture = "fr", Subcategories = new[] { new Category { FallbackCulture = "" } } };
            var resource = new Connectivity.Content.SchemaObjects.FamilyIndex.FamilyIndexResource { FallbackCulture = "de" };

            NormalizeLocalization.NormalizeCategoryLocalization(ref category);
            NormalizeLocalization.NormalizeFamilyIndexLocalization(ref resource);

            Assert.Equal("fr-FR", category.FallbackCulture);
            Assert.Equal("en-US", category.Subcategories[0].FallbackCulture);
            Assert.Equal("de-DE", resource.FallbackCulture);
        }

        /// <summary>
        /// A library with the visible domain "Parts" and the hidden domain "Templates".
        /// </summary>
        private static void AddTwoDomainLibrary(ISetContent store, string lib)
        {
            // Creates "Parts" holding Visible, then adds the hidden "Templates" domain holding
            // Hidden.
            TestStores.AddLibrary(store, lib, Guid.NewGuid(), "Parts", true, Visible);
            store.AddCategoryDomain(lib, new Domain { Name = "Templates", IsVisible = false });
            store.AddCategories(lib, new[] { new Category { InternalName = Hidden } }, "Templates");
        }

        private static RunResult Run(TransferCommand cmd, RecordingProgress progress, params string[] libs)
        {
            // The names are passed to the command first, and GetSelectedLibs reads the selection
            // back for Run.
            cmd.PassSelectedLibNames(ToCollection(libs));
            return cmd.Run(progress, cmd.GetSelectedLibs());
        }

        private static StringCollection ToCollection(string[] names)
        {
            StringCollection collection = new StringCollection();
            collection.AddRange(names);
            return collection;
        }
    }
}
