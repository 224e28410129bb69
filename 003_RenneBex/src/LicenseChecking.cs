/*
 * Shows a one-time evaluation notice unless the entry assembly carries the same public key as this
 * assembly. ShowNagScreen compares the two keys through VerifyPublicKey. On a mismatch it shows a
 * Yes/No message box, and on Yes it opens an information page. The static flag is set after the
 * first call whatever the outcome, so later calls in the process do nothing.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;


namespace RenneBex
{
    internal static class LicenseChecking
    {
        private static bool m_NagScreenShown = false;


        public const string c_CysarenComponentName = "ShellBrowser .Net Edition";
        public const string c_CysarenComponentUrl = "http://www.componentvendor.example/developer/index.shtml";

        public const string c_MessageSharewareNagScreen = "This is an evaluation version of the " + c_CysarenComponentName + ".\r\n" +
            "Would you like to get further information on its features and how to purchase it?\r\n" +
            "If you purchased the full version please make sure that all previous versions of the ShellBrowser.DLL are removed from the system, including the GAC.";

        public const string c_MessageSharewareNagHeader = c_CysarenComponentName + ": Shareware version";


        public static void ShowNagScreen()
        {
            if (m_NagScreenShown == false)
            {
                // Without an entry assembly no notice is shown, but the flag is still set below.
                if (Assembly.GetEntryAssembly() != null && !VerifyPublicKey(Assembly.GetEntryAssembly().GetName().GetPublicKey()))
                {
                    DialogResult result = MessageBox.Show(c_MessageSharewareNagScreen, c_MessageSharewareNagHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                    if (result == DialogResult.Yes)
                    {
                        Process.Start(c_CysarenComponentUrl);
                    }
                }

                m_NagScreenShown = true;
            }
        }


        private static bool VerifyPublicKey(object pkey)
        {
            byte[] pkeyInKeyInfo = pkey as byte[];
            byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();

            // A null key on either side counts as a mismatch. Otherwise the keys must have equal
            // length and identical bytes in the same order.
            if (pkeyInKeyInfo == null || publicKey == null)
                return false;

            if (pkeyInKeyInfo.Length != publicKey.Length)
                return false;

            for (int i = 0; i < pkeyInKeyInfo.Length; i++)
            {
                if (pkeyInKeyInfo[i] != publicKey[i])
                    return false;
            }

            return true;
        }
    }
}
