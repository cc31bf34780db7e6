// Stand-in for outside code: the desktop content store (DC) and the content server (RC) proxies,
// working on folders of this machine. A store folder holds one XML file a library; a subfolder
// holds the libraries of another partition. A server is a folder under TU_SERVER_ROOT, named like
// its host, with products.xml, users.xml and one folder a knowledge vault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Xml.Serialization;
using ProxyContent;
using ProxyContent.Content;
using ProxyContent.KnowledgeLibrary;
using ProxyContent.TransferInterface;

namespace ContentStorage
{
    /// <summary>
    /// The file of one library.
    /// </summary>
    public class LibraryFile
    {
        public string Name;
        public string DisplayName;
        public Guid LibraryGuid;
        public bool UnmigratedLegacy;
        public List<DomainEntry> Domains = new List<DomainEntry>();
        public List<FamilyEntry> Families = new List<FamilyEntry>();
    }

    public class DomainEntry
    {
        public Domain Domain;
        public List<Category> Categories = new List<Category>();
    }

    public class FamilyEntry
    {
        public TOCFamily Family;
        public List<AspectEntry> Aspects = new List<AspectEntry>();
    }

    public class AspectEntry
    {
        public FamilyAspect Aspect;
        public byte[] Data;
    }

    /// <summary>
    /// Reads and writes the libraries of a store folder; the DC and RC proxies differ only in how
    /// they sign in.
    /// </summary>
    public abstract class FolderStore : ISetContent
    {
        public const int CODE_LIBRARY_NOT_FOUND = 302;
        public const int CODE_LIBRARY_EXISTS = 303;
        public const int CODE_FAMILY_NOT_FOUND = 304;

        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(LibraryFile));

        /// <summary>
        /// The store folder, set by signing in.
        /// </summary>
        protected string Folder;

        public abstract void SignIn(string userName, string password, string knowledgeVault, string hostName);
        public abstract void WASignIn(string knowledgeVault, string hostName);
        public abstract void AnoymousSignIn(string hostName);
        public abstract bool IsCCAdmin();

        public string GetCurPartition()
        {
            return new DirectoryInfo(Folder).Name;
        }

        public KnowledgeLibrary[] GetLibrariesByCurPartition()
        {
            return ListLibraries(Folder).ToArray();
        }

        public KnowledgeLibrary[] GetAllLibraries()
        {
            List<KnowledgeLibrary> libs = ListLibraries(Folder);
            foreach (string partition in Directory.GetDirectories(Folder))
            {
                libs.AddRange(ListLibraries(partition));
            }
            return libs.ToArray();
        }

        public LibraryInfo GetLibraryInfo(string libName)
        {
            LibraryFile lib = Load(libName);
            return new LibraryInfo { LibraryName = lib.Name, DisplayName = lib.DisplayName, LibraryId = lib.LibraryGuid };
        }

        public bool IsUnmigratedLegacyLibrary(string libName)
        {
            return Load(libName).UnmigratedLegacy;
        }

        public TableOfContents GetTOC(string libName, string language)
        {
            return new TableOfContents { Families = Load(libName).Families.ConvertAll(f => f.Family).ToArray() };
        }

        public Domain[] GetCategoryDomains(string libName)
        {
            return Load(libName).Domains.ConvertAll(d => d.Domain).ToArray();
        }

        public Category[] GetCategories(string libName, string domainName, string language)
        {
            DomainEntry domain = Load(libName).Domains.Find(d => d.Domain.Name == domainName);
            return domain == null ? null : domain.Categories.ToArray();
        }

        public FamilyAspect[] GetAllFamilyAspects(string libName, Guid family, ref byte[][] aspectData)
        {
            List<AspectEntry> aspects = FindFamily(Load(libName), family).Aspects;
            aspectData = aspects.ConvertAll(a => a.Data).ToArray();
            return aspects.ConvertAll(a => a.Aspect).ToArray();
        }

        public FamilyAspect GetFamilyAspect(string libName, Guid family, string aspectName, string culture, ref byte[] aspectData)
        {
            AspectEntry aspect = FindFamily(Load(libName), family).Aspects.Find(a => a.Aspect.AspectName == aspectName);
            aspectData = aspect == null ? null : aspect.Data;
            return aspect == null ? null : aspect.Aspect;
        }

