/*
 * Implements a WPF settings page whose controls read from and write back to the static
 * WashAndGo.Settings object. The constructor fills the language list once and subscribes to
 * LanguageChanged. Each language change runs setLang, which relabels every text, rebuilds the
 * option combo boxes from localized entries and then calls Update to reselect each box from
 * Settings. Selection, check and click handlers write a user's change straight back into Settings.
 * Several mappings depend on list order: combo index to enum value for delete methods and
 * protocols, and index plus one for backup weeks.
 */
namespace WashAndGo.Forms
{
	using GuiUtils;
	using log4net;
	using Shredder;
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Markup;
	using WashAndGo.Controls;
	using WashAndGo.Dialog;

	/// <summary>
	/// Interaction logic for Settings.xaml
	/// </summary>
	public partial class SettingsPage : UserControl
	{
		/// <summary>
		/// Builds the XAML controls, lists every available language and applies the current
		/// language. setLang runs again on each later LanguageChanged event.
		/// </summary>
		public SettingsPage()
		{
			this.InitializeComponent();

			// Each language is wrapped in a ComboBoxItem whose Content is the LanguageInfo itself.
			// setLanguage and m_language_SelectionChanged read that Content back. This list is
			// filled only here, not in setLang.
			foreach (AbFlexTrans.LanguageInfo li in WashAndGo.Settings.GetLanguages())
				this.m_language.Items.Add(new ComboBoxItem() { Content = li });

			WashAndGo.Settings.LanguageChanged += delegate(object sender, EventArgs args)
			{
				this.setLang();
			};

			// The first call labels the page before any language change has happened.
			this.setLang();
		}

