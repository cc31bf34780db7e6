/*
 * Builds throwaway content stores on disk for the tests, plus a progress handler that stands in
 * for the wizard page. TestStores creates a uniquely named folder under temp, holding a desktop
 * folder and one server folder with products and users files. It then points the process-wide
 * server-root environment variable there, so host names resolve inside it; Dispose deletes the
 * whole tree. The static helpers fill any store with libraries and families through ISetContent,
 * and SignInToServer gives a command already signed in on both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Autodesk.Connectivity.WebServices;
using ProxyContent.Content;
using ProxyContent.TransferInterface;

namespace TransferUtility.Tests
{
    /// <summary>
    /// A temporary desktop content folder and a server root with the server "localhost" (vault
    /// "Content", users Administrator/admin and Viewer/viewer, who does not administer content).
    /// </summary>
    internal sealed class TestStores : IDisposable
    {
        public const string HOST = "localhost";
        public const string VAULT = "Content";
        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits, no hyphens) keeps runs from sharing or
        /// inheriting folders.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "tu-tests-" + Guid.NewGuid().ToString("N"));

        public TestStores()
        {
            Directory.CreateDirectory(DesktopFolder);
            AddServer(HOST, "30.0.1");
            // The variable is set only after the server folder exists; it stays set after Dispose
            // and is repointed by the next TestStores.
            Environment.SetEnvironmentVariable(RCServerProxies.Server.ROOT_VARIABLE, Path.Combine(Root, "servers"));
        }

        public string DesktopFolder
        {
            get { return Path.Combine(Root, "desktop"); }
        }

        public string VaultFolder
        {
            get { return Path.Combine(Root, "servers", HOST, VAULT); }
        }

        /// <summary>
        /// A server is a host-named folder holding the "Content" vault and two XML files. The tests
        /// give HOST version "30.0.1" and add "oldhost" with "29.0", which they expect sign-in to
        /// refuse. Only Administrator has IsCCAdmin set.
        /// </summary>
        public void AddServer(string host, string version)
        {
            string server = Path.Combine(Root, "servers", host);
            Directory.CreateDirectory(Path.Combine(server, VAULT));
            Write(Path.Combine(server, RCServerProxies.Server.PRODUCTS_FILE), new[] { new Product { DisplayName = "Content Vault", ProductName = "Vault", ProductVersion = version } });
            Write(Path.Combine(server, RCServerProxies.Server.USERS_FILE), new[]
            {
                new RCServerProxies.User { Name = "Administrator", Password = "admin", IsCCAdmin = true },
                new RCServerProxies.User { Name = "Viewer", Password = "viewer", IsCCAdmin = false }
            });
        }

        /// <summary>
        /// A store over any folder, through the desktop proxy.
        /// </summary>
        public static ISetContent Store(string folder)
        {
            // Creating the folder first lets a test open a store on a partition subfolder that
            // does not exist yet, such as Path.Combine(VaultFolder, "Other").
            Directory.CreateDirectory(folder);
            DCServerProxies.SetUtil store = new DCServerProxies.SetUtil();
            // The folder is passed as the vault; user, password and host stay empty.
            store.SignIn(string.Empty, string.Empty, folder, string.Empty);
            return store;
        }

        /// <summary>
        /// A family whose FamilyParameters name the category and domain; clientRevision, when given,
        /// holds the attributes of its ClientRevision aspect.
        /// </summary>
        public static void AddFamily(ISetContent store, string lib, Guid family, Guid category, string domain,
            string clientRevision = null, Guid sourceLibrary = default(Guid), Guid sourceMoniker = default(Guid))
        {
            List<FamilyAspect> aspects = new List<FamilyAspect>();
            List<byte[]> data = new List<byte[]>();
            aspects.Add(new FamilyAspect { AspectName = "FamilyParameters", Format = "XML" });
            // With domain "Parts", the text ends "<DomainName>Parts</DomainName>"; the category
            // GUID sits in a Category element nested inside another.
            data.Add(Encoding.UTF8.GetBytes(string.Format(
                "<FamilyParameters><Category><Category><InternalName>{0}</InternalName></Category></Category><DomainName>{1}</DomainName></FamilyParameters>",
                category, domain)));
            if (clientRevision != null)
            {
                aspects.Add(new FamilyAspect { AspectName = "ClientRevision", Format = "XML" });
                // clientRevision is pasted in as raw attribute text, such as
                // ClientFamilyRevision="7", so it must already be valid XML attribute syntax.
                data.Add(Encoding.UTF8.GetBytes("<ClientRevision " + clientRevision + " />"));
            }
            // Without a sourceMoniker, the family's own GUID serves as its moniker. The source
            // revision is always Guid.Empty, sourceActive is true and the language is "en-US".
            store.AddFamily(lib, "en-US", family, sourceLibrary, sourceMoniker == Guid.Empty ? family : sourceMoniker,
                Guid.Empty, true, aspects.ToArray(), data.ToArray());
        }

        /// <summary>
        /// A library with one domain holding one category.
        /// </summary>
        public static void AddLibrary(ISetContent store, string lib, Guid id, string domain, bool visible, Guid category)
        {
            // The domain must exist before AddCategories, which finds it by name.
            store.CreateLibrary(lib, id);
            store.AddCategoryDomain(lib, new Domain { Name = domain, IsVisible = visible });
            store.AddCategories(lib, new[] { new Category { InternalName = category } }, domain);
        }

        /// <summary>
        /// A command with the desktop folder as source and the server as destination.
        /// </summary>
        public TransferCommand SignInToServer()
        {
            TransferCommand cmd = new TransferCommand("2025", "tu-tests {0}.log");
            cmd.SignInDC(TransferCommand.Target.eSource, DesktopFolder);
            // The destination uses Administrator, the account with IsCCAdmin, which the first test
            // shows a destination needs.
            cmd.SignInRC(TransferCommand.Target.eDestination, "Administrator", "admin", VAULT, HOST, false);
            return cmd;
        }

        private static void Write<T>(string path, T value)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        public void Dispose()
        {
            // Deletes recursively, so servers, vault partitions and the desktop folder all go.
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Answers Run in place of the wizard's progress page: records the errors and answers a cancel
    /// confirmation with ConfirmCancel.
    /// </summary>
    internal sealed class RecordingProgress : IProgressingFormHandler
    {
        /// <summary>
        /// Gets one entry per DisplayErrorDialog call, formatted as "state library: message".
        /// </summary>
        public readonly List<string> Errors = new List<string>();
        /// <summary>
        /// Returned by CancelConfirm; a test sets Canceled and ConfirmCancel together to make Run
        /// stop at once.
        /// </summary>
        public bool ConfirmCancel;

        public bool Canceled { get; set; }

        /// <summary>
        /// Label and progress-bar updates are ignored.
        /// </summary>
        public void SetLibraryLabelText(string libName, int current, int total) { }
        public void SetFamilyLabelText(string famName, int current, int total) { }
        public void SetPostProcessLibLabelText(string libName, int current, int total) { }
        public void SetPostProcessFamilyLabelText(string famName, int current, int total) { }
        public void InitProgressBar(int families) { }
        public void UpdateFamilyStep() { }
        public void UpdateLibCatStep(int step) { }

        public string DisplayErrorDialog(TransferCommand.TransferState state, string libName, string entityName, Exception ex)
        {
            // entityName is not used; the returned text is the same string that is recorded.
            string text = string.Format("{0} {1}: {2}", state, libName, ex.Message);
            Errors.Add(text);
            return text;
        }

        public bool CancelConfirm()
        {
            return ConfirmCancel;
        }
    }
}
