// Stand-in for outside code: the host application's shared helpers, the security context that a
// host hands in, and the server's product information. Only the members that the program calls.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Connectivity.Library.Common.Resources
{
    /// <summary>
    /// Reads the program's texts and icons from Source.resx.
    /// </summary>
    public class ResourceManagerUtil
    {
        private static readonly ResourceManager s_resources =
            new ResourceManager("Connectivity.Library.Common.Resources.Source", typeof(ResourceManagerUtil).Assembly);

        public string GetString(string key)
        {
            return s_resources.GetString(key);
        }

        public string GetString(string key, string cultureName)
        {
            return s_resources.GetString(key, CultureInfo.GetCultureInfo(cultureName));
        }

        public object GetObject(string key)
        {
            return s_resources.GetObject(key);
        }
    }
}

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public static class InvAppWrapper
    {
        /// <summary>
        /// The current UI culture's name, en-US when that is empty.
        /// </summary>
        public static string CCLanguage
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return string.IsNullOrEmpty(name) ? "en-US" : name;
            }
        }

        public static Font CurrentFont
        {
            get { return Control.DefaultFont; }
        }
    }
}

namespace Connectivity.Library.Common.Windows
{
    public static class FontUtil
    {
        /// <summary>
        /// Gives the control and all of its children the font.
        /// </summary>
        public static void SetControlFont(Control control, Font font)
        {
            control.Font = font;
            foreach (Control child in control.Controls)
            {
                SetControlFont(child, font);
            }
        }
    }
}

namespace Connectivity.Library.Common
{
    /// <summary>
    /// Stands in for the help viewer: a message box that names the topic.
    /// </summary>
    public static class RegistryUtils
    {
        public static void ShowHelpOfTheTopic(string topic)
        {
            MessageBox.Show(topic, "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

namespace CCServerProxies.Security
{
    /// <summary>
    /// The sign-in that a host application hands in; the program started alone has none.
    /// </summary>
    public class SecurityContext
    {
        public enum AccessOptionEnum
        {
            eManual
        }

        public AccessOptionEnum AccessOption { get; set; }
        public string UserName { get; set; }
        public string RemoteHost { get; set; }
        public string KnowledgeVault { get; set; }
    }
}

namespace Autodesk.Connectivity.WebServices
{
    public class Product
    {
        public string DisplayName { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Internal.ConnectionServiceMethods
{
    using Autodesk.Connectivity.WebServices;

    /// <summary>
    /// Asks a content server (a folder, see RCServerProxies.Server) what it is and what it runs.
    /// </summary>
    public static class InformationServiceMethods
    {
        public static string GetServerName(string hostName)
        {
            return new DirectoryInfo(RCServerProxies.Server.Folder(hostName)).Name;
        }

        public static Product[] GetSupportedProducts(string hostName)
        {
            return RCServerProxies.Server.Read<Product[]>(hostName, RCServerProxies.Server.PRODUCTS_FILE);
        }
    }
}
