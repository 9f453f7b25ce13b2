/*
 * Lets the user choose whether browsers, e-mail programs and Office files should be cleaned, and
 * on save writes these choices into the application dictionary built from Search. Each check box
 * maps to a fixed set of numeric application ids, and every id in a set gets IgnoredByCleaner set
 * to the opposite of its box. The three properties can also be read by the caller after the dialog
 * closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WashAndGo.Api;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaktionslogik für InitQuestions.xaml
    /// </summary>
    public partial class InitQuestions : Window
    {
        /// <summary>
        /// These read the boxes through Nullable.Value, so each box must hold true or false; a null
        /// (indeterminate) state would throw InvalidOperationException.
        /// </summary>
        public bool CleanBrowsers { get { return m_browserCheckBox.IsChecked.Value; } }
        public bool CleanEmails { get { return m_mailCheckBox.IsChecked.Value; } }
        public bool CleanOfficeFiles { get { return m_officeCheckBox.IsChecked.Value; } }

        #region ctor
        /// <summary>
        /// Konstruktor der Klasse <see cref="InitQuestions"/>
        /// </summary>
        public InitQuestions()
        {
            InitializeComponent();
            // Keeps the texts in step with later language switches; the direct call fills them
            // now.
            Settings.LanguageChanged += (e, o) => setLang();
            setLang();
        }
        #endregion

        private void setLang()
        {
            try
            {
                m_title.Text = Settings.Language.GetEntry("dlg.inti.title");
                m_browserTitle.Text = Settings.Language.GetEntry("dlg.inti.browser.title");
                m_browserText.Text = Settings.Language.GetEntry("dlg.inti.browser.text");
                m_officeTitle.Text = Settings.Language.GetEntry("dlg.init.office.title");
                m_officeText.Text = Settings.Language.GetEntry("dlg.init.office.text");
                m_emailTitle.Text = Settings.Language.GetEntry("dlg.inti.email.title");
                m_emailText.Text = Settings.Language.GetEntry("dlg.inti.email.text");
                m_saveText.Text = Settings.Language.GetEntry("dlg.inti.save.text");
            }
            catch { }
        }

        #region events
        private void m_save_Click(object sender, RoutedEventArgs e)
        {
            // Builds a lookup of all known applications keyed by their long id. The indexer calls
            // below throw KeyNotFoundException if any listed id is absent, and in that case
            // DialogResult is never set.
            Dictionary<long, WashAndGo.Api.Results.ResultTree.IResultTreeNode> dic = Search.GetAllApplicationsInDictionary(Search.GetAllSoftwares("WashAndGo", Log.ErrorHandler));
            #region browser
            // Thirteen browser entries follow. A checked box gives IgnoredByCleaner false, so the
            // entry is cleaned, while an unchecked box marks it as ignored.
            dic[634249845949564409].IgnoredByCleaner = !CleanBrowsers;
            dic[634249845853038889].IgnoredByCleaner = !CleanBrowsers;
            dic[634249845866019631].IgnoredByCleaner = !CleanBrowsers;
            dic[634249845866319648].IgnoredByCleaner = !CleanBrowsers;
            dic[634249845746782811].IgnoredByCleaner = !CleanBrowsers;
            dic[634256795788775367].IgnoredByCleaner = !CleanBrowsers;
            dic[634249845749782983].IgnoredByCleaner = !CleanBrowsers;
            dic[634255087598004569].IgnoredByCleaner = !CleanBrowsers;
            dic[634308782128499830].IgnoredByCleaner = !CleanBrowsers;
            dic[634256937763345848].IgnoredByCleaner = !CleanBrowsers;
            dic[634330213872374807].IgnoredByCleaner = !CleanBrowsers;
            dic[634310473115455546].IgnoredByCleaner = !CleanBrowsers;
            dic[634249845749082943].IgnoredByCleaner = !CleanBrowsers;
            #endregion
            #region email
            // Seven e-mail entries share the e-mail box.
            dic[634363078405244768].IgnoredByCleaner = !CleanEmails;
            dic[634363079210590831].IgnoredByCleaner = !CleanEmails;
            dic[634363078607486336].IgnoredByCleaner = !CleanEmails;
            dic[634383762309617317].IgnoredByCleaner = !CleanEmails;
            dic[634363078823568695].IgnoredByCleaner = !CleanEmails;
            dic[634363079575101680].IgnoredByCleaner = !CleanEmails;
            dic[634363072548889804].IgnoredByCleaner = !CleanEmails;
            #endregion
            #region Office
            // Only one entry is tied to the Office box.
            dic[634263710574893307].IgnoredByCleaner = !CleanOfficeFiles;
            #endregion
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
        #endregion
    }
}
