using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using WashAndGo;

namespace WashAndGo.Dialog
{
    /// <summary>
    /// Interaction logic for CleaningRange.xaml
    /// </summary>
    public partial class CleaningRange : Window
    {
        public CleaningRange()
        {
            InitializeComponent();

            System.Threading.ThreadPool.QueueUserWorkItem(e =>
            {
                // Lower priority so the background search competes less with the interface thread.
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;

                var list = Api.Search.GetAllSoftwares("WashAndGo", Log.ErrorHandler);
                m_checkSearchResult.Node = list.ChildNodes.First();
            });

            // Reapply the title on every later language change; the call below sets it once now.
            // The handler is removed on close, so the static event does not keep a closed window alive.
            EventHandler langHandler = (e, o) => setLang();
            Settings.LanguageChanged += langHandler;
            Closed += (e, o) => Settings.LanguageChanged -= langHandler;
            setLang();
        }

        void setLang()
        {
            // Any failure looking up the entry leaves the previous title in place.
            try
            {
                m_checkSearchResult.Title = Settings.Language.GetEntry("dlg.cleanrange.title");
            }
            catch
            {
            }
        }

        private void checkSearchResult1_Done(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