		/// <summary>
		/// Sets every label from the current language's entries, then rebuilds the option lists.
		/// The lists hold localized strings, so they must be refilled whenever the language
		/// changes. Update then restores each box's selection from Settings, because clearing a box
		/// drops its selection. The empty catch swallows any exception, so a failing lookup leaves
		/// the remaining labels and lists as they were.
		/// </summary>
		private void setLang()
		{
			try
			{
				this.m_title.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.title");
				this.m_cleanSelectionTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.cleanselection.title");
				this.m_cleanSelectionText.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.cleanselection.text");

				this.m_cleanSelectionLink.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.cleanselection.link");

				this.m_searchExceptionTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.searchexception.title");
				this.m_searchExceptionText.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.searchexception.text");
				this.m_searchExceptionLink.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.searchexception.link");

				this.m_deleteMethodeTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.deletemethode.title");
				this.m_deleteMethodeText.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.deletemethode.text");

				this.m_backupsTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backups.title");
				this.m_backupsInfo.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backups.info");
				this.m_createBackupsText.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.create.backups");

				this.m_backupTimeText.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backup.time");
				this.m_backupSizeText.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backup.size");

				this.m_backupPasswordCreate.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backup.create.pw");
				this.m_backupPasswordChange.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backup.edit.pw");
				this.m_backupPasswordDelete.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backup.delete.pw");

				this.m_setBackupFolder.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.backup.setbackupfolder");

				this.m_passwordTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.password.title");
				this.m_passwordInfo.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.password.info");

				this.m_passwordCreate.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.password.create");
				this.m_passwordChange.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.password.edit");
				this.m_passwordDelete.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.password.delete");

				this.m_languageText.Text = WashAndGo.Settings.Language.GetEntry("forms.settings.lang");

				this.m_browserTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.browser.title");
				this.m_emlTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.eml.title");

				this.m_protocolsTitle.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.protocols.title");

				// One shared entry labels both "show dialog" check boxes.
				this.m_showEmlDialogText.Text = this.m_showBrowserDialogText.Text = WashAndGo.Settings.Language.GetEntry("forms.settings.show.browsers.dlg");

				this.m_logs.Text = WashAndGo.Settings.Language.GetEntry("forms.settings.logs");

				this.m_updateCheckCheckBoxText.Text = WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.update.check");

				//Löschmethoden
				this.m_deleteMethodeComboBox.Items.Clear();
				// Item order defines the mapping to Shredder.Shredder.DeleteMethods: index i
				// stands for enum value i + 1. For example, index 0 (the fast entry) is value 1,
				// and index 7 (the normal entry) is value 8. Inserting or reordering entries
				// shifts every stored method.
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.fast.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.fast.text") });
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.gost.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.gost.text") });
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.dode.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.dode.text") });
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.bruce.schneider.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.bruce.schneider.text") });
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.vsitr.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.vsitr.text") });
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.dodece.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.dodece.text") });
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.peter.gutmann.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.peter.gutmann.text") });
				this.m_deleteMethodeComboBox.Items.Add(new DeleteMethodesItem() { Title = WashAndGo.Settings.Language.GetEntry("deleteMethode.normal.title"), Text = WashAndGo.Settings.Language.GetEntry("deleteMethode.normal.text") });

				//Backup dateien löschen nach..
				this.m_saveBackupsFor.Items.Clear();
				// Four entries, so SaveBackups ranges over 1..4, each stored as its index plus
				// one.
				this.m_saveBackupsFor.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.weeks.1"));
				this.m_saveBackupsFor.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.weeks.2"));
				this.m_saveBackupsFor.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.weeks.3"));
				this.m_saveBackupsFor.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.weeks.4"));

				//Backup dateien größer als
				this.m_maxFileSize.Items.Clear();
				// Six entries, index 0..5. The index is stored unchanged as MaxFileSizeInGB.
				this.m_maxFileSize.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.file.size.0"));
				this.m_maxFileSize.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.file.size.1"));
				this.m_maxFileSize.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.file.size.2"));
				this.m_maxFileSize.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.file.size.3"));
				this.m_maxFileSize.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.file.size.4"));
				this.m_maxFileSize.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.file.size.5"));

				//Browser Actions
				this.m_browserAction.Items.Clear();
				// Update selects by (int)BrowserAction. Here ignore is index 0 and close is index
				// 1.
				this.m_browserAction.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.browser.ignore"));
				this.m_browserAction.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.browser.close"));

				//Eml Actions
				this.m_emlAction.Items.Clear();
				this.m_emlAction.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.eml.ignore"));
				this.m_emlAction.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.eml.close"));

				/* Protocol Actions */
				this.m_protocolsAction.Items.Clear();
				// Order must match the numeric values of Api.ProtocolsType, because Update selects
				// by the enum's int value and m_protocolsAction_SelectionChanged switches on the
				// index.
				this.m_protocolsAction.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.washandgo.pdf"));
				this.m_protocolsAction.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.washandgo.text"));
				this.m_protocolsAction.Items.Add(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.washandgo.noprotocol"));

				// Runs after the lists are refilled; selecting before the refill would index an
				// empty list.
				this.Update();
			}
			catch { }
		}

		/// <summary>
		/// Opens the search exceptions dialog modally. Nothing is refreshed on this page after it
		/// closes.
		/// </summary>
		private void m_searchExceptionLink_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			WashAndGo.Dialog.SearchExceptions se = new WashAndGo.Dialog.SearchExceptions();
			se.ShowDialog();
		}

