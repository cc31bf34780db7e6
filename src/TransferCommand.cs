using System;
using System.Resources;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;
using Base32ContentTools;
using System.Security.Principal;
using Connectivity.Library.Common.Resources;
using Connectivity.Library.Common.ContentCenter.Objects;
using System.Security.Claims;
using ProxyContent.Content;
using ProxyContent;
using ProxyContent.KnowledgeLibrary;
using ProxyContent.TransferInterface;

using CCWS = Autodesk.Connectivity.WebServices.ContentCenter;
using Autodesk.Connectivity.WebServices.ContentCenter;
using Autodesk.DataManagement.Client.Framework.Vault.Internal.ConnectionServiceMethods;
using Autodesk.Connectivity.WebServices;

namespace TransferUtility
{
    /// <summary>
    /// This drives one transfer session. Sign in the source and destination, pick libraries, check
    /// conflicts and parents, then Run. It owns the log file, which Dispose releases.
    /// </summary>
    public class TransferCommand : System.IDisposable
    {
        #region Const
        /// <summary>
        /// The initial value holds only until the first constructor call overwrites it.
        /// </summary>
        private static string DEFAULTLANGUAGE = "en-US";

        private const string VAULT_ACTUAL_VERSION = "30";
        private const string INVENTOR_ANSI = "7c4b738e-bdd6-4b6b-8700-5bf288a284c0";
        private const string INVENTOR_DIN = "8b22eb12-e4e8-449b-a97b-ae3d5bbbfd12";
        private const string INVENTOR_FEATURE = "4367dfbc-f228-49f6-b4da-1a8b0df49d3f";
        private const string INVENTOR_GOST = "5d735970-f300-11db-8314-0800200c9a66";
        private const string INVENTOR_ISO = "2558d7ef-04ac-43eb-8a44-e3748e516d14";
        private const string INVENTOR_JISGB = "42d3d0d7-3c4b-4ae9-970d-954ebb779482";
        private const string INVENTOR_OTHER = "271cc27b-14af-45c8-8686-bc036143cde5";
        private const string INVENTOR_PARKER = "e759e04d-3827-4431-81a2-046642bff133";
        private const string INVENTOR_CUSTOM = "8d24ac1f-7b83-45c7-8174-f5f0bfde3674";
        private const string INVENTOR_RS = "92f6856b-8619-4dbf-ac8b-636b5161eabb";
        private const string INVENTOR_SHEETMETAL = "0ec56ebe-3a6e-11dc-8314-0800200c9a66";
        private const string INVENTOR_MOLD = "80c7fd87-89ed-408a-9a85-933a3cb4e779";

        // Route_Folder_Standard_R2011, Inventor_Fabrication, Inventor_Mold one
        private const string AI2011_Fabrication1_ID = "8FA40FDC-75D4-4c22-9104-D854CF09723B";
        // Route_Folder_Standard_SP2_R2011, Inventor_Fabrication, Inventor_Mold 
        private const string AI2011_Fabrication2_ID = "D45C5F67-46A0-4f2e-A3EF-7F7F3130B8B7";

        //Inventor_Mold, also Inventor_Mold_Imperial
        private const string AI2011_Inventor_Mold_Imperial_ID = "51DD6D3F-F272-4019-A724-002BE458A6DE";

        // Route_Folder_Standard_R2011, Inventor_Mold
        private const string AI2011_Mold1_ID = "22C81190-8BBA-44ee-94BD-E4DFE60D0815";
        // Inventor_Mold
        private const string AI2011_Mold2_ID = "512F8B67-01F6-4de7-9C9D-0E6CC2B64FB6";
        // Route_Folder_Standard_SP1_R2011, Inventor_Mold
        private const string AI2011_Mold3_ID = "E2F5326F-4072-4a1f-A5BE-45F21355A802";
        // Inventor_Mold
        private const string AI2011_Mold4_ID = "AFD6180D-0689-4d61-95F6-459D69039D4F";
        // Route_Folder_Standard_SP2_R2011, Inventor_Mold
        private const string AI2011_Mold5_ID = "5330E3E0-9124-4a18-BF53-8508269BABB8";

        // AI2011_Fabrication1_ID + imperial template (inch)
        private const string AI2011_UnUsed1_ID = "8DF76750-F47F-4597-A1C0-B2F23C9C207D";
        // AI2011_Fabrication2_ID + imperial template (inch)
        private const string AI2011_UnUsed2_ID = "7318C5D6-5E21-47f6-B406-4F69255123F9";
        // AI2011_Mold1_ID + imperial template (inch)
        private const string AI2011_UnUsed3_ID = "65023749-DDC2-4ea3-8DBC-C8AE72A63163";
        // AI2011_Mold2_ID + imperial template (inch)
        private const string AI2011_UnUsed4_ID = "332F0E4A-8982-413f-BDA1-167D7CA0502D";
        // AI2011_Mold3_ID + imperial template (inch)
        private const string AI2011_UnUsed5_ID = "890026DB-E69C-4c39-A480-4C1F234C50FE";
        // AI2011_Mold4_ID + imperial template (inch)
        private const string AI2011_UnUsed6_ID = "B367F0DE-9AAE-4ca8-A80D-C7A502B258ED";
        // Route_Folder_Standard_SP3_R2011, Inventor_Mold
        private const string AI2011_UnUsed7_ID = "6EDBAB15-A4B5-40ce-B39B-72CB8A8AEC62";
        // Route_Folder_Standard_SP3_R2011, Inventor_Mold + additionals
        private const string AI2011_UnUsed8_ID = "FEAEF988-C066-47c6-92C7-D381FC4F9A47";
        // Inventor_Mold + additionals
        private const string AI2011_UnUsed9_ID = "C909EEEA-1673-45d7-91CD-2B8F65A21952";

        // Inventor_IDF
        private const string INVENTOR_IDF = "f436ed6d-3e79-40c4-95f7-ef53c8feba9e";
                
        private const string PRODUCT_KEYWORD = "Vault";

        private const string LOG_CANCEL_LINE = "Library transfer canceled by user.";
        
        private const string ASPECT_FAMINDEX = "FamilyIndex";
        private const string ASPECT_FAMPARAM = "FamilyParameters";
        private const string ASPECT_CLIENTREV = "ClientRevision";
        private const string ASPECT_TRAWIZHLP = "TransferWizardHelper";

        private const string ASPECT_ATTR_SRCREV = "SourceFamilyRevision";
        private const string ASPECT_ATTR_CLIREV = "ClientFamilyRevision";
        #endregion

        #region enums
        public enum ProxyType
        {
            eDesktopAccess,
            eRemoteAccess
        }

        public enum Target
		{
            eSource,
			eDestination
		}

        /// <summary>
        /// These are the stages reported to the error dialog and log when a step fails.
        /// </summary>
        public enum TransferState
        {
            eCreateLibrary,
            eDeleteLibrary,
            eTransferCategory,
            eTransferFamily,
            eUnknown
        }
        #endregion

        #region private fields
        private IGetContent m_getUtil = null;
        private ISetContent m_setUtil = null;
        /// <summary>
        /// Library IDs are held in lowercase, and membership marks a library as standard. Standard
        /// libraries are hidden from user-library lists and ignored as parents.
        /// </summary>
        private StringCollection m_standardLibs = null;
        // default is compare by name, store "tolower(name)" in selectedLibNames. this member 
        // is used to store the original selected name returned from Inventor
        private StringCollection m_selectedLibNames = new StringCollection();
        // this collection store the selected library names which has unselected parent, these 
        // names should be "tolower" string
        private StringCollection m_libNamesHaveUnselectedParent = new StringCollection();
        
        // flag whether in Migration process
        private bool migrationProc;
        /// <summary>
        /// Source tables of contents are cached by library name for the lifetime of this object.
        /// </summary>
        private Dictionary<string, ProxyContent.Content.TableOfContents> m_tocStore = new Dictionary<string, ProxyContent.Content.TableOfContents>();

        private LogUtil m_logUtil;
        
        //Write to resource in Source.resx
        private ResourceManagerUtil m_res = new ResourceManagerUtil();
        /// <summary>
        /// This is set by the last remote version lookup and shared by all instances.
        /// </summary>
        private static Product[] m_hostProducts = null; 
        #endregion