        public TOCFamily GetFamilyByGuid(string libName, Guid family)
        {
            return FindFamily(Load(libName), family).Family;
        }

        public void CreateLibrary(string libName, Guid libraryId)
        {
            if (File.Exists(LibraryPath(libName)))
            {
                throw new ProxySoapException(CODE_LIBRARY_EXISTS, "Library already exists: " + libName);
            }
            Save(new LibraryFile { Name = libName, DisplayName = libName, LibraryGuid = libraryId });
        }

        public void DeleteLibrary(string libName)
        {
            Load(libName);
            File.Delete(LibraryPath(libName));
        }

        public void UpdateLibraryInfo(string libName, LibraryInfo info)
        {
            LibraryFile lib = Load(libName);
            lib.DisplayName = info.DisplayName;
            Save(lib);
        }

        public void AddCategoryDomain(string libName, Domain domain)
        {
            LibraryFile lib = Load(libName);
            lib.Domains.Add(new DomainEntry { Domain = domain });
            Save(lib);
        }

        public void AddCategories(string libName, Category[] categories, string domainName)
        {
            LibraryFile lib = Load(libName);
            lib.Domains.Find(d => d.Domain.Name == domainName).Categories.AddRange(categories);
            Save(lib);
        }

        public void AddFamily(string libName, string language, Guid family, Guid sourceLibrary, Guid sourceMoniker,
            Guid sourceRevision, bool sourceActive, FamilyAspect[] aspects, byte[][] aspectData)
        {
            LibraryFile lib = Load(libName);
            FamilyEntry entry = new FamilyEntry();
            entry.Family = new TOCFamily
            {
                InternalName = family,
                RevisionId = Guid.NewGuid(),
                FromSource = sourceLibrary,
                FromSourceSpecified = sourceLibrary != Guid.Empty,
                SourceMoniker = sourceMoniker,
                SourceMonikerSpecified = sourceMoniker != Guid.Empty,
                SourceRevisionId = sourceRevision,
                SourceActive = sourceActive
            };
            for (int i = 0; i < aspects.Length; i++)
            {
                entry.Aspects.Add(new AspectEntry { Aspect = aspects[i], Data = aspectData[i] });
            }
            lib.Families.Add(entry);
            Save(lib);
        }

        public void UpdateDerivedFamilyLink(string libName, Guid family, Guid sourceLibraryId, Guid sourceFamilyRevision, bool sourceActive)
        {
            LibraryFile lib = Load(libName);
            TOCFamily derived = FindFamily(lib, family).Family;
            derived.FromSource = sourceLibraryId;
            derived.FromSourceSpecified = true;
            derived.SourceRevisionId = sourceFamilyRevision;
            derived.SourceActive = sourceActive;
            Save(lib);
        }

        private string LibraryPath(string libName)
        {
            return Path.Combine(Folder, libName + ".xml");
        }

        private LibraryFile Load(string libName)
        {
            string path = LibraryPath(libName);
            if (!File.Exists(path))
            {
                throw new ProxySoapException(CODE_LIBRARY_NOT_FOUND, "Library not found: " + libName);
            }
            return Read(path);
        }

        private void Save(LibraryFile lib)
        {
            using (FileStream stream = File.Create(LibraryPath(lib.Name)))
            {
                s_serializer.Serialize(stream, lib);
            }
        }

        private static LibraryFile Read(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (LibraryFile)s_serializer.Deserialize(stream);
            }
        }

        private static FamilyEntry FindFamily(LibraryFile lib, Guid family)
        {
            FamilyEntry entry = lib.Families.Find(f => f.Family.InternalName == family);
            if (entry == null)
            {
                throw new ProxySoapException(CODE_FAMILY_NOT_FOUND, "Family not found: " + family);
            }
            return entry;
        }

        private static List<KnowledgeLibrary> ListLibraries(string folder)
        {
            List<KnowledgeLibrary> libs = new List<KnowledgeLibrary>();
            string partition = new DirectoryInfo(folder).Name;
            string[] files = Directory.GetFiles(folder, "*.xml");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                LibraryFile lib = Read(file);
                libs.Add(new KnowledgeLibrary { Name = lib.Name, LibraryGuid = lib.LibraryGuid, Id = lib.LibraryGuid, PartitionId = partition });
            }
            return libs;
        }
    }
}