		/// <summary>
		/// Pushes the stored Settings values into the controls. Enum-backed selections use the same
		/// index arithmetic as the matching handlers: DeleteMethod 3 selects index 2, and
		/// SaveBackups 2 selects index 1. Setting these values can raise the SelectionChanged and
		/// Checked handlers, which write the same values back into Settings.
		/// </summary>
		private void Update()
		{
			//Löschmethode
			this.m_deleteMethodeComboBox.SelectedIndex = (int)WashAndGo.Settings.DeleteMethod - 1;

			// A change here fires m_useBackups_Checked or Unchecked, which also enables or
			// disables the backup controls.
			this.m_useBackups.IsChecked = WashAndGo.Settings.UseBackups;
			this.m_saveBackupsFor.SelectedIndex = WashAndGo.Settings.SaveBackups - 1;
			this.m_maxFileSize.SelectedIndex = WashAndGo.Settings.MaxFileSizeInGB;

			this.m_browserAction.SelectedIndex = (int)WashAndGo.Settings.BrowserAction;
			this.m_protocolsAction.SelectedIndex = (int)WashAndGo.Settings.ProtocolsType;
			this.m_emlAction.SelectedIndex = (int)WashAndGo.Settings.EmailClientAction;

			this.m_showBrowserDialog.IsChecked = WashAndGo.Settings.ShowBrowserActionDialog;
			this.m_showEmlDialog.IsChecked = WashAndGo.Settings.ShowEmailClientActionDialog;

			this.m_updateCheckCheckBox.IsChecked = WashAndGo.Settings.CheckForUpdates;

			// Both password areas are re-evaluated here because Update also runs on load and after
			// a language change.
			this.checkPassword();
			this.checkBackupPassword();

			this.setLanguage();
		}

		/// <summary>
		/// Refreshes the controls each time the page is loaded, picking up Settings changes made
		/// elsewhere.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.Update();
		}

		#region Password

		/// <summary>
		/// Exactly one of the two panels is visible: the edit/delete panel when a password exists,
		/// otherwise the create panel.
		/// </summary>
		private void checkPassword()
		{
			if (WashAndGo.Settings.HasPassword)
			{
				this.m_passwordEdit.Visibility = Visibility.Visible;
				this.m_passwordNew.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.m_passwordEdit.Visibility = Visibility.Collapsed;
				this.m_passwordNew.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Same switch as checkPassword, driven by HasBackupPassword.
		/// </summary>
		private void checkBackupPassword()
		{
			if (WashAndGo.Settings.HasBackupPassword)
			{
				this.m_backupPasswordEdit.Visibility = Visibility.Visible;
				this.m_backupPasswordNew.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.m_backupPasswordEdit.Visibility = Visibility.Collapsed;
				this.m_backupPasswordNew.Visibility = Visibility.Visible;
			}
		}

		#endregion

		/// <summary>
		/// Clearing the list in setLang leaves SelectedIndex at -1. The guard keeps that from
		/// writing enum value 0 into Settings.
		/// </summary>
		private void m_deleteMethodeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.m_deleteMethodeComboBox.SelectedIndex != -1)
			{
				// Index plus one inverts Update's minus one; index 4 stores enum value 5.
				WashAndGo.Settings.DeleteMethod = (global::Shredder.Shredder.DeleteMethods)(this.m_deleteMethodeComboBox.SelectedIndex + 1);
			}
		}

		/// <summary>
		/// Turning backups on stores the flag and enables the retention, size and backup-password
		/// controls.
		/// </summary>
		private void m_useBackups_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			WashAndGo.Settings.UseBackups = true;

			this.m_saveBackupsFor.IsEnabled = true;
			this.m_maxFileSize.IsEnabled = true;

