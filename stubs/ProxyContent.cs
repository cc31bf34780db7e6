// Stand-in for outside code: the content proxies' exception, interfaces and data types.
// Only the members that the program calls.
using System;
using ProxyContent.Content;

namespace ProxyContent
{
    /// <summary>
    /// A fault that the content server reports; SoapCode selects the TU.SoapExCode:&lt;code&gt; text.
    /// </summary>
    public class ProxySoapException : Exception
    {
        public ProxySoapException(int soapCode, string message) : base(message)
        {
            SoapCode = soapCode;
        }

        public int SoapCode { get; private set; }
    }
}

namespace ProxyContent.Content
{
    public class Domain
    {
        public string Name { get; set; }
        public bool IsVisible { get; set; }
    }

    public class Category
    {
        public Guid InternalName { get; set; }
        public string FallbackCulture { get; set; }
        public Category[] Subcategories { get; set; }
    }

    public class LibraryInfo
    {
        public string LibraryName { get; set; }
        public string DisplayName { get; set; }
        public Guid LibraryId { get; set; }
    }

    public class FamilyAspect
    {
        public string AspectName { get; set; }
        public string Format { get; set; }
        public string Index { get; set; }
    }

    public class TOCFamily
    {
        public Guid InternalName { get; set; }
        public string DisplayName { get; set; }
        public Guid RevisionId { get; set; }
        public Guid FromSource { get; set; }
        public bool FromSourceSpecified { get; set; }
        public Guid SourceMoniker { get; set; }
        public bool SourceMonikerSpecified { get; set; }
        public Guid SourceRevisionId { get; set; }
        public bool SourceActive { get; set; }
    }

    public class TableOfContents
    {
        public TOCFamily[] Families { get; set; }
    }
}

namespace ProxyContent.KnowledgeLibrary
{
    public class KnowledgeLibrary
    {
        public string Name { get; set; }
        public Guid LibraryGuid { get; set; }
        public Guid Id { get; set; }
        public string PartitionId { get; set; }
    }
}

namespace ProxyContent.TransferInterface
{
    using ProxyContent.KnowledgeLibrary;

    /// <summary>
    /// Signs in to a content store and reads its libraries.
    /// </summary>
    public interface IGetContent
    {
        void SignIn(string userName, string password, string knowledgeVault, string hostName);
        void WASignIn(string knowledgeVault, string hostName);
        void AnoymousSignIn(string hostName);
        string GetCurPartition();
        KnowledgeLibrary[] GetLibrariesByCurPartition();
        KnowledgeLibrary[] GetAllLibraries();
        LibraryInfo GetLibraryInfo(string libName);
        bool IsUnmigratedLegacyLibrary(string libName);
        TableOfContents GetTOC(string libName, string language);
        Domain[] GetCategoryDomains(string libName);
        Category[] GetCategories(string libName, string domainName, string language);
        FamilyAspect[] GetAllFamilyAspects(string libName, Guid family, ref byte[][] aspectData);
        FamilyAspect GetFamilyAspect(string libName, Guid family, string aspectName, string culture, ref byte[] aspectData);
        TOCFamily GetFamilyByGuid(string libName, Guid family);
    }

    /// <summary>
    /// Writes libraries into a content store.
    /// </summary>
    public interface ISetContent : IGetContent
    {
        bool IsCCAdmin();
        void CreateLibrary(string libName, Guid libraryId);
        void DeleteLibrary(string libName);
        void UpdateLibraryInfo(string libName, LibraryInfo info);
        void AddCategoryDomain(string libName, Domain domain);
        void AddCategories(string libName, Category[] categories, string domainName);
        void AddFamily(string libName, string language, Guid family, Guid sourceLibrary, Guid sourceMoniker,
            Guid sourceRevision, bool sourceActive, FamilyAspect[] aspects, byte[][] aspectData);
        void UpdateDerivedFamilyLink(string libName, Guid family, Guid sourceLibraryId, Guid sourceFamilyRevision, bool sourceActive);
    }
}
