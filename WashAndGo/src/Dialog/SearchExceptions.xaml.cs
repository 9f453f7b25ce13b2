/*
 * Lets the user edit a list of text entries kept in Settings.SearchExceptions, each with a check
 * box. The list is read from Settings when the window loads. The select-all box and the add button
 * change it in place, and it is written back to Settings when the window closes, so every close
 * stores the edits. SearchException is the item type: its text and checked flag, a default set
 * built from a pipe-separated string, equality by text, and XML conversion through
 * SerializationHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WashAndGo.Dialog
{
    public partial class SearchExceptions : Window
    {
        /// <summary>
        /// Working list shared by all handlers; it is null until Window_Loaded runs, so the
        /// select-all and add handlers depend on the window having loaded first.
        /// </summary>
        List<SearchException> m_items;

        public SearchExceptions()
        {
            InitializeComponent();
            // The labels are re-read on every language change, so an open dialog follows a switch.
            // The handler is removed on close, so the static event does not keep a closed window alive.
            EventHandler langHandler = new EventHandler(delegate(object e, EventArgs o) { setLang(); });
            Settings.LanguageChanged += langHandler;
            Closed += delegate(object e, EventArgs o) { Settings.LanguageChanged -= langHandler; };
            // Fills the labels once at construction; later changes come through the
            // LanguageChanged handler above.
            setLang();
        }

        /// <summary>
        /// Any failure while reading entries is swallowed, leaving the labels already set, or the
        /// XAML defaults, in place.
        /// </summary>
        private void setLang()
        {
            try
            {
                this.Title = Settings.Language.GetEntry("dlg.searchexc.title");
                m_info.Text = Settings.Language.GetEntry("dlg.searchexc.info");
                m_selectAllText.Text = Settings.Language.GetEntry("dlg.searchexc.select.all");
                m_addText.Text = Settings.Language.GetEntry("dlg.searchexc.add.text");
                m_addButtonText.Text = Settings.Language.GetEntry("dlg.searchexc.add.button.text");
            }
            catch { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // Keeps the list object that Settings returns; the handlers below edit that object,
            // and Window_Closing hands the same object back.
            m_items = Settings.SearchExceptions;
            display();

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sets every item's flag, then rebuilds the rows, since SearchException raises no change
        /// notification and the shown rows would otherwise keep their old state.
        /// </summary>
        private void m_selectAll_Checked(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            foreach (SearchException se in m_items)
            {
                se.IsChecked = true;
            }
            display();

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Mirror of the checked handler: clears every flag, then rebuilds the rows.
        /// </summary>
        private void m_selectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            foreach (SearchException se in m_items)
            {
                se.IsChecked = false;
            }
            display();

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Rebuilds all rows from m_items in list order, so the last row always matches the last
        /// item.
        /// </summary>
        private void display()
        {
            m_listBox.Items.Clear();
            foreach (SearchException se in m_items)
            {
                m_listBox.Items.Add(se);
            }
        }

        private void m_add_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // Empty or whitespace-only text is ignored; other text is taken untrimmed, with no
            // check for an entry that already exists.
            if (!String.IsNullOrWhiteSpace(m_textBox.Text))
            {
                m_items.Add(new SearchException() { Text = m_textBox.Text, IsChecked = true });
                display();
                // The new entry was appended and display adds rows in list order, so the last row
                // is the new one.
                m_listBox.ScrollIntoView(m_listBox.Items[m_listBox.Items.Count - 1]);
            }

            this.Cursor = Cursors.Arrow;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            // Stores the list on every close, with no cancel path; added items and changed flags
            // reach Settings only here.
            Settings.SearchExceptions = m_items;

            this.Cursor = Cursors.Arrow;
        }
    }

    /// <summary>
    /// Equality and hash code use Text alone, so two entries with the same text and different flags
    /// count as equal.
    /// </summary>
    public class SearchException
    {
        public static string SearchExceptions = "StadtCAD|Autodesk|M-DVD.Org|acad|Stampitinstall.log|AstroWorldSuite|Opa15.bak|Opa14.bak|Opa13.bak|Opa9.bak|Opa10.bak|Opa11.bak|Opa12.bak|DATA.BAK|PCDLIB32.DLL|NTMSDATA.BAK|MMVISUAL.INT|MRBSTAT.LOG|WZ.PIF|PX.INI|DYNHOME.DYH|THUMB1.DIB|THUMB2.DIB|PCHEALTH|HPQGENDS.TMP|ROBOEX32.DLL|MSVCP60.DLL|DAO360.DLL|MSOWS407.DLL|HLP95EN.DLL|LFBMP70N.DLL|LFGIF70N.DLL|PCDLIB32.DLL|MFC42.DLL|SYMEVNT1.DLL|S32EVNT1.DLL|CDRAL.DLL|HMPG1R.DLL|MPG1MVX.DLL|NavBrowser.exe|AiODriver|OmniPagePro|ImageStudio|OPA11.BAK|Office\\Data|dao350.dll|patchw32.dll|ct32.dll|incredmail|INDRED~|SELFREG.DLL|Lfcmp70n.dll|Pinnacle|dialogs.~tm|funmapi32.dll|funmap~|digitalimaging|hewlet-packard|FrHlpEn.GID|SymantecShared|AntiVirus|NAVAPW32.exe|settings.bak|MyAuth.dat|common.txt|ltkrn70n.dll|scan.msi|AVEwin32.dll|programme\\ScanSoft|EUROFIBU|WNDTLS32.DLL|SENDTO|autoexec.bat|config.sys|Data.sav|Delphi5.gid|DatCrt.pif|io.sys|msdos.sys|Script.bak|System.bak|System.old|User.old|Win.bak|Win.old|C:\\programme\\DesignPro\\|.part|gdiPlus.dll|MFC71.dll|filerepository|InstalledRepository|Brockhaus|hpqgends.tmp|AutoCAD|web-fotogalerie|gdiplus.dll|mfc71.dll|fspex.exe|VHV Hannover|PhotoshopElements|F-Secure|Roxio|msvcirt.dll|Vodafone|TVChannelList|googlearth.exe.local|kh20|DRVFreqDB4User|myplaces.kml.tmp|Roxio|sonic|sonic shared|dpl100.dll|CGraphics.ini|PRO11.MSI|banking|StarOffice|f-secure internet security|policy.ipf.bak|fspc|ltkrn12n.dll|High Secure Professional|Hewlett-Packard|hpqgnds2.tmp|TVChannelList|Foxmail|mfc70u.dll|msvcp70.dll|msvcr70.dll|mfc71.dll|LTDIS12n.dll|PowerCinema|radiochannellist.tmp|tvchannellist|tvdevicelist.tmp|tvchannellist_epg.tmp|tvchannellist_bvbt.tmp|tvchannellist_dvbs.tmp|tvchannellist_cable.tmp|tvchannellist_antenna.tmp|Kaspersky Lab|PhotoImpact|ATI.ACE|Fritz!Box|mfc71u.dll|Nero|msvcr71.dll|msvcp71.dll|Personal Firewall|Filou-NC.msi|googlearth|at171.dll|exe.local|insider.bak|C:\\programme\\Erinnerung|Upisoft|hispeed security package|McAffee|T-TeleSec Personal Security Service|specialaudio|sambroadcaster|x86_Microsoft.Windows:Networking.RtcRes_6595b64144ccf1df_5.2.2.3_de_78e7f208|BOOTSECT.BAK|washandgo.dat|ntuser.dat|System32\\config|passwd.log|pubpol|policy|NativeImages|.sbd|.msf|Paper Port|PaperPort|ScanSoft|Ahead|Ulead Systems|T-Mobile|Digital Imaging|StarOffice|StarOffice 8|StampIt|WISO|Sparbuch|Digitaler Routenplaner|Lexware|Pinnacle|TempSBE|ootmapi.dll|warkraft|VVW chip|UNICOWS.DLL|Brother|Lenovo|CustomDestinations|AutomaticDestinations|CryptBox|AntiBrowserSpy|GoogleClean|MoneyFox|Sparfuchs|WashAndGo|PCFresh|Picolino|JetDrive|FileWing|UpdateYeti|CleverPrint|CheckDrive|bfalhbls.tmp|chrome-extension|duden|korrektor|LxPseudoModule|.NETFramework|BounceBack|SharedDLLs|Canon|isus|custom.dic";

        public string Text { get; set; }
        public bool IsChecked { get; set; }

        /// <summary>
        /// Splits the default string on '|', skips empty or whitespace-only pieces and checks every
        /// item; for "a||b" the result is two items, a and b, and a text that appears twice yields
        /// two items.
        /// </summary>
        public static List<SearchException> FromStd()
        {
            List<SearchException> list = new List<SearchException>();
            string[] split = SearchExceptions.Split('|');
            foreach (string s in split)
            {
                if (!String.IsNullOrWhiteSpace(s))
                {
                    list.Add(new SearchException { Text = s, IsChecked = true });
                }
            }
            return list;
        }

        /// <summary>
        /// Compares Text case-sensitively; when obj is not a SearchException, Text is compared with
        /// obj itself, so an entry equals a string with the same characters.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SearchException)
                return Text.Equals((obj as SearchException).Text);
            return Text.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }

        public override string ToString()
        {
            return Text.ToString();
        }

        #region Xml
        /// <summary>
        /// The cast expects XML that deserializes to List&lt;SearchException&gt;, as ToXml writes.
        /// </summary>
        public static List<SearchException> FromXml(string xml)
        {
            return (List<SearchException>) SerializationHelper.Deserialize(typeof(List<SearchException>), xml);
        }

        public static string ToXml(List<SearchException> list)
        {
            return SerializationHelper.Serialize(list);
        }
        #endregion
    }
}