			this.m_backupPasswordChange.IsEnabled = true;
			this.m_backupPasswordCreate.IsEnabled = true;
			this.m_backupPasswordDelete.IsEnabled = true;
		}

		/// <summary>
		/// Mirror of m_useBackups_Checked: stores false and disables the same five controls.
		/// </summary>
		private void m_useBackups_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			WashAndGo.Settings.UseBackups = false;

			this.m_saveBackupsFor.IsEnabled = false;
			this.m_maxFileSize.IsEnabled = false;

			this.m_backupPasswordChange.IsEnabled = false;
			this.m_backupPasswordCreate.IsEnabled = false;
			this.m_backupPasswordDelete.IsEnabled = false;
		}

		/// <summary>
		/// Selects the entry whose text matches the current language's ToString. The loop does not
		/// stop at a match, so the last matching entry wins. No selection change happens when
		/// nothing matches.
		/// </summary>
		private void setLanguage()
		{
			for (int i = 0; i < this.m_language.Items.Count; i++)
			{
				if (((this.m_language.Items[i] as ComboBoxItem)).Content.ToString() == WashAndGo.Settings.Language.ToString())
				{
					this.m_language.SelectedIndex = i;
				}
			}
		}

		/// <summary>
		/// The -1 guard skips the cleared state during setLang. Index 0..3 is stored as 1..4 weeks.
		/// </summary>
		private void m_saveBackupsFor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.m_saveBackupsFor.SelectedIndex != -1)
			{
				WashAndGo.Settings.SaveBackups = this.m_saveBackupsFor.SelectedIndex + 1;
			}
		}

		/// <summary>
		/// Stores the index directly, so the first entry saves 0.
		/// </summary>
		private void m_maxFileSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.m_maxFileSize.SelectedIndex != -1)
			{
				WashAndGo.Settings.MaxFileSizeInGB = this.m_maxFileSize.SelectedIndex;
			}
		}

		/// <summary>
		/// SetPassword returning true means a password was stored. Only then are the panels
		/// switched to the edit view.
		/// </summary>
		private void m_passwordCreate_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (CreatePassword.SetPassword())
			{
				this.checkPassword();
			}
		}

		/// <summary>
		/// Changing uses the same dialog as creating; the panels are refreshed only on success.
		/// </summary>
		private void m_passwordChange_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (CreatePassword.SetPassword())
			{
				this.checkPassword();
			}
		}

		/// <summary>
		/// Only after AskForPassword succeeds is the password cleared to an empty string. The
		/// panels are then re-evaluated from HasPassword.
		/// </summary>
		private void m_passwordDelete_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (EnterPassword.AskForPassword())
			{
				WashAndGo.Settings.Password = string.Empty;
				this.checkPassword();
			}
		}

		/// <summary>
		/// Opens the cleaning range dialog modally.
		/// </summary>
		private void m_cleanSelectionLink_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CleaningRange d = new CleaningRange();
			d.ShowDialog();
		}

		/// <summary>
		/// On success the backup password panels are refreshed through checkBackupPassword.
		/// </summary>
		private void m_backupPasswordCreate_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (CreateBackupPassword.SetPassword())
			{
				this.checkBackupPassword();
			}
		}

		private void m_backupPasswordChange_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (CreateBackupPassword.SetPassword())
			{
				this.checkBackupPassword();
			}
		}

		/// <summary>
		/// Unlike m_passwordDelete_Click, the stored backup password is passed to AskForPassword.
		/// On success it is cleared and the panels are refreshed.
		/// </summary>
		private void m_backupPasswordDelete_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (EnterPassword.AskForPassword(WashAndGo.Settings.BackupPassword))
			{
				WashAndGo.Settings.BackupPassword = string.Empty;
				this.checkBackupPassword();
			}
		}

		/// <summary>
		/// Builds the log folder path under the roaming application data folder and hands it to
		/// Helper.CreateProcess.
		/// </summary>
		private void m_logs_Click(object sender, MouseButtonEventArgs e)
		{
			string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

			if (!dir.EndsWith(@"/"))
				dir = dir.Insert(dir.Length, @"\");

			dir = dir.Insert(dir.Length, @"Obrotia\WashAndGo\log\");

			Helper.CreateProcess(dir);
		}

		private void m_showBrowserDialog_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			WashAndGo.Settings.ShowBrowserActionDialog = true;
		}

		private void m_showBrowserDialog_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			WashAndGo.Settings.ShowBrowserActionDialog = false;
		}

		/// <summary>
		/// Stores the chosen LanguageInfo from the item's Content. Assigning Settings.Language is
		/// what the constructor's LanguageChanged subscription reacts to.
		/// </summary>
		private void m_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			WashAndGo.Settings.Language = (this.m_language.Items[this.m_language.SelectedIndex] as ComboBoxItem).Content as AbFlexTrans.LanguageInfo;

		}

		/// <summary>
		/// The dialog starts at the current backup folder. Only an OK result stores the new path;
		/// cancelling keeps the old one.
		/// </summary>
		private void m_setBackupFolder_Click(object sender, MouseButtonEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
			fbd.SelectedPath = WashAndGo.Settings.BackupFolder;

			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				WashAndGo.Settings.BackupFolder = fbd.SelectedPath;
			}
		}

		/// <summary>
		/// Maps the newly selected text back to an action by comparing it with the current
		/// language's entries. Because setLang fills the list from those same entries, the texts
		/// match. Items removed by Clear are not in AddedItems and so store nothing.
		/// </summary>
		private void m_browserAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (var o in e.AddedItems)
			{
				var s = o as string;

				if (!String.IsNullOrEmpty(s))
				{
					if (s.Equals(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.browser.ignore")))
						WashAndGo.Settings.BrowserAction = CloseBrowser.Actions.IgnoreBrowser;

					if (s.Equals(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.browser.close")))
						WashAndGo.Settings.BrowserAction = CloseBrowser.Actions.CloseBrowser;

					if (s.Equals(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.washandgo.close")))
						WashAndGo.Settings.BrowserAction = CloseBrowser.Actions.CloseWashAndGo;
				}
			}
		}

		/// <summary>
		/// Stores whether the email client action dialog should be shown.
		/// </summary>
		private void m_showEmlDialog_Checked(object sender, RoutedEventArgs e)
		{
			WashAndGo.Settings.ShowEmailClientActionDialog = true;
		}

		private void m_showEmlDialog_Unchecked(object sender, RoutedEventArgs e)
		{
			WashAndGo.Settings.ShowEmailClientActionDialog = false;
		}

		/// <summary>
		/// Same text-matching scheme as m_browserAction_SelectionChanged, producing
		/// CloseEmailClient.Actions values.
		/// </summary>
		private void m_emlAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (var o in e.AddedItems)
			{
				var s = o as string;

				if (!String.IsNullOrEmpty(s))
				{
					if (s.Equals(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.eml.ignore")))
						WashAndGo.Settings.EmailClientAction = CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT;

					if (s.Equals(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.eml.close")))
						WashAndGo.Settings.EmailClientAction = CloseEmailClient.Actions.CLOSE_EMAIL_CLIENT;

					if (s.Equals(WashAndGo.Settings.Language.GetEntry("dlg.forms.settings.washandgo.close")))
						WashAndGo.Settings.EmailClientAction = CloseEmailClient.Actions.CLOSE_WASH_AND_GO;
				}
			}
		}

		/// <summary>
		/// Maps the index onto ProtocolsType by the enum's numeric values. SelectedIndex -1, such
		/// as after Clear in setLang, reaches the default case and leaves Settings unchanged.
		/// </summary>
		private void m_protocolsAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			switch (this.m_protocolsAction.SelectedIndex)
			{
				case (int)WashAndGo.Api.ProtocolsType.PDF_Protocol:
					WashAndGo.Settings.ProtocolsType = WashAndGo.Api.ProtocolsType.PDF_Protocol;
					break;

				case (int)WashAndGo.Api.ProtocolsType.Text_Protocol:
					WashAndGo.Settings.ProtocolsType = WashAndGo.Api.ProtocolsType.Text_Protocol;
					break;

				case (int)WashAndGo.Api.ProtocolsType.No_Protocol:
					WashAndGo.Settings.ProtocolsType = WashAndGo.Api.ProtocolsType.No_Protocol;
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Stores the update check flag; the unchecked handler below stores false.
		/// </summary>
		private void m_updateCheckCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			WashAndGo.Settings.CheckForUpdates = true;
		}

		private void m_updateCheckCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			WashAndGo.Settings.CheckForUpdates = false;
		}
	}
}
