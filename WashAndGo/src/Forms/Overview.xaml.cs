/*
 * Shows the overview page: localized titles and texts, a live status of the current search, and
 * links to the other views. Texts come from Settings.Language and are reloaded on each language
 * change. Each time the control loads or Cleaner.Main reports a new current search, a fresh
 * SearchHelper is bound to that search and the status control. Buttons only raise events, so the
 * hosting window decides how to switch views.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WashAndGo.Controls;
using GuiUtils;

namespace WashAndGo.Forms
{
	/// <summary>
	/// Interaction logic for Overview.xaml
	/// </summary>
	public partial class Overview : UserControl
	{
		/// <summary>
		/// Replaced on every update, so it always belongs to the latest current search.
		/// </summary>
		private SearchHelper m_searchHelper;

		public event EventHandler SwitchToClean;
		public event EventHandler SwitchToAutoClean;
		public event EventHandler SwitchToBackupCenter;

		public Overview()
		{
			InitializeComponent();

			Cleaner.Main.CurrentSearchChanged += Main_CurrentSearchChanged;

			// Texts are refreshed on every language change, and setLang runs once here so the
			// control starts localized.
			Settings.LanguageChanged += (object e, EventArgs o) => { setLang(); };
			setLang();
		}

		private void setLang()
		{
			try
			{
				// Lookups run in order, so if one throws, every later text keeps its old value.
				m_title.Text =		Settings.Language.GetEntry("dlg.forms.ov.title");
				m_searchButtonText.Text =	Settings.Language.GetEntry("dlg.forms.ov.search.button");
				m_searchTitle.Text =	Settings.Language.GetEntry("dlg.forms.ov.search.title");
				m_searchText.Text =		Settings.Language.GetEntry("dlg.forms.ov.search.text");
				m_autoCleanButtonText.Text =	Settings.Language.GetEntry("dlg.forms.ov.auto.button");
				m_autoCleanTitle.Text =	Settings.Language.GetEntry("dlg.forms.ov.auto.title");
				m_autoCleanText.Text =	Settings.Language.GetEntry("dlg.forms.ov.auto.text");
				m_backupCenterButtonText.Text =	Settings.Language.GetEntry("dlg.forms.ov.backupcenter.button");
				m_backupCenterTitle.Text =	Settings.Language.GetEntry("dlg.forms.ov.backupcenter.title");
				m_backupCenterText.Text =	Settings.Language.GetEntry("dlg.forms.ov.backupcenter.text");

				m_searchStatus.TitleNormal = Settings.Language.GetEntry("dlg.forms.ov.search.status.title");
				m_searchStatus.TitleWait = Settings.Language.GetEntry("dlg.forms.ov.search.status.title.wait");

				m_openSearch.Text = Settings.Language.GetEntry("dlg.forms.ov.open.search");
			}
			catch {}
		}

		void Main_CurrentSearchChanged(object sender, EventArgs e)
		{
			update();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			update();
		}

		private void update()
		{
			try
			{
				// Only InvalidOperationException is caught and logged; any other exception reaches
				// the caller.
				m_searchStatus.Clear();
				m_searchHelper = new SearchHelper(Cleaner.Main.CurrentSearch, m_searchStatus);
			}
			catch (InvalidOperationException e)
			{
				Log.ErrorHandler.LogException(e);
			}
		}

		private void m_cleanButton_Click(object sender, RoutedEventArgs e)
		{
			// Raised with null EventArgs, and nothing happens if no host has subscribed.
			if (SwitchToClean != null)
				SwitchToClean(this, null);
		}

		private void m_autoCleanButton_Click(object sender, RoutedEventArgs e)
		{
			if (SwitchToAutoClean != null)
				SwitchToAutoClean(this, null);
		}

		private void m_backupCenterButton_Click(object sender, RoutedEventArgs e)
		{
			if (SwitchToBackupCenter != null)
				SwitchToBackupCenter(this, null);
		}

		private void m_openSearch_Click(object sender, MouseButtonEventArgs e)
		{
			// The open-search link leads to the same view as the clean button.
			if (SwitchToClean != null)
				SwitchToClean(this, null);
		}
	}
}
