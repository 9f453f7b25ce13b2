/*
 * Trial gate for the running version. Check looks for a per-version install timestamp under the
 * local machine's wgo registry key. On first run it writes one; otherwise it shows this window
 * with the days left of a 30-day trial or an expiry text. The window itself offers a buy link or
 * just closing.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace WashAndGo.Dialog
{
    public partial class BuyForm : Window
    {
        public BuyForm()
        {
            InitializeComponent();
            m_yes.Title = Settings.Language.GetEntry("dlg.buy.info.yes.title");
            m_yes.Info = Settings.Language.GetEntry("dlg.buy.info.yes.info");
            m_no.Title = Settings.Language.GetEntry("dlg.buy.info.no");
        }

        private void m_yes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string link = Settings.Language.GetEntry("dlg.buy.link");
            GuiUtils.Helper.CreateProcess(link);
            Close();
        }

        private void m_no_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private static string installValueName()
        {
            return string.Format("install_{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", "_"));
        }

        public static void SetKey()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\wgo");
            // Stores the current time as ticks, which GetInstallDateTime parses back from the
            // value's text.
            key.SetValue(installValueName(), DateTime.Now.Ticks);
            key.Close();
        }

        public static bool Exsits()
        {
            bool exists = false;
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\wgo");
            if (key != null)
            {
                string name = installValueName();
                foreach (string valueName in key.GetValueNames())
                {
                    if (valueName == name)
                    {
                        exists = true;
                    }
                }
                key.Close();
            }
            return exists;
        }

        public static DateTime GetInstallDateTime()
        {
            // Used when the key or value is missing or its text is not a number; a 1970 start
            // makes Check treat the trial as over.
            DateTime installed = new DateTime(1970, 1, 1);
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\wgo");
            if (key != null)
            {
                try
                {
                    installed = new DateTime(long.Parse(key.GetValue(installValueName()).ToString()));
                }
                catch
                {
                }
                key.Close();
            }
            return installed;
        }

        public static bool Check()
        {
            if (Exsits())
            {
                DateTime installed = GetInstallDateTime();
                // Days counts whole days only: installed 10 days and 5 hours ago gives 30 - 10 =
                // 20 days left. From day 30 on the result is 0 or less, and Check shows the expiry
                // text and returns false.
                int daysLeft = 30 - (DateTime.Now - installed).Days;
                BuyForm form = new BuyForm();
                if (daysLeft > 0)
                {
                    form.m_infoText.Text = string.Format(Settings.Language.GetEntry("dlg.buy.info.1"), daysLeft);
                    form.ShowDialog();
                    return true;
                }
                form.m_infoText.Text = Settings.Language.GetEntry("dlg.buy.info.2");
                form.ShowDialog();
                return false;
            }
            // First run for this version: the timestamp is written and true is returned without
            // showing the window.
            SetKey();
            return true;
        }
    }
}
