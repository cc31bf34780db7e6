using System;
using System.Windows.Forms;
using Autodesk.InventorBuilder;
using TransferUtility.UI;

namespace TransferUtility
{
    internal static class Program
    {
        /// <summary>
        /// Starts the wizard on the desktop content folder that the first argument names.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            using (WizardFrame wizard = new WizardFrame(null, args.Length > 0 ? args[0] : string.Empty, VersionInfo.ProductVersionYear))
            {
                wizard.ShowDialog();
            }
        }
    }
}