        #region Ctors
        public TransferCommand(string invVersion, string logFileName)
        {
            // Initialize shared libraries for Inventor Client 2011 and 2012, should exclude "Design Data", "Practice Standard"
            m_standardLibs = new StringCollection();
            m_standardLibs.Add(INVENTOR_ANSI);
            m_standardLibs.Add(INVENTOR_DIN);
            m_standardLibs.Add(INVENTOR_FEATURE);
            m_standardLibs.Add(INVENTOR_GOST);
            m_standardLibs.Add(INVENTOR_ISO);
            m_standardLibs.Add(INVENTOR_JISGB);
            m_standardLibs.Add(INVENTOR_OTHER);
            m_standardLibs.Add(INVENTOR_PARKER);
            m_standardLibs.Add(INVENTOR_CUSTOM);
            m_standardLibs.Add(INVENTOR_RS);
            m_standardLibs.Add(INVENTOR_SHEETMETAL);
            m_standardLibs.Add(INVENTOR_MOLD);

            m_standardLibs.Add(AI2011_Fabrication1_ID.ToLower());
            m_standardLibs.Add(AI2011_Fabrication2_ID.ToLower());

            m_standardLibs.Add(AI2011_Inventor_Mold_Imperial_ID.ToLower());

            m_standardLibs.Add(AI2011_Mold1_ID.ToLower());
            m_standardLibs.Add(AI2011_Mold2_ID.ToLower());
            m_standardLibs.Add(AI2011_Mold3_ID.ToLower());
            m_standardLibs.Add(AI2011_Mold4_ID.ToLower());
            m_standardLibs.Add(AI2011_Mold5_ID.ToLower());

            m_standardLibs.Add(AI2011_UnUsed1_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed2_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed3_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed4_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed5_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed6_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed7_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed8_ID.ToLower());
            m_standardLibs.Add(AI2011_UnUsed9_ID.ToLower());

            m_standardLibs.Add(INVENTOR_IDF);

            // logFileName is a format string, and {0} receives a 12-digit timestamp of day, month,
            // two-digit year, hour, minute and second.
            string log = string.Format(logFileName, System.DateTime.Now.ToString("ddMMyyHHmmss"));
            m_logUtil = new LogUtil(log, invVersion);
            // Do language localization instead English
            DEFAULTLANGUAGE = Connectivity.Library.Common.ContentCenter.Objects.InvAppWrapper.CCLanguage;
        }
        #endregion


        #region Dispose
        public void Dispose()
        {
            // Errors while closing the log are ignored so disposal never throws.
            try
            {
                if (m_logUtil != null)
                {
                    m_logUtil.Dispose();
                }
            }
            catch
            {

            }
        }
        #endregion

        public bool MigrationProc
        {
            get { return migrationProc; }
            set { migrationProc = value; }
        }

        public static Product[] HostProducts
        {
            get { return m_hostProducts; }
        }
         
        #region public methods used by GUI
        public void SignInRCAnonymous(Target target, string hostName)
        {
            //set sourceDest value for log: SrcRC = hostname, DestRC = hostname; SrcDC = filepath, DestDC = filepath
            m_logUtil.SetSrcDestLocationByType(target, LogUtil.SrcDestType.eRC, hostName);
            LoadPlugin(target, ProxyType.eRemoteAccess, hostName);
            GetIGetContent(target).AnoymousSignIn(hostName);
        }

        public void SignInRC(Target target, string userName, string password, string knowledgeVault, string hostName, bool isWA)
        {
            //set sourceDest value for log: SrcRC = hostname, DestRC = hostname; SrcDC = filepath, DestDC = filepath
            m_logUtil.SetSrcDestLocationByType(target, LogUtil.SrcDestType.eRC, hostName);
            LoadPlugin(target, ProxyType.eRemoteAccess, hostName);
            if (isWA)
                GetIGetContent(target).WASignIn(knowledgeVault, hostName);
            else
                GetIGetContent(target).SignIn(userName, password, knowledgeVault, hostName);
            // The admin check applies only to a remote destination. Desktop destinations and
            // sources are not checked.
            if (target == Target.eDestination && m_setUtil != null)
            {
                // For non-cc admin in destination vault, should prompt error and stop this operation
                if (!m_setUtil.IsCCAdmin())
                {
                    //"User is not CC Admin in destination vault"
                    throw new TUGeneralException("TU.InvalidCCAdmin");
                }
            }
        }
        public void SignInDC(Target target, string dbLocation)
        {
            //set sourceDest value for log: SrcRC = hostname, DestRC = hostname; SrcDC = filepath, DestDC = filepath
            m_logUtil.SetSrcDestLocationByType(target, LogUtil.SrcDestType.eDC, dbLocation);
            LoadPlugin(target, ProxyType.eDesktopAccess, dbLocation);
            // For desktop access, the file location is passed as the vault, with no user, password
            // or host.
            GetIGetContent(target).SignIn(string.Empty, string.Empty, dbLocation, string.Empty);
        }
        #endregion

        #region private utility methods
        private IGetContent GetIGetContent(Target target)
        {
            switch (target)
            {
                case Target.eSource:
                    return m_getUtil;
                case Target.eDestination:
                    return m_setUtil;
            }
            // Any other Target value has no proxy.
            return null;
        }

        private bool RCVersionDiffersFromActual(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            return !version.Substring(0, VAULT_ACTUAL_VERSION.Length).Equals(VAULT_ACTUAL_VERSION);
        }

        #region For Parkhill (AI 2012)
        private void LoadPlugin(Target target, ProxyType proxyType, string hostName)
        {
            // check to see if we are on the supported RC version first
            string ver = DiscoverServerVersion(proxyType, hostName);
            // Only remote access is version-checked, and the check runs before any proxy is
            // created. An unsupported server leaves the previous proxy in place.
            if ((proxyType == ProxyType.eRemoteAccess) &&
                (RCVersionDiffersFromActual(ver)))
            {
                throw new TUGeneralException("TU.UNSUPPORTEDVAULT_TEXT");
            }

            switch (target)
            {
                case Target.eSource:
                    m_getUtil = proxyType == ProxyType.eRemoteAccess ? new RCServerProxies.GetUtil() : (IGetContent)new DCServerProxies.GetUtil();
                    break;
                case Target.eDestination:
                    m_setUtil = proxyType == ProxyType.eRemoteAccess ? new RCServerProxies.SetUtil() : (ISetContent)new DCServerProxies.SetUtil();
                    break;
            }
        }
        #endregion

        private string DiscoverServerVersion(ProxyType proxyType, string hostName)
        {
            switch (proxyType)
            {
                case ProxyType.eDesktopAccess:
                    //discover server for DC is always supported
                    return string.Empty;
                case ProxyType.eRemoteAccess:
                    DiscoverRCServer(hostName);
                    return GetRCServerVersion(hostName);
            }
            // Any other ProxyType yields a null version, which is treated as supported.
            return null;
        }

        private string GetRCServerVersion(string hostName)
        {
            string server = InformationServiceMethods.GetServerName(hostName);
            m_hostProducts = InformationServiceMethods.GetSupportedProducts(hostName);
            foreach (Product product in m_hostProducts)
            {
                // Both the display name and the product name must contain "vault", ignoring case.
                // The first such product gives the version.
                if ((product.DisplayName.ToLower().Contains(PRODUCT_KEYWORD.ToLower()) && product.ProductName.ToLower().Contains(PRODUCT_KEYWORD.ToLower())))
                {
                    return product.ProductVersion;
                }
            }
            // A server without that product cannot be used at all.
            throw new Exception("Vault Product is not available!");
        }
        
        private void DiscoverRCServer(string hostName)
        {
        }
        #endregion
        
        #region private utility methods

        private void MapCategoryDomain(Category cat, ProxyContent.Content.Domain domain, System.Collections.Hashtable catDomainMap)
        {
            if (cat == null)
            {
                return;
            }
            // The category is mapped to the domain under its internal name, and the same is done
            // for every subcategory. A name seen again in another domain takes the later domain.
            catDomainMap[cat.InternalName] = domain;
            if (cat.Subcategories == null)
            {
                return;
            }
            foreach (Category childCat in cat.Subcategories)
            {
                MapCategoryDomain(childCat, domain, catDomainMap);
            }
        }