namespace DCServerProxies
{
    /// <summary>
    /// The desktop content store: the folder that SignIn gets as its vault.
    /// </summary>
    public class SetUtil : ContentStorage.FolderStore
    {
        public override void SignIn(string userName, string password, string knowledgeVault, string hostName)
        {
            if (!Directory.Exists(knowledgeVault))
            {
                throw new DirectoryNotFoundException("Could not find the desktop content folder: " + knowledgeVault);
            }
            Folder = knowledgeVault;
        }

        public override void WASignIn(string knowledgeVault, string hostName)
        {
            SignIn(null, null, knowledgeVault, hostName);
        }

        public override void AnoymousSignIn(string hostName)
        {
            throw new NotSupportedException("A desktop content folder is signed in to by its path.");
        }

        public override bool IsCCAdmin()
        {
            return true;
        }
    }

    public class GetUtil : SetUtil
    {
    }
}

namespace RCServerProxies
{
    /// <summary>
    /// One entry of a server's users.xml.
    /// </summary>
    public class User
    {
        public string Name;
        public string Password;
        public bool IsCCAdmin;
    }

    /// <summary>
    /// Finds a server's folder; a host with no folder is unreachable.
    /// </summary>
    public static class Server
    {
        public const string ROOT_VARIABLE = "TU_SERVER_ROOT";
        public const string PRODUCTS_FILE = "products.xml";
        public const string USERS_FILE = "users.xml";

        public static string Folder(string hostName)
        {
            string root = Environment.GetEnvironmentVariable(ROOT_VARIABLE);
            string folder = string.IsNullOrEmpty(root) ? null : Path.Combine(root, hostName);
            if (folder == null || string.IsNullOrEmpty(hostName) || !Directory.Exists(folder))
            {
                throw new WebException("Unable to connect to the remote server " + hostName, WebExceptionStatus.NameResolutionFailure);
            }
            return folder;
        }

        public static T Read<T>(string hostName, string fileName)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(Folder(hostName), fileName)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// A knowledge vault of a content server.
    /// </summary>
    public class SetUtil : ContentStorage.FolderStore
    {
        public const int CODE_INVALID_CREDENTIALS = 300;
        public const int CODE_UNKNOWN_VAULT = 301;

        private User m_user = null;

        public override void SignIn(string userName, string password, string knowledgeVault, string hostName)
        {
            string vault = VaultFolder(hostName, knowledgeVault);
            User user = FindUser(hostName, userName);
            if (user == null || (user.Password ?? string.Empty) != password)
            {
                throw new ProxySoapException(CODE_INVALID_CREDENTIALS, "Invalid user name or password.");
            }
            m_user = user;
            Folder = vault;
        }

        public override void WASignIn(string knowledgeVault, string hostName)
        {
            string vault = VaultFolder(hostName, knowledgeVault);
            User user = FindUser(hostName, WindowsIdentity.GetCurrent().Name);
            if (user == null)
            {
                throw new ProxySoapException(CODE_INVALID_CREDENTIALS, "The Windows account is not a user of the server.");
            }
            m_user = user;
            Folder = vault;
        }

        public override void AnoymousSignIn(string hostName)
        {
            string[] vaults = Directory.GetDirectories(Server.Folder(hostName));
            if (vaults.Length != 1)
            {
                throw new ProxySoapException(CODE_UNKNOWN_VAULT, "The server has no single knowledge vault.");
            }
            m_user = null;
            Folder = vaults[0];
        }

        public override bool IsCCAdmin()
        {
            return m_user != null && m_user.IsCCAdmin;
        }

        private static string VaultFolder(string hostName, string knowledgeVault)
        {
            string vault = Path.Combine(Server.Folder(hostName), knowledgeVault);
            if (string.IsNullOrEmpty(knowledgeVault) || !Directory.Exists(vault))
            {
                throw new ProxySoapException(CODE_UNKNOWN_VAULT, "Unknown knowledge vault: " + knowledgeVault);
            }
            return vault;
        }

        private static User FindUser(string hostName, string userName)
        {
            foreach (User user in Server.Read<User[]>(hostName, Server.USERS_FILE))
            {
                if (string.Equals(user.Name, userName, StringComparison.OrdinalIgnoreCase))
                {
                    return user;
                }
            }
            return null;
        }
    }

    public class GetUtil : SetUtil
    {
    }
}