        /// <summary>
        /// Discard input index from aspects and aspectData, will also resize aspects and aspectData
        /// </summary>
        /// <param name="aspects">the whole aspects from get function</param>
        /// <param name="aspectData">corresponding aspect data to each item in aspects</param>
        /// <param name="indices">index collection need discard</param>
        private void DiscardFamilyAspect(ref FamilyAspect[] aspects, ref byte[][] aspectData, ArrayList indices)
        {
            //resize the aspects array
            int num = aspects.Length - indices.Count;
            FamilyAspect[] newAspects = new FamilyAspect[num];
            byte[][] newData = new byte[num][];

            // Entries are first marked as null and then compacted, which keeps aspects and
            // aspectData paired at the same positions.
            for (int i = 0; i < indices.Count; i++)
            {
                int index = (int)indices[i];
                aspects[index] = null;
                aspectData[index] = null;
            }
            // remove the null element from aspects
            int countTemp = 0;
            for (int index = 0; index < aspects.Length; index++)
            {
                if (aspects[index] != null)
                {
                    newAspects[countTemp] = aspects[index];
                    newData[countTemp] = aspectData[index];
                    countTemp++;
                }
            }
            //reSet aspects
            aspects = newAspects;
            aspectData = newData;

        }

        /// <summary>
        /// Add library content to a destination vault
        /// </summary>
        /// <param name="form"></param>
        /// <param name="libs"></param>
        /// <returns>RunResult - A class stores the result produced by Running transfer wizard</returns>
        public RunResult Run(IProgressingFormHandler form, List<LibraryInfo> libs)
        {
            #region  Run ** step 0**
            int libCounter = 1;
            RunResult runResult = new RunResult();
            runResult.Result = RunResult.TransferResult.eSuccess;

            runResult.LogFilePath = m_logUtil.LogFilePath;
            //output sourceDest, log table header, info
            m_logUtil.WriteHeader();
            //Total libraries
            int totalLibNum = libs.Count;
            runResult.NumTotal = totalLibNum;
            //Success libraries
            int succLibNum = 0;
            //Failed libraries
            int failLibNum = 0;

            //collect libs which should call the post process method
            Dictionary<string, Dictionary<Guid, string>> libDFCliRevAspMap = new Dictionary<string, Dictionary<Guid, string>>();
            // to contain the line of each library content
            List<LibraryInfo> lineInfos = new List<LibraryInfo>(libs.Count);
            // aspect data of the family being processed
            byte[][] aspectData = null;

            foreach (LibraryInfo lib in libs)
            {
                #region Process Library **step 1**

                bool isLibraryCreated = false;

                try
                {
                    Hashtable catDomainMap = new Hashtable();
                    form.SetLibraryLabelText(lib.DisplayName, libCounter, libs.Count);

                    TableOfContents toc = GetTOC(lib.LibraryName, DEFAULTLANGUAGE);

                    // get domains for the library
                    ProxyContent.Content.Domain[] domains = m_getUtil.GetCategoryDomains(lib.LibraryName);
                    Dictionary<ProxyContent.Content.Domain, Category[]> domainCategoriesMap =
                        new Dictionary<ProxyContent.Content.Domain, Category[]>();
                    // calculate the total steps based on the total number of categories and families to be processed
                    int totalStep = 0;
                    // The progress total is the domains, plus the top-level categories of each
                    // domain, plus the families. For example, 2 domains, 5 categories and 30
                    // families give 37. Subcategories are mapped but not counted.
                    if (domains != null && domains.Length > 0)
                    {
                        totalStep += domains.Length;
                        // get the categories for each domain
                        foreach (ProxyContent.Content.Domain dom in domains)
                        {
                            Category[] cats = m_getUtil.GetCategories(lib.LibraryName, dom.Name, DEFAULTLANGUAGE);
                            if (cats != null && cats.Length > 0)
                            {
                                //normalize fallback categories
                                for (int i = 0; i < cats.Length; i++)
                                {
                                    // Each category is normalized before it is mapped, and the
                                    // mapping walks its whole subcategory tree.
                                    NormalizeLocalization.NormalizeCategoryLocalization(ref cats[i]);
                                    // at the same time, map category names to domain
                                    MapCategoryDomain(cats[i], dom, catDomainMap);
                                }
                                totalStep += cats.Length;
                            }
                            // A domain with no categories is still added with a null array. It is
                            // created in the destination, and the null is checked before
                            // AddCategories.
                            domainCategoriesMap.Add(dom, cats);
                        }
                    }
                    if (toc.Families != null)
                    {
                        totalStep += toc.Families.Length;
                    }

                    form.InitProgressBar(totalStep);


                    // status bar text: Transferring Create Library
                    form.SetFamilyLabelText(m_res.GetString("TU.CreateLibrary"), 0, 0);
                    // create the library
                    try
                    {
                        m_setUtil.CreateLibrary(lib.LibraryName, lib.LibraryId);
                        // This is set only after CreateLibrary returns, so the cleanup in the
                        // outer catch deletes only what was created here.
                        isLibraryCreated = true;
                    }
                    catch (Exception ex)
                    {
                        LogRunErr(form, TransferState.eCreateLibrary, lib.LibraryName, lib.DisplayName, lib.LibraryId.ToString(), ex);
                        throw new TUGeneralException(m_res.GetString("TU.CreateLibrary"), ex);
                    }
                    // status bar text: Transferring categories and domains
                    form.SetFamilyLabelText(m_res.GetString("TU.PublishCategory"), 0, 0);
                    // add category domains and all of the categories
                    string catName = null;
                    try
                    {
                        foreach (ProxyContent.Content.Domain dom in domainCategoriesMap.Keys)
                        {
                            #region Category Begin
                            catName = dom.Name;
                            // check to see if user cancelled the operation
                            if (form.Canceled == true)
                            {
                                // A confirmed cancel removes the partly written library and stops
                                // the whole run. Every library not yet counted as a success is
                                // reported as failed, including ones never started. For example, 5
                                // libraries with 2 done gives 2 succeeded and 3 failed.
                                // PostProcess is not run on this path.
                                if (form.CancelConfirm())
                                {
                                    // for a "cancel" button click we need to attempt to delete the library from the destination vault
                                    // we don't actually want to write an error log if this call fails as the only errors we'll get back
                                    // here are "not enough privileges" (user doesn't have the privledge) errors, weh it's time to clean up
                                    try
                                    {
                                        m_setUtil.DeleteLibrary(lib.LibraryName);
                                    }
                                    catch (Exception ex)
                                    {
                                        form.DisplayErrorDialog(TransferState.eDeleteLibrary, string.Format("{0}({1})", lib.LibraryName, lib.DisplayName), lib.LibraryId.ToString(), ex);
                                    }
                                    // log
                                    StringCollection line = new StringCollection();
                                    line.Add(LOG_CANCEL_LINE);
                                    m_logUtil.WriteLibraryStatus(string.Format("{0}({1})", lib.DisplayName, lib.LibraryName), false, line);
                                    // build summary info
                                    m_logUtil.WriteSummary(totalLibNum, succLibNum, totalLibNum - succLibNum);
                                    
                                    runResult.NumSuccess = succLibNum;
                                    runResult.NumFailed = (totalLibNum - succLibNum);

                                    runResult.Result = RunResult.TransferResult.eCancel;
                                    return runResult;
                                }
                                // If the user declines the cancel, the flag is cleared and the
                                // transfer continues from the same domain.
                                form.Canceled = false;
                            }

                            m_setUtil.AddCategoryDomain(lib.LibraryName, dom);
                            if (domainCategoriesMap[dom] != null)
                            {
                                m_setUtil.AddCategories(lib.LibraryName, domainCategoriesMap[dom], dom.Name);
                            }
                            
                            // add 1 for the domain and the number of categories added
                            form.UpdateLibCatStep(1 + (domainCategoriesMap[dom] != null ? domainCategoriesMap[dom].Length : 0));
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        LogRunErr(form, TransferState.eTransferCategory, lib.LibraryName, lib.DisplayName, catName, ex);
                        throw new TUGeneralException(m_res.GetString("TU.PublishCategory"), ex);
                    }

                    // now process all of the families
                    string famName = "";
                    int familyCounter = 1;
                    try
                    {
                        if (toc.Families != null)
                        {
                            foreach (TOCFamily famInfo in toc.Families)
                            {
                                #region Family Begin
                                famName = famInfo.DisplayName;
                                // indicates if we should be able to see the derived family in the destination vault
                                bool showDerivedInDest = true;
                                // check if the operation was cancelled
                                if (form.Canceled == true)
                                {
                                    // This has the same cancel handling as the category stage:
                                    // delete the current library, log, summarize and return
                                    // without PostProcess.
                                    if (form.CancelConfirm())
                                    {
                                        // for a "cancel" button click we need to attempt to delete the library from the destination vault
                                        // we don't actually want to write an error log if this call fails as the only errors we'll get back
                                        // here are "not enough privileges" (user doesn't have the privledge) errors, weh it's time to clean up
                                        try
                                        {
                                            m_setUtil.DeleteLibrary(lib.LibraryName);
                                        }
                                        catch (Exception ex)
                                        {
                                            form.DisplayErrorDialog(TransferState.eDeleteLibrary, string.Format("{0}({1})", lib.LibraryName, lib.DisplayName), lib.LibraryId.ToString(), ex);
                                        }
                                        // log
                                        StringCollection line = new StringCollection();
                                        line.Add(LOG_CANCEL_LINE);
                                        m_logUtil.WriteLibraryStatus(string.Format("{0}({1})", lib.DisplayName, lib.LibraryName), false, line);
                                        // build summary info
                                        m_logUtil.WriteSummary(totalLibNum, succLibNum, totalLibNum - succLibNum);
                                        
                                        runResult.NumSuccess = succLibNum;
                                        runResult.NumFailed = (totalLibNum - succLibNum);

                                        runResult.Result = RunResult.TransferResult.eCancel;
                                        return runResult;
                                    }
                                    // Declining the cancel resumes with the current family.
                                    form.Canceled = false;
                                }
                                //Transferring "A.ipt" (10/100)
                                form.SetFamilyLabelText(famInfo.DisplayName, familyCounter, toc.Families.Length);

                                // get the family aspects
                                FamilyAspect[] aspectsArray = m_getUtil.GetAllFamilyAspects(lib.LibraryName, famInfo.InternalName, ref aspectData);
                                //1. get source info for family
                                Guid sourceId = famInfo.FromSource;
                                // When no moniker is given, the family's own internal name is used
                                // as its moniker.
                                Guid sourceMoniker = famInfo.SourceMonikerSpecified ? famInfo.SourceMoniker : famInfo.InternalName;
                                Guid sourceRevId = famInfo.SourceRevisionId;
                                // add TransferWizardHelper aspect if there isn't a ClientRevision aspect.  We need to temporarily add the TransferWizardHelper aspect
                                // since there are issues within RC that doesn't allow us to create a family without a family index aspect (even if we don't add the property values)
                                // Note: we need to get a handle to the family revision using the TOC element before we do this
                                if (!PackageContainsAspect(ASPECT_CLIENTREV, aspectsArray) && !PackageContainsAspect(ASPECT_TRAWIZHLP, aspectsArray))
                                {
                                    // The helper is added before the aspect loop below, so the
                                    // loop sees it too. It is appended at the end, so existing
                                    // indices of aspectsArray and aspectData stay paired.
                                    AddTransferWizardHelperAspect(ref aspectsArray, ref aspectData, famInfo.RevisionId);
                                }

                                //Do specoal process for particular aspect.
                                //Prepare addtion info for add family. e.g. index, preview image.
                                ArrayList indices = new ArrayList();
                                /* parse the table of contents and the individual aspects
                                   to check the domain of each family.  Versions of XMLs previously to R2010 may 
                                   be containing incorrect domain names.  This code block checks if the
                                   catagory of a family is "Locked" ("hidden") in which case the domain
                                   is changed to "AutodeskDefinedHidden"                   
                                */
                                for (int i = 0; i < aspectsArray.Length; i++)
                                {
                                    // let's get the family index aspect because this is the only way we can get the
                                    // category of a family is "Locked" ("hidden") 
                                    if (string.Compare(aspectsArray[i].AspectName, ASPECT_FAMINDEX, true) == 0)
                                    {
                                        // The index is deserialized, trimmed, normalized and
                                        // serialized back into the same aspectData slot.
                                        XmlSerializer xmlser = new XmlSerializer(typeof(Connectivity.Content.SchemaObjects.FamilyIndex.FamilyIndex));

                                        MemoryStream ms = new MemoryStream(aspectData[i]);
                                        Connectivity.Content.SchemaObjects.FamilyIndex.FamilyIndex famIndex =
                                            (Connectivity.Content.SchemaObjects.FamilyIndex.FamilyIndex)xmlser.Deserialize(ms);
                                        ms.Close();
                                        ms = null;

                                        //Limiting the amount of data transferred to the RC/RW dll's to prevent intermittant
                                        //.NET errors related to memory leaks
                                        //For some DC folders, the parameters indices can be several thousands of empty element,
                                        //having this many elements triggers memory leaks.
                                        //If we only remove the empty elements related to the dc folders we will avoid
                                        //the memory leak issues relted to this particular customer:
                                        //To do that we use a not empty collection of parameter indices

                                        ArrayList notEmptyParamsList = new ArrayList();

                                        //we fill the collection
                                        foreach (Connectivity.Content.SchemaObjects.FamilyIndex.ParameterValues e in famIndex.ParameterIndex)
                                        {
                                            // Only parameter entries that have at least one value
                                            // are kept. Null and empty entries are dropped before
                                            // re-serializing.
                                            if (
                                                null != e && 
                                                null != e.ParameterValue && 
                                                e.ParameterValue.Length > 0
                                                )
                                            {
                                                notEmptyParamsList.Add(e);
                                            }
                                        }
                                        famIndex.ParameterIndex = (Connectivity.Content.SchemaObjects.FamilyIndex.ParameterValues[])notEmptyParamsList.ToArray(
                                            typeof(Connectivity.Content.SchemaObjects.FamilyIndex.ParameterValues)
                                            );

                                        //Once the collection is filled,we store the results in our FamilyIndex object

                                        //Make FallBack Localiztion valid cultures
                                        for (int j = 0; j < famIndex.resources.Length; j++)
                                        {
                                            // Each localized resource of the index is normalized
                                            // in place before the aspect is written back.
                                            NormalizeLocalization.NormalizeFamilyIndexLocalization(ref famIndex.resources[j]);
                                        }

                                        //write family index aspect to appropriate byte array                                        
                                        MemoryStream newStream = new MemoryStream();
                                        xmlser.Serialize(newStream, famIndex);
                                        aspectData[i] = newStream.ToArray();
                                        newStream.Close();
                                        newStream = null;
                                    }
                                    // family parameter info
                                    // let's get the family parameters aspect because this is the only way we can get the
                                    // category of a family is "Locked" ("hidden") 
                                    else if (string.Compare(aspectsArray[i].AspectName, ASPECT_FAMPARAM, true) == 0)
                                    {
                                        XmlSerializer xmlser = new XmlSerializer(typeof(Connectivity.Content.SchemaObjects.FamilyParameters.FamilyParameters));

                                        MemoryStream ms = new MemoryStream(aspectData[i]);
                                        Connectivity.Content.SchemaObjects.FamilyParameters.FamilyParameters famParams = 
                                            (Connectivity.Content.SchemaObjects.FamilyParameters.FamilyParameters)xmlser.Deserialize(ms);
                                        ms.Close();
                                        ms = null;
                                        // This reads the first category only and requires the
                                        // FamilyParameters XML to hold at least one. Otherwise the
                                        // exception aborts this library.
                                        Guid catId = new Guid(famParams.Category[0].InternalName);
                                        
                                        // The category must belong to a domain collected for this
                                        // library at the start of the run.
                                        if (catDomainMap.ContainsKey(catId))
                                        {
                                            ProxyContent.Content.Domain d = (ProxyContent.Content.Domain)catDomainMap[catId];

                                            // correct the domain if relevant
                                            if (string.Compare(d.Name, famParams.DomainName, true) != 0)
                                            {
                                                // The family's domain is rewritten to the one its
                                                // category belongs to in this library, and the
                                                // aspect is re-serialized only when the names
                                                // differ, ignoring case.
                                                famParams.DomainName = d.Name;
                                                MemoryStream newStream = new MemoryStream();
                                                xmlser.Serialize(newStream, famParams);
                                                aspectData[i] = newStream.ToArray();
                                                newStream.Close();
                                            }

                                            // check if we should be showing the family
                                            if (d.IsVisible == true)
                                            {
                                                showDerivedInDest = false;
                                            }
                                        }
                                        else
                                        {
                                            // This FamilyParameters aspect names a category that
                                            // is not in this library's domains. Its index is
                                            // remembered so the aspect can be removed before the
                                            // family is added.
                                            indices.Add(i);
                                        }
                                    }
                                    // the FromSource property of the family is stale at this point (causes a RC2011 proxie to interpret it as a non-sourced family)
                                    // we'll refer to the client revision aspect to determine sourced families
                                    else if (string.Compare(aspectsArray[i].AspectName, ASPECT_CLIENTREV, true) == 0)
                                    {
                                        // Only sourced families, meaning those with both a source
                                        // library and a moniker, have their source revision
                                        // recorded for the relink pass after the transfer.
                                        if (sourceId != Guid.Empty && sourceMoniker != Guid.Empty)
                                        {
                                            // 2.a Check if this family has a new source family
                                            Dictionary<Guid, string> sourceFamRevLib = null;
                                            //store current source family only in the client revision xml
                                            if (libDFCliRevAspMap.TryGetValue(lib.LibraryName, out sourceFamRevLib) && sourceFamRevLib != null)
                                            {
                                                // The map is keyed by library name, then by family
                                                // internal name. A second ClientRevision aspect for
                                                // the same family overwrites the first value.
                                                sourceFamRevLib[famInfo.InternalName] = GetRevFromClientRevAspect(aspectData[i], ASPECT_ATTR_SRCREV);
                                            }
                                            else
                                            {
                                                sourceFamRevLib = new Dictionary<Guid, string>();
                                                sourceFamRevLib[famInfo.InternalName] = GetRevFromClientRevAspect(aspectData[i], ASPECT_ATTR_SRCREV);
                                                libDFCliRevAspMap[lib.LibraryName] = sourceFamRevLib;
                                            }
                                        }
                                    }
                                }

                                // we need to adjust the domain of the family item if the relevant category was marked as 
                                // "Locked" ("hidden") in Inventor Library Manager.
                                if (showDerivedInDest == false)
                                {
                                    // The aspect arrays are shrunk only when something must be
                                    // dropped.
                                    if (indices.Count > 0)
                                    {
                                        DiscardFamilyAspect(ref aspectsArray, ref aspectData, indices);
                                    }
                                    // add the family to the destination library
                                    m_setUtil.AddFamily(lib.LibraryName, DEFAULTLANGUAGE,
                                        famInfo.InternalName,sourceId,sourceMoniker,
                                        sourceRevId, 
                                        //Transfer over the SourceActive property for derived items
                                        famInfo.SourceActive,
                                        aspectsArray,
                                        aspectData);
                                }

                                ++familyCounter;

                                // update the step
                                form.UpdateFamilyStep();

                                #endregion
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        LogRunErr(form, TransferState.eTransferFamily, lib.LibraryName, lib.DisplayName, famName, ex);
                        // The wrapped message carries the family name and its 1-based position
                        // among the library's families.
                        throw new TUGeneralException(string.Format(m_res.GetString("TU.ProcessFamily"), famName, familyCounter, toc.Families.Length), ex);
                    }
                    // The library is counted as succeeded before the library info update and the
                    // status line below.
                    succLibNum++;

                    StringCollection warnings = new StringCollection();
                    if (m_libNamesHaveUnselectedParent.Contains(lib.LibraryName))
                    {
                        warnings.Add(m_res.GetString("TU.UnselectedParent_1", "en-US"));
                    }
                   // update the cloud-specific information
                    m_setUtil.UpdateLibraryInfo(lib.LibraryName, lib);
                    // log library success
                    m_logUtil.WriteLibraryStatus(string.Format("{0}({1})", lib.DisplayName, lib.LibraryName), true, warnings);

                    #endregion
                }
                catch (Exception ex)
                {
                    try
                    {
                        //Added to ensure user doesn't keep a library created with incomplete contents.
                        try
                        {
                            // Only a library that this run created is deleted. A failure in
                            // CreateLibrary itself leaves any existing library with the same name
                            // untouched.
                            if (isLibraryCreated)
                            {
                                m_setUtil.DeleteLibrary(lib.LibraryName);
                            }
                        }
                        catch (Exception e)
                        {
                            form.DisplayErrorDialog(TransferState.eDeleteLibrary, string.Format("{0}({1})", lib.LibraryName, lib.DisplayName), lib.LibraryId.ToString(), e);
                        }
                    }
                    finally
                    {
                        // The entry is removed so PostProcess never tries to relink families of a
                        // library that failed.
                        if (libDFCliRevAspMap.ContainsKey(lib.LibraryName))
                        {
                            libDFCliRevAspMap.Remove(lib.LibraryName);
                        }
                    }

                    // Failures already logged at an inner stage arrive wrapped as
                    // TUGeneralException. Only other exceptions are logged here, so nothing is
                    // written twice.
                    if (!(ex is TUGeneralException))
                    {
                        LogRunErr(form, TransferState.eUnknown, lib.LibraryName, lib.DisplayName, "", ex);
                    }
                    
                    failLibNum++;
                    runResult.Result = RunResult.TransferResult.eFail;
                }
                #endregion
                libCounter++;
                // for each library add info for summary
                lineInfos.Add(lib);
            }

            // write summary
            m_logUtil.WriteSummary(totalLibNum, succLibNum, failLibNum);

            runResult.NumSuccess = succLibNum;
            // The failed count is derived as total minus succeeded, the same rule used on the
            // cancel paths.
            runResult.NumFailed = (totalLibNum - succLibNum);

            #region  Run ** step 2**
            // Relinking runs only after every library is transferred, so a derived family can
            // point at a source library copied later in the same run.
            PostProcess(form, libs, libDFCliRevAspMap);
            #endregion
            return runResult;
        }

     
        private void PostProcess(IProgressingFormHandler form, List<LibraryInfo> libs, Dictionary<string, Dictionary<Guid, string>> libDFCliRevAspMap)
        {
            int libCounter = 1;
            // The destination library list is read once, after all transfers, so it includes
            // libraries created by this run.
            KnowledgeLibrary[] defLibs = m_setUtil.GetLibrariesByCurPartition();

            foreach (LibraryInfo lib in libs)
            {
                #region Process Library 
                try
                {
                    Dictionary<Guid, string> dfToSource = null;
                    //verify if there is a derived library
                    if (!libDFCliRevAspMap.TryGetValue(lib.LibraryName, out dfToSource) || dfToSource == null)
                    {
                        continue;
                    }
                    // The label total counts only libraries that recorded sourced families.
                    form.SetPostProcessLibLabelText(lib.DisplayName, libCounter++, libDFCliRevAspMap.Count);

                    // The table of contents comes from the source store, or from the cache filled
                    // during the transfer. Family IDs and sources are those of the source.
                    TableOfContents toc = GetTOC(lib.LibraryName, DEFAULTLANGUAGE);
                    //verify if there is a derived family
                    if (toc.Families == null || toc.Families.Length == 0)
                    {
                        continue;
                    }
                    // each family will be processed once only, so the total step should be toc.Total_Families
                    int totalStep = toc.Families.Length;
                    form.InitProgressBar(totalStep);

                    int familyCounter = 1;
                    foreach (TOCFamily famInfo in toc.Families)
                    {
                        #region process Family
                        try
                        {
                            // check to see if user cancelled the operation
                            if (form.Canceled == true)
                            {
                                if (form.CancelConfirm())
                                {
                                    // A confirmed cancel here stops relinking only. Libraries
                                    // already transferred stay in place.
                                    return; 
                                }
                                form.Canceled = false;
                            }

                            form.SetPostProcessFamilyLabelText(famInfo.DisplayName, familyCounter, toc.Families.Length);

                            string sourceRev = null;
                            if (dfToSource.TryGetValue(famInfo.InternalName, out sourceRev) && sourceRev != null)
                            {
                                //post-process the family if need to synchronize the ClientRevision attribute value
                                //to the source
                                //[Identify a derived family]
                                KnowledgeLibrary destLib = HasLibrary(defLibs, famInfo.FromSource);
                                byte[] destCliRevAspect = null;
                                // Families whose source library does not exist in the destination
                                // partition are left unlinked.
                                if (destLib == null)
                                {
                                    continue;
                                }

                                m_setUtil.GetFamilyAspect(destLib.Name, famInfo.SourceMoniker, ASPECT_CLIENTREV, null, ref destCliRevAspect);
                                if (destCliRevAspect == null)
                                {
                                    continue;
                                }
                                string destCliRev = GetRevFromClientRevAspect(destCliRevAspect, ASPECT_ATTR_CLIREV);
                                // The derived family is relinked only when the source revision it
                                // recorded matches the ClientFamilyRevision of the source family
                                // in the destination, ignoring case. Two empty values also count
                                // as a match.
                                if (string.Compare(sourceRev, destCliRev, true) == 0)
                                {
                                    // family source moniker family revision id
                                    Guid monikerFamRevId = m_setUtil.GetFamilyByGuid(destLib.Name, famInfo.SourceMoniker).RevisionId;
                                    // update the existing client revision aspect in derived library 
                                    m_setUtil.UpdateDerivedFamilyLink(lib.LibraryName, famInfo.InternalName,
                                        destLib.Id, monikerFamRevId, famInfo.SourceActive);
                                }
                            }
                        }
                        catch
                        {
                            //swallow any exceptions, since we're doing stuff that isn't as mission critical
                        }
                        finally
                        {
                            // This runs on every path, including continue and swallowed
                            // exceptions, so each family advances the counter and the progress bar
                            // exactly once.
                            familyCounter++;
                            form.UpdateFamilyStep();
                        }
                        #endregion
                    }
                }
                catch
                {
                    //swallow any exceptions, since we're doing stuff that isn't as mission critical
                }

                #endregion
            }
        }

        private KnowledgeLibrary HasLibrary(KnowledgeLibrary[] libs, Guid libId)
        {
            if (libs == null)
            {
                return null;
            }
            foreach (KnowledgeLibrary lib in libs)
            {
                if (lib.LibraryGuid == libId)
                {
                    return lib;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieve a revision from a clientRevision Aspect
        /// </summary>
        /// <param name="aspectData">data of aspect</param>
        /// <param name="revType">revtype to retieve</param>
        /// <returns>sting representing revision, otherwise empty string</returns>
        private string GetRevFromClientRevAspect(byte[] aspectData, string revType)
        {
            MemoryStream ms = new MemoryStream(aspectData);
            StreamReader sr = new StreamReader(ms, Encoding.UTF8);
            XmlTextReader xmlReader = new XmlTextReader(sr);
            // With a null resolver, external entities and DTDs referenced by the aspect XML are
            // not fetched.
            xmlReader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();

            string ret;
            try
            {
                doc.Load(xmlReader);
                // The attribute is read from the root element. A missing attribute or unparsable
                // XML yields an empty string, never null.
                ret = doc.DocumentElement.GetAttribute(revType);
                if (string.IsNullOrEmpty(ret))
                {
                    ret = string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                ret = string.Empty;
            }
            finally
            {
                sr.Close();
                xmlReader.Close();
                ms.Close();
            }

            return ret;
        }

        private bool PackageContainsAspect(string aspectName, FamilyAspect[] aspects)
        {
            foreach (FamilyAspect fa in aspects)
            {
                // This comparison is case-sensitive, unlike the case-insensitive aspect-name
                // checks in Run.
                if (fa.AspectName == aspectName)
                {
                    return true;
                }
            }
            return false;
        }

        /*
          Since we don't want to add support for unknown aspects in RC and RW to protect against an
          invalid destinations receiving aspects from RW / RC users, we need to add a special TranferWizardHelper aspect
          for those families that either aren't sourced or aren't sourced from a moniker.  We need to do this
          because RC / RW have a dependency on a family index aspect for adding new families.
          This is an artificial workaround however.
        */
        private void AddTransferWizardHelperAspect(ref FamilyAspect[] aspects, ref byte[][] aspectData, Guid famRevisionId)
        {
            // The helper aspect holds only the family's revision ID, as &lt;OriginalFamilyRevision
            // Value="..."/&gt;.
            FamilyAspect pseudoAspect = new FamilyAspect();
            pseudoAspect.AspectName = ASPECT_TRAWIZHLP;
            pseudoAspect.Format = "XML";
            pseudoAspect.Index = null;

            XmlDocument doc = new XmlDocument();
            XmlElement originalRevision = doc.CreateElement("OriginalFamilyRevision");
            originalRevision.SetAttribute("Value", famRevisionId.ToString());
            doc.AppendChild(originalRevision);

            MemoryStream ms = new MemoryStream();
            XmlTextWriter tmpWriter = new XmlTextWriter(ms, Encoding.UTF8);
            try
            {
                doc.WriteTo(tmpWriter);
            }
            finally
            {
                tmpWriter.Close();
            }
            // MemoryStream.ToArray still returns the written bytes after the writer has closed the
            // stream.
            byte[] tmpData = ms.ToArray();

            // update array
            Array.Resize(ref aspects, aspects.Length + 1);
            aspects[aspects.Length - 1] = pseudoAspect;
            Array.Resize(ref aspectData, aspectData.Length + 1);
            aspectData[aspectData.Length - 1] = tmpData;
        }

        #region logging
        /// <summary>
        /// The error is shown to the user first, and the text the dialog returns is what goes into
        /// the log.
        /// </summary>
        private void LogRunErr(IProgressingFormHandler form, TransferState state, 
            string libName, string libDispName, string entityName, Exception ex)
        {
            //1.send message thorugh UI
            string logErrText = form.DisplayErrorDialog(state, string.Format("{0}({1})", libName, libDispName), entityName, ex);
            //2.write log file
            StringCollection libInfoLines = new StringCollection();
            libInfoLines.Add(logErrText);
            m_logUtil.WriteLibraryStatus(libName, false, libInfoLines);
        }
        
        #endregion
        #endregion

        #region public methods, to get UI only info and avoid weak interface

        /// <summary>
        /// Detect whether libGuid is a shared library in each release
        /// </summary>
        /// <param name="libGuid"></param>
        /// <returns></returns>
        private Boolean IsStandardLib(Guid libGuid)
        {
            // Guid.ToString gives lowercase hex, and every entry in m_standardLibs is stored in
            // lowercase, so the lookup matches regardless of the case of the constants.
            return m_standardLibs.Contains(libGuid.ToString().ToLower());
        }

        /// <summary>
        /// call to get the library info for selected library in source
        /// KnowledgeLibrary is only contains name, version, id and IsMigration
        /// </summary>
        /// <returns>Dictionary<string, LibraryInfo></returns>
        public Dictionary<string, LibraryInfo> GetSourceUserLibsInfo()
        {
            return GetUserLibsInfo(m_getUtil);
        }

        public Dictionary<string, LibraryInfo> GetDestUserLibsInfo()
        {
            return GetUserLibsInfo(m_setUtil);
        }

        private Dictionary<string, LibraryInfo> GetUserLibsInfo(IGetContent getUtil)
        {
            Dictionary<string, LibraryInfo> userLibInfoDic = new Dictionary<string, LibraryInfo>();
            KnowledgeLibrary[] libs = getUtil.GetLibrariesByCurPartition();
            if (libs != null)
            {
                foreach (KnowledgeLibrary lib in libs)
                {
                    if (!IsStandardLib(lib.LibraryGuid))
                    {
                        try
                        {
                            LibraryInfo libInfo = getUtil.GetLibraryInfo(lib.Name);
                            // If two libraries share a name, the later one replaces the earlier
                            // entry.
                            userLibInfoDic[lib.Name] = libInfo;
                        }
                        catch
                        {
                            //When the RC vault is upgraded to Vault 2013 from R2008/R2010/RC2011, 
                            //there's some legacy libraries contain no any files, we don't care these
                            //libraries, so skip them
                        }
                    }
                }
            }
            return userLibInfoDic;
        }

        public KnowledgeLibrary[] GetSourceUserLibs()
        {
            return GetUserLibs(m_getUtil);
        }

        public KnowledgeLibrary[] GetDestUserLibs()
        {
            return GetUserLibs(m_setUtil);
        }

        private KnowledgeLibrary[] GetUserLibs(IGetContent getUtil)
        {
            //get all user libraries was added in current partition
            KnowledgeLibrary[] userLibs = null;
            int i = 0;
            int userLibNum = 0;
            KnowledgeLibrary[] libs = getUtil.GetLibrariesByCurPartition();
            if (libs != null)
            {
                //get the count of user libararies
                foreach (KnowledgeLibrary lib in libs)
                {
                    if (!IsStandardLib(lib.LibraryGuid))
                    {
                        userLibNum++;
                    }
                }

                //get all user libraries
                userLibs = new KnowledgeLibrary[userLibNum];
                foreach (KnowledgeLibrary lib in libs)
                {
                    // The second pass stops filling at the count from the first pass, so the array
                    // is never overrun.
                    if (!IsStandardLib(lib.LibraryGuid) && i < userLibNum)
                    {
                        userLibs[i] = lib;
                        i++;
                    }
                }
            }
            // This returns null when the store returns no list, and an empty array when every
            // library is standard.
            return userLibs;
        }
        /// <summary>
        /// Get all valid Dest user libs can be transfered to
        /// </summary>
        /// <param name="validLibs"></param>
        /// <returns>false when no lib is null or there is confliction(warning messages will be displayed)</returns>
        public bool GetValidDestUserLibs(out ICollection<LibraryInfo> validLibs)
        {
            validLibs = new List<LibraryInfo>();

            StringCollection nameConflicts, guidConflicts;
            Dictionary<string, LibraryInfo> sourceLibInfos = GetSourceUserLibsInfo();
            Dictionary<string, Guid> sourceLibs = new Dictionary<string, Guid>();
            //transform sourceLibInfos to Dictionary<string, Guid>
            foreach (string libName in sourceLibInfos.Keys)
            {
                sourceLibs[libName] = sourceLibInfos[libName].LibraryId;
            }
            //call detect operation
            GetConflictLibraries(sourceLibs, out nameConflicts, out guidConflicts);
            // The method returns false, with an empty validLibs, if any source library clashes.
            // The filtering loop below therefore only runs when there are no clashes.
            if (nameConflicts.Count > 0 || guidConflicts.Count > 0)
            {
                return false;
            }

            //collect all available libraries, and pass back to UI to display
            foreach (string libName in sourceLibInfos.Keys)
            {
                if (!nameConflicts.Contains(libName.ToLower()) && !guidConflicts.Contains(libName.ToLower()))
                {
                    validLibs.Add(sourceLibInfos[libName]);
                }
            }
            // A source with no user libraries also yields false.
            if (validLibs.Count <= 0)
            {
                return false;
            }
            return true;
        }

        public TableOfContents GetTOC(string libName, string lang)
        {
            // The cache is keyed by library name only. The language of the first request is what
            // later callers get, and a null result is not cached, so it is fetched again next
            // time.
            if (m_tocStore.ContainsKey(libName))
            {
                return m_tocStore[libName];
            }
            TableOfContents toc = m_getUtil.GetTOC(libName, lang);
            if (toc != null)
            {
                m_tocStore[libName] = toc;
            }
            return toc;
        }

        /// <summary>
        /// Get library names and guids which already exist in the dest vault by name and guid respectively.
        /// </summary>
        /// <param name="sourceUserLibs">selected source library names and guid</param>
        /// <param name="nameConflicts">library names already exist in dest vault</param>
        /// <param name="guidConflicts">library guids already exist in dest vault</param>
        public void GetConflictLibraries(Dictionary<string, Guid> sourceUserLibs, out StringCollection nameConflicts, out StringCollection guidConflicts)
        {
            nameConflicts = new StringCollection();
            guidConflicts = new StringCollection();

            // Name clashes are checked against libraries in every destination partition, while ID
            // clashes count only in the current partition. Both lists hold lowercase source names.
            KnowledgeLibrary[] destLibs = m_setUtil.GetAllLibraries();
            string curDestPar = m_setUtil.GetCurPartition();
            if (destLibs != null)
            {
                foreach (KnowledgeLibrary lib in destLibs)
                {
                    foreach (string sourceLib in sourceUserLibs.Keys)
                    {
                        if (string.Compare(sourceLib, lib.Name, true) == 0)
                        {
                            nameConflicts.Add(sourceLib.ToLower());
                            break;
                        }
                    }
                    if (string.Compare(lib.PartitionId, curDestPar, true) == 0)
                    {
                        foreach (string sourceLib in sourceUserLibs.Keys)
                        {
                            if (sourceUserLibs[sourceLib].CompareTo(lib.LibraryGuid) == 0)
                            {
                                guidConflicts.Add(sourceLib.ToLower());
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// compare the library name and guid with target, if there is duplicated one, we have to 
        /// display a message box to user, so that user can deselect this library before transfer
        /// </summary>
        /// <param name="selectedUserNames">the library names selected by user</param>
        /// <returns>do we have duplicated library name or guid</returns>
        public bool ReportNameGuidConflict(Dictionary<string, string> selectedUserNames, bool TransferToDC, out StringCollection conflictLibNames)
        {
            bool foundConflict = false;
            conflictLibNames = new StringCollection();
            //Get all the user libs in source vault
            KnowledgeLibrary[] sourceUserLibs = GetSourceUserLibs();
            // If the source listing is null, the method reports no conflict.
            if (sourceUserLibs == null) return foundConflict;
            //Get the Guids by the Name of selected libs
            Dictionary<string, Guid> selectedUserLibs = new Dictionary<string, Guid>();
            foreach (string selectedName in selectedUserNames.Keys)
            {
                foreach (KnowledgeLibrary sourceLib in sourceUserLibs)
                {
                    // The first library whose name matches, ignoring case, supplies the ID.
                    // Selected names with no match are left out of the conflict check.
                    if (string.Compare(sourceLib.Name, selectedName, true) == 0)
                    {
                        selectedUserLibs[selectedName] = sourceLib.LibraryGuid;
                        break;
                    }
                }
            }

            //Determine if the selected libraries have name/guid conflicts in destination vault
            StringCollection nameConflicts, guidConflicts;
            GetConflictLibraries(selectedUserLibs, out nameConflicts, out guidConflicts);

            bool hasNameConflict = false;
            bool hasGuidConflict = false;

            StringBuilder strNameConflict=new StringBuilder(Environment.NewLine);
            StringBuilder strGuidConflict=new StringBuilder(Environment.NewLine);
            
            foreach (string libName in selectedUserNames.Keys)
            {
                if (nameConflicts.Count > 0 && nameConflicts.Contains(libName.ToLower()))
                {
                    hasNameConflict = true;
                    strNameConflict.Append(string.Format("\"{0}\"", libName));
                    strNameConflict.Append(string.Format(" ({0}) ", selectedUserNames[libName]));
                    strNameConflict.Append(Environment.NewLine);
                    // A library that clashes on both name and ID is listed once in
                    // conflictLibNames, in lowercase.
                    if (!conflictLibNames.Contains(libName.ToLower()))
                    {
                        conflictLibNames.Add(libName.ToLower());
                    }
                }

                if (guidConflicts.Count > 0 && guidConflicts.Contains(libName.ToLower()))
                {
                    hasGuidConflict = true;
                    strGuidConflict.Append(string.Format("\"{0}\"", libName));
                    strGuidConflict.Append(string.Format(" ({0}) ", selectedUserNames[libName]));
                    strGuidConflict.Append(Environment.NewLine);
                    if (!conflictLibNames.Contains(libName.ToLower()))
                    {
                        conflictLibNames.Add(libName.ToLower());
                    }
                }
            }
            if (hasNameConflict)
            {
                string nameConflictMsg = null;
                if (TransferToDC)
                {
                    nameConflictMsg = m_res.GetString("TU.SameDBNameDC") + Environment.NewLine + strNameConflict.ToString() + Environment.NewLine + m_res.GetString("TU.LibraryCannotTransfer");
                }
                else
                {
                    nameConflictMsg = m_res.GetString("TU.SameDBNameRC") + Environment.NewLine + strNameConflict.ToString() + Environment.NewLine + m_res.GetString("TU.LibraryCannotTransfer");
                }
                MessageBox.Show(nameConflictMsg, m_res.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                foundConflict = true;
            }
            if (hasGuidConflict)
            {
                string guidConflictMsg = null;
                if (TransferToDC)
                {
                    guidConflictMsg = m_res.GetString("TU.SameGuidDC") + Environment.NewLine + strGuidConflict.ToString() + Environment.NewLine + m_res.GetString("TU.LibraryCannotTransfer");
                }
                else
                {
                    guidConflictMsg = m_res.GetString("TU.SameGuidRC") + Environment.NewLine + strGuidConflict.ToString() + Environment.NewLine + m_res.GetString("TU.LibraryCannotTransfer");
                }
                MessageBox.Show(guidConflictMsg, m_res.GetString("TU.TransferTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                foundConflict = true;
            }
            return foundConflict;
        }

        /// <summary>
        /// Report Unselected dependants for UI so that UI can have a chance to adjust
        /// </summary>
        /// <param name="selectedUserLibs">selected library names recored in GUI</param>
        /// <returns>WarningMessage or nullstring</returns>
        public string ReportUnselectedParents(StringCollection selectedUserLibs)
        {
            string unselectedParentInfo = null;
            //get a collection of Unselected libs' name
            Dictionary<string, LibraryInfo> sourceUserLibsInfo = GetSourceUserLibsInfo();
            //collect the name and guid for warning purpose, e.g "LibA" guid conflicts with "LibB"
            Dictionary<string, Guid> sourceUserLibsNameGuid = new Dictionary<string, Guid>();
            foreach (string libName in sourceUserLibsInfo.Keys)
            {
                sourceUserLibsNameGuid[libName] = sourceUserLibsInfo[libName].LibraryId;
            }

            //get the unselected parents
            StringCollection unselectedParents;
            GetUnselectedParents(selectedUserLibs, sourceUserLibsNameGuid, out unselectedParents);
            if (unselectedParents != null && unselectedParents.Count > 0)
            {
                //trim the unselected parent name list based on its in/direct child only once
                Dictionary<string, Guid> unselectedParentDic = new Dictionary<string, Guid>();
                //prepare an collection for detection
                foreach (string libName in unselectedParents)
                {
                    //it is possible there exist some library defines depandency wrong and probably cause an TUGeneralException.
                    //next we can detect these libraries and give a nice warning
                    if (sourceUserLibsInfo.ContainsKey(libName))
                    {
                        unselectedParentDic[libName] = sourceUserLibsInfo[libName].LibraryId;
                    }
                }
                //before we call this method the showMessageList is notnull
                //clean GUID for inner use Transfer command
                StringCollection nameConflicts2ndChk, guidConflicts2ndChk;
                GetConflictLibraries(unselectedParentDic, out nameConflicts2ndChk, out guidConflicts2ndChk);
                /*Special notice: We will ignore unselected parents if the dest vault has a same name/via guid lib for it,
                  because in this case ,it means they are the built-in libs or in previous transfer has been processed
                */

                //[suppose: Unselected Parents: A, B, C] A: name-conflict, B: guild-conflict, so only need warn C
                StringBuilder strConflictLibs = new StringBuilder();
                bool hasConflict = false;
                foreach (string unselectedParent in unselectedParents)
                {
                    // Parents that already exist in the destination by name or by ID are not
                    // warned about. Only the remaining ones are listed.
                    if (!nameConflicts2ndChk.Contains(unselectedParent.ToLower()) && !guidConflicts2ndChk.Contains(unselectedParent.ToLower()))
                    {
                        string libDispName = sourceUserLibsInfo[unselectedParent].DisplayName;
                        string lineInfo = string.Format("\"{0}\" ({1}) ", unselectedParent, libDispName);
                        strConflictLibs.Append(lineInfo);
                        strConflictLibs.Append(Environment.NewLine);
                        hasConflict = true;
                    }
                }
                if (hasConflict)
                {
                    unselectedParentInfo = m_res.GetString("TU.UnselectedParent_1") + Environment.NewLine
                          + Environment.NewLine + m_res.GetString("TU.UnselectedParent_2")
                          + Environment.NewLine + strConflictLibs.ToString()
                          + Environment.NewLine + m_res.GetString("TU.UnselectedParent_3");
                }

            }
            return unselectedParentInfo;
        }

        /// <summary>
        /// given source libraries from GUI selection, we use this method to get its unselected parent.
        /// </summary>
        /// <param name="selectedUserLibs">the library selected by user</param>
        /// <param name="sourceUserLibsNameGuid">nameGuid collection from source vault</param>
        /// <param name="unselectedParents">unselected parent detected</param>
        private void GetUnselectedParents(StringCollection selectedUserLibs, Dictionary<string, Guid> sourceUserLibsNameGuid, out StringCollection unselectedParents)
        {
            //used to collect those libraries we contain unselected parents directly or indirectly in the process of ParentChild library 
            //detection. before we call this method to get its unselected parent, for each time we only include one selected library, we
            //clear it here.
            m_libNamesHaveUnselectedParent.Clear();

            unselectedParents = new StringCollection();
            // An empty selection or an empty source list gives an empty, non-null result.
            if (selectedUserLibs.Count == 0)
            {
                return;
            }
            //sourceUserLibsNameGuid get from GetUserLibs(m_getUtil) is never null, in case of it changed in future release, we here
            //detect if it is null here
            if (sourceUserLibsNameGuid == null || sourceUserLibsNameGuid.Count <= 0)
            {
                return;
            }
            StringCollection selectedLibs = new StringCollection();
            foreach (string libName in selectedUserLibs)
            {
                selectedLibs.Add(libName); //copy input-only argument into a new string array(current library will be processed at the position 0)
            }

            // This is a work list, not recursion. Index 0 is the library being examined, and newly
            // found parents are appended to the end. For example, with A selected, B a parent of A
            // and C a parent of B: [A] adds B, then [B] adds C, then [C] adds nothing. The result
            // is B and C, and only A is recorded as having an unselected parent.
            while (selectedLibs.Count > 0)
            {
                StringCollection parentChildInfo = GetSourceLibParentInfo(sourceUserLibsNameGuid, selectedLibs[0]);
                if (parentChildInfo != null) //no parent found, maybe the parent lib has a different hosting vault server
                {
                    //parentInfo include all directly parentChild info of library, not trim out those are not unselected.
                    foreach (string libName in parentChildInfo)
                    {
                        // A parent is queued only once because of the unselectedParents check, so
                        // a cycle of libraries sourcing from each other still ends. Both Contains
                        // calls are case-sensitive.
                        if (!selectedUserLibs.Contains(libName) && !unselectedParents.Contains(libName))
                        {
                            selectedLibs.Add(libName);
                            unselectedParents.Add(libName);
                            //collect those libraries using the unselectedParent directly or indirectly
                            if (selectedUserLibs.Contains(selectedLibs[0]))
                            {
                                m_libNamesHaveUnselectedParent.Add(selectedLibs[0]);
                            }
                        }
                    }
                }
                selectedLibs.RemoveAt(0); //detection for this library done
            }
        }

        /// <summary>
        /// Get direct parent info from source vault, don't trim out those are not selectd
        /// </summary>
        /// <param name="sourceUserLibGuids">sourceLibs nameGuid collection</param>
        /// <param name="libName">library</param>
        /// <returns></returns>
        private StringCollection GetSourceLibParentInfo(Dictionary<string, Guid> sourceUserLibGuids, string libName)
        {
            TableOfContents toc = GetTOC(libName, DEFAULTLANGUAGE);
            StringCollection parentLibs = new StringCollection();
            if (toc.Families == null || toc.Families.Length == 0 || sourceUserLibGuids == null)
            {
                return parentLibs;
            }
            foreach (TOCFamily family in toc.Families)
            {
                // Families sourced from standard libraries never make their library a parent.
                if (family.FromSourceSpecified && !IsStandardLib(family.FromSource))
                {
                    foreach (string userLibName in sourceUserLibGuids.Keys)
                    {
                        //         from which child  and  parent guid
                        if (sourceUserLibGuids[userLibName].CompareTo(family.FromSource) == 0)
                        {
                            // Each parent library is listed once, however many families come from
                            // it.
                            if (!parentLibs.Contains(userLibName))
                            {
                                parentLibs.Add(userLibName);
                            }
                        }
                    }
                }
            }
            return parentLibs;
        }


        /// <summary>
        /// Get the selected Libraries names from UI
        /// </summary>
        /// <param name="selectedLibNames">(Starting transfer wizard)</param>
        public void PassSelectedLibNames(StringCollection selectedLibNames)
        {
            //start transfer wizard, the value should be cleaned up first
            if (m_selectedLibNames != null && m_selectedLibNames.Count > 0)
            {
                // The previous selection is replaced, not merged.
                m_selectedLibNames.Clear();
            }
            foreach (string libName in selectedLibNames)
            {
                m_selectedLibNames.Add(libName);
            }
        }
        /// <summary>
        /// return a collection of KnowledgeLibrary
        /// </summary>
        /// <returns></returns>
        public List<LibraryInfo> GetSelectedLibs()
        {
            Dictionary<string, LibraryInfo> userLibInfo = GetSourceUserLibsInfo();
            List<LibraryInfo> result = new List<LibraryInfo>();
            foreach(string selLib in m_selectedLibNames)
            {
                // Selected names missing from the current source user-library list are dropped,
                // and the selection order is kept.
                if (userLibInfo.ContainsKey(selLib))
                {
                    result.Add(userLibInfo[selLib]);
                }
            }
            return result;
        }

        /// <summary>
        /// Detect if it is a Non-Migrated Legacy library
        /// </summary>
        /// <param name="libName"></param>
        /// <returns></returns>
        public bool IsUnmigratedLegacyLibrary(string libName)
        {
            return m_getUtil.IsUnmigratedLegacyLibrary(libName);
        }
        #endregion
    }
}
