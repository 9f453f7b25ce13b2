/*
 * Runs the main window, which connects the side menu to a fixed set of page controls, owns the
 * tray icon and decides at load time whether to start visible, hidden in the tray, or closed. The
 * constructor publishes the instance through the static Handle and picks menu items by their
 * position among the menu's children. Window_Loaded runs the licence checks, reads the -force and
 * -background switches, asks for the password, may start a search on
 * Forms.Cleaner.Main.CurrentSearch and starts the update loop. OnClosing and the tray click
 * handler together hide the window to the tray and bring it back; m_close tells a real close from
 * hiding when auto cleaning runs in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using GuiUtils;
using System.Threading;
using ChuckCore;
using WashAndGo.Dialog;
using WashAndGo.Api.Results.ResultTree;
using AbWpfRegistration;
using System.Diagnostics;
using System.Windows.Interop;
using System.IO;
using WashAndGo.Properties;
using System.Windows.Forms;

namespace WashAndGo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set by the constructor to the instance being built; the static FormSwitcher and
		/// CheckForRunningEmailClients read through it, so they need a constructed MainWindow.
		/// </summary>
		public static MainWindow Handle
		{
			get;
			set;
		}

		public static FormSwitcher FormSwitcher
		{
			get
			{
				return Handle.m_formSwitcher;
			}
		}

		/// <summary>
		/// Each page is created once together with the window and reused on every menu switch, so a
		/// page keeps its state between visits.
		/// </summary>
		private Forms.Overview m_overview = new Forms.Overview();
		private Forms.Automation m_automation = new Forms.Automation();
		private Forms.Backupcenter m_backupCenter = new Forms.Backupcenter();
		private Forms.Cleaning m_cleaning = new Forms.Cleaning();
		private Forms.Tools m_tools = new Forms.Tools();
		private Forms.SettingsPage m_settings = new Forms.SettingsPage();

		/// <summary>
		/// True when closing must really close instead of hiding to the tray in background mode;
		/// set by the tray close item and by the failed checks in Window_Loaded, read by OnClosing
		/// and Window_Loaded.
		/// </summary>
		private bool m_close;

		private GuiUtils.SideMenu.Item m_overviewMenuItem;
		private GuiUtils.SideMenu.Item m_cleaningMenuItem;
		private GuiUtils.SideMenu.Item m_automationMenuItem;
		private GuiUtils.SideMenu.Item m_backupcenterMenuItem;
		private GuiUtils.SideMenu.Item m_toolsMenuItem;
		private GuiUtils.SideMenu.Item m_settingsMenuItem;
		private GuiUtils.SideMenu.Item m_documentationMenuItem;
		private GuiUtils.SideMenu.Item m_contactItem;

		/// <summary>
		/// This text is replaced by setLang with the localized entry.
		/// </summary>
		System.Windows.Forms.MenuItem m_menuClose = new System.Windows.Forms.MenuItem() { Text = "Schließen" };

		public MainWindow()
		{
			Handle = this;

			InitializeComponent();

			this.Title = App.APPLICATION_NAME;

			// Items are taken by position in m_menu.Children: index 7 is skipped and the contact
			// item is index 8, so reordering the XAML children changes which item each field
			// holds, and a child of another type gives null through the as cast.
			m_overviewMenuItem = m_menu.Children[0] as GuiUtils.SideMenu.Item;
			m_cleaningMenuItem = m_menu.Children[1] as GuiUtils.SideMenu.Item;
			m_automationMenuItem = m_menu.Children[2] as GuiUtils.SideMenu.Item;
			m_backupcenterMenuItem = m_menu.Children[3] as GuiUtils.SideMenu.Item;
			m_toolsMenuItem = m_menu.Children[4] as GuiUtils.SideMenu.Item;
			m_settingsMenuItem = m_menu.Children[5] as GuiUtils.SideMenu.Item;
			m_documentationMenuItem = m_menu.Children[6] as GuiUtils.SideMenu.Item;
			m_contactItem = m_menu.Children[8] as GuiUtils.SideMenu.Item;

			// The overview page raises these events to request a page change, which goes through
			// the same menu selection as the GoTo methods.
			m_overview.SwitchToClean += delegate(object e, EventArgs o) { GoToCleaning(); };
			m_overview.SwitchToBackupCenter += delegate(object e, EventArgs o) { GoToBackupCenter(); };
			m_overview.SwitchToAutoClean += delegate(object e, EventArgs o) { GoToAutomation(); };

			GoToOverview();

			App.TrayIcon = new NotifyIcon();
			App.TrayIcon.Text = "WashAndGo";
			// The icon file name is appended directly to App.GetAppPath(), so that path has to end
			// with a separator.
			App.TrayIcon.Icon = new System.Drawing.Icon(App.GetAppPath() +  "icon.ico");

			// A click on the icon and a click on its balloon tip both restore the window.
			App.TrayIcon.Click += new EventHandler(m_trayIcon_Click);
			App.TrayIcon.BalloonTipClicked += new EventHandler(m_trayIcon_Click);

			m_menuClose.Click += delegate(object e, EventArgs o)
			{
				// m_close is set before Close so OnClosing performs a real close instead of hiding
				// to the tray.
				m_close = true;
				this.Close();
			};

			App.TrayIcon.ContextMenu = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] { m_menuClose });


			// On activation both this handler and the OnActivated override run.
			Activated += new EventHandler(MainWindow_Activated);
			Settings.LanguageChanged += delegate(object e, EventArgs o) { setLang(); };
			setLang();
		}

		private void setLang()
		{
			// Same pattern as the tools page: any failing lookup is swallowed and later items keep
			// their old text.
			try
			{
				m_menuClose.Text = Settings.Language.GetEntry("traymenu.close");
				
				m_overviewMenuItem.Text = Settings.Language.GetEntry("menu.overview");
				m_cleaningMenuItem.Text = Settings.Language.GetEntry("menu.clean");
				m_automationMenuItem.Text = Settings.Language.GetEntry("menu.automation");
				m_backupcenterMenuItem.Text = Settings.Language.GetEntry("menu.backupcenter");
				m_toolsMenuItem.Text = Settings.Language.GetEntry("menu.helper");
				m_settingsMenuItem.Text = Settings.Language.GetEntry("menu.settings");
				m_documentationMenuItem.Text = Settings.Language.GetEntry("menu.manuel");
				m_contactItem.Text = Settings.Language.GetEntry("contact");
			}
			catch
			{

			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// Every activation grows Width by one device-independent unit, which makes the window
			// lay out again.
			this.Width += 1;
		}

		private void MainWindow_Activated(object sender, EventArgs e)
		{
			// ShowInTaskbar is false only after the window was hidden to the tray; activating it
			// then restores the taskbar entry and makes it visible.
			if (this.ShowInTaskbar == false)
			{
				this.ShowInTaskbar = true;
				this.Visibility = Visibility.Visible;
			}
		}



		private void m_trayIcon_Click(object sender, EventArgs e)
		{
			// Eigentlich muss man das nie deaktiveren!! Siehe Bugs:1862 und 1245!! 

			if (Settings.AutoCleaning != Settings.AutoClean.InBackground)
			{
				try
				{
					if (App.TrayIcon.Visible == true)
					{
						App.TrayIcon.Visible = false;
					}
				}
				catch (Exception)
				{
				}
			}

			try
			{
				// Every application window is handled: non-minimized ones are brought to the
				// foreground, minimized ones are only restored to Normal in this pass.
				foreach (Window item in System.Windows.Application.Current.Windows)
				{
					if (item.WindowState != WindowState.Minimized)
					{
						App.SetForegroundWindow(item);
					}
					else
					{
						item.WindowState = WindowState.Normal;
					}
				}
			}
			catch
			{
				
			}

			// Zeiegt das Hauptfenster wieder an. Falls dieses in den Tray minimiert wurde
			try
			{
				this.Visibility = Visibility.Visible;
			}
			catch (Exception)
			{
			}


			// Runs outside the try blocks, so the taskbar entry is restored even if the steps
			// above threw.
			ShowInTaskbar = true;
		}

		/// <summary>
		/// Each GoTo method changes only the side menu selection; the page itself is shown by the
		/// matching click handler below through FormSwitcher.ShowForm.
		/// </summary>
		public void GoToOverview()
		{
			m_menu.SetSelectedItem(m_overviewMenuItem);
		}

		public void GoToCleaning()
		{
			m_menu.SetSelectedItem(m_cleaningMenuItem);
		}

		public void GoToAutomation()
		{
			m_menu.SetSelectedItem(m_automationMenuItem);
		}

		public void GoToBackupCenter()
		{
			m_menu.SetSelectedItem(m_backupcenterMenuItem);
		}

		public void GoToTools()
		{
			m_menu.SetSelectedItem(m_toolsMenuItem);
		}
		public void GoToSettings()
		{
			m_menu.SetSelectedItem(m_settingsMenuItem);
		}

		public void GoToDocumentation()
		{
			m_menu.SetSelectedItem(m_documentationMenuItem);
		}

		private GuiUtils.SideMenu.Item SelectedMenuItem
		{
			get;
			set;
		}

		private void m_overview_Click(object sender, EventArgs e)
		{
			FormSwitcher.ShowForm(m_overview);
		}

		private void m_automation_Click(object sender, EventArgs e)
		{
			FormSwitcher.ShowForm(m_automation);
		}

		private void m_backup_Click(object sender, EventArgs e)
		{
			FormSwitcher.ShowForm(m_backupCenter);
		}

		private void m_helperTools_Click(object sender, EventArgs e)
		{
			FormSwitcher.ShowForm(m_tools);
		}

		private void m_clean_Click(object sender, EventArgs e)
		{
			FormSwitcher.ShowForm(m_cleaning);
		}

		private void m_settings_Click(object sender, EventArgs e)
		{
			FormSwitcher.ShowForm(m_settings);
		}

		private void m_documentation_Click(object sender, EventArgs e)
		{
			// The folder of the executing assembly's first module gets a trailing backslash unless
			// it is empty or already ends in one, e.g. C:\App becomes C:\App\.
			var modules = System.Reflection.Assembly.GetExecutingAssembly().GetModules();
			string modulepath = System.IO.Path.GetDirectoryName(modules[0].FullyQualifiedName);
			if (modulepath != "" && modulepath[modulepath.Length - 1] != '\\')
			{
				modulepath += '\\';
			}

			// Tries the manual for the current culture first, e.g. culture de gives wgo-de.pdf;
			// when CreateProcess returns null it falls back to wgo-en.pdf.
			if(Helper.CreateProcess(string.Format("{0}wgo-{1}.pdf",modulepath ,Settings.Language.LanguageCultureString)) == null)
			{
				Helper.CreateProcess(string.Format("{0}wgo-en.pdf", modulepath));
			}
		}

		private void m_info_Click(object sender, EventArgs e)
		{

		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Defaults to wsh; the stored override is used only when non-empty, and an exception
			// while reading settings is printed and the default kept.
			string affiliate = "wsh";
			try
			{
				affiliate = string.IsNullOrEmpty(WashAndGo.Properties.Settings.Default.OverrideAffiliate) ? "wsh" : WashAndGo.Properties.Settings.Default.OverrideAffiliate;
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex);
			}

			// Only these two licence types go through the registration dialog.
			if (App.LicenseType == LicenseKeyType.OemIcognito || App.LicenseType == LicenseKeyType.Affiliate)
			{
				if (!AbWpfRegistration.AbWpfRegistration.ShowRegistrationDialogIfNecessary(Settings.Language, Settings.SettingsKeeper, affiliate, "WashAndGo", false, false, null, null))
				{
					// Close does not leave this handler, so the checks below still run. A failed
					// check closes for real, also in background mode, and skips the start below.
					m_close = true;
					Close();
				}
			}


			// BuyForm.Check is evaluated only for Affiliate licences because of the short-circuit;
			// the else-if then skips all startup work if either check set m_close.
			if (App.LicenseType == LicenseKeyType.Affiliate && !Dialog.BuyForm.Check())
			{ 
				m_close = true;
				Close(); 
			}

			else if (!m_close)
			{
				// In background mode the background cleaner starts before the window's visibility
				// is decided.
				if (Settings.AutoCleaning == Settings.AutoClean.InBackground)
				{
					App.BackgroundCleaner.Start();
				}

				Assembly32Or64Checker checker = new Assembly32Or64Checker();
				checker.ReplaceSqliteDllIfNeeded("System.Data.SQLite.DLL",false);
				checker.ReplaceSqliteDllIfNeeded("Sqlite3.dll",false);
				checker.ReplaceSqliteDllIfNeeded("Interop.DSOFile.dll",true); 
				

				var vers = App.GetVersion();
				m_version.Text = string.Format("Build: {0}.{1}", vers.Major, vers.Minor);

				// GetCommandLineArgs includes the executable path, and IndexOf matches whole
				// arguments exactly, so only the literal -force and -background are recognised.
				List<string> args = new List<string>(Environment.GetCommandLineArgs());

				/////////////////////////
				// Programmstart im Hintergrund deaktivieren.
				if (args.IndexOf("-force") != -1 || args.IndexOf("-background") != -1)
				{
					// Either switch starts the window hidden with the tray icon visible and no
					// taskbar entry.
					this.Visibility = Visibility.Collapsed;
					App.TrayIcon.Visible = true;
					ShowInTaskbar = false;
				}
				else
				{
					// Dieser Code IST NICHT unnötig !! Ich muss sowohl das Visible eigenschaft
					// auf falsch setzen und das Tray-Icon manipulieren => Irgendeine stäkere priorität!?
					this.Visibility = Visibility.Visible;
					// Without the switches the tray icon is shown only in background mode.
					if (Settings.AutoCleaning == Settings.AutoClean.InBackground)
					{
						App.TrayIcon.Visible = true;
					}
					else
					{
						App.TrayIcon.Visible = false;
					}
				}

				/////////////////////////
				// Check PW
				if (!Settings.HasPassword || EnterPassword.AskForPassword())
				{
					/////////////////////////
					// weitere (vom Nutzer einstellbare) Ausnahmen hinzufügen
					string[] exceptions = Settings.SearchExceptions.Where(item => item.IsChecked).Select(item => item.Text).ToArray();

					////////////////////////
					// Startet im Hintergrund die Abhandlung
					if (args.IndexOf("-background") != -1)
					{
						// With -background only the exceptions are stored; no search is started
						// here.
						Forms.Cleaner.Main.CurrentSearch.SearchExceptions = exceptions;
					}
					else
					{

						/////////////////////////
						// Erzwingt den Programmstart ohne auf den Nutzer zu achten (z.B. Update-Beendigung)
						if (args.IndexOf("-force") != -1 && (Settings.AutoCleaningForce || System.Windows.MessageBox.Show(Settings.Language.GetEntry("msg.start.autoclean"), Settings.Language.GetEntry("msgtitle.start.clean"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
						{
							// Ein automatische Reiningung nur einmal am Tag ausführen
							if (Settings.AutoCleaning == Settings.AutoClean.OnIdle)
							{
								// Gleichheit ermitteln
								DateTime cur = DateTime.Now;
								// Only calendar dates are compared, e.g. a last run yesterday at
								// 23:50 and now 00:05 counts as a new day.
								if(cur.Date != Settings.IdleCleanDate.Date)
								{
									// The date is saved before the search starts, so a second
									// forced start on the same day goes to the close branch.
									Settings.IdleCleanDate = DateTime.Now;


									Forms.Cleaner.Main.CurrentSearch.SearchExceptions = exceptions;
									// Forced starts run with Force true; startup cleaning below
									// uses false.
									Forms.Cleaner.Main.Force = true;
									Forms.Cleaner.Main.CurrentSearch.ScanRegistry = Settings.ScanRegistry;
									Forms.Cleaner.Main.CurrentSearch.Start(ThreadPriority.BelowNormal);
								}
								else
								{
									// In background mode m_close is still false here, so OnClosing
									// hides the window to the tray instead of closing it.
									this.Close();
								}
							}
							else
							{
								Forms.Cleaner.Main.CurrentSearch.SearchExceptions = exceptions;
								Forms.Cleaner.Main.Force = true;
								Forms.Cleaner.Main.CurrentSearch.ScanRegistry = Settings.ScanRegistry;
								Forms.Cleaner.Main.CurrentSearch.Start(ThreadPriority.BelowNormal);
							}
						}

						/////////////////////////
						// jede Reinigung jedesmal beim Starten ausführen
						else if (Settings.StartCleaningOnStartUp)
						{
							// Order matters: CheckForRunningEmailClients fills
							// IgnoredEmailCleanerIds, which is added to the blacklist below. If the
							// user closes WashAndGo there, no search starts.
							CheckInitQuestion();
							if (CheckForRunningEmailClients())
							{
								Forms.Cleaner.Main.CurrentSearch.SearchExceptions = exceptions;
								Forms.Cleaner.Main.Force = false;
								Forms.Cleaner.Main.CurrentSearch.ScanRegistry = Settings.ScanRegistry;
								// IgnoredEmailCleanerIds is filled only when the user chose to
								// ignore running mail clients; otherwise its current content is
								// added.
								Forms.Cleaner.Main.CurrentSearch.TemporaryBlacklistedIds.AddRange(CloseEmailClient.IgnoredEmailCleanerIds);
								Forms.Cleaner.Main.CurrentSearch.Start(ThreadPriority.BelowNormal);
							}
						}
					}
					// The update loop starts for every accepted password, including the
					// -background path and the same-day close.
					updater();
				}
				else
				{
					// A rejected password closes; in background mode m_close is false, so
					// OnClosing hides the window to the tray.
					Close();
				}
			}

			// The startup screen is closed at the end of every branch.
			App.StartupScreen.Close(TimeSpan.FromSeconds(0));
		}

		private static void CheckInitQuestion()
		{
			// Only a dialog result of true clears the flag, so a cancelled InitQuestions dialog
			// appears again on the next start.
			if (Settings.DoInitQuestions)
			{
				var form = new InitQuestions();
				if (form.ShowDialog() == true)
				{
					Settings.DoInitQuestions = false;
				}
			}
		}

		/// <summary>
		/// False when the user chose to close WashAndGo.
		/// </summary>
		private static bool CheckForRunningEmailClients()
		{
			// One process snapshot is shared by all four client checks.
			var processes = Process.GetProcesses();

			CheckProcesses outlook = new CheckProcesses(CheckProcesses.OUTLOOK, processes);
			CheckProcesses thunderbird = new CheckProcesses(CheckProcesses.THUNDERBIRD, processes);
			CheckProcesses winmail = new CheckProcesses(CheckProcesses.WINMAIL, processes);
			CheckProcesses outlookExpress = new CheckProcesses(CheckProcesses.OUTLOOKEXPRESS, processes);

			if (outlook.IsRunning || thunderbird.IsRunning || winmail.IsRunning || outlookExpress.IsRunning)
			{
				// When email cleaning is disabled nothing is asked and the method returns true.
				if (ApplicationIdHepler.GetCleaningEmailsEnabled(Log.ErrorHandler))
				{
					// The stored action applies unless the dialog is enabled, in which case the
					// user's choice replaces it.
					CloseEmailClient.Actions action = Settings.EmailClientAction;
					if (Settings.ShowEmailClientActionDialog)
					{
						CloseEmailClient dlg = new CloseEmailClient()
						{
							Thunderbird = thunderbird.IsRunning,
							Outlook = outlook.IsRunning,
							OeWinMail = winmail.IsRunning || outlookExpress.IsRunning,
							Topmost = true
						};

						dlg.ShowDialog();
						action = dlg.Action;
					}

					switch (action)
					{
						case CloseEmailClient.Actions.CLOSE_WASH_AND_GO:
							// Returns false so the caller starts no search; in background mode
							// OnClosing only hides the window, since m_close is not set.
							Handle.Close();
							return false;
						case CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT:
							// The ignore choice is saved as the default action, unlike the other
							// two choices.
							Settings.EmailClientAction = CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT;


							if (outlook.IsRunning || thunderbird.IsRunning || winmail.IsRunning || outlookExpress.IsRunning)
							{
								// IDs of all four client groups are collected, each passed through
								// RemoveIgnoredByCleaner, whichever client is actually running.
								List<long> ids = new List<long>();
								ids.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.OutlookIds()));
								ids.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.InternetThunderbirdIds()));
								ids.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.WinMailIds()));
								ids.AddRange(ApplicationIdHepler.RemoveIgnoredByCleaner(ApplicationIdHepler.OutlookExpressIds()));


								// The shared list is replaced, not appended to.
								CloseEmailClient.IgnoredEmailCleanerIds.Clear();

								foreach (long id in ids)
								{
									CloseEmailClient.IgnoredEmailCleanerIds.Add(id);
								}
							}
							break;
						case CloseEmailClient.Actions.CLOSE_EMAIL_CLIENT:
							// Each running client is killed; this code does not wait for the
							// processes to exit.
							if (outlook.IsRunning)
							{
								outlook.Kill();
							}

							if (thunderbird.IsRunning)
							{
								thunderbird.Kill();
							}

							if (winmail.IsRunning)
							{
								winmail.Kill();
							}

							if (outlookExpress.IsRunning)
							{
								outlookExpress.Kill();
							}
							break;
					}
				}
			}
			// Every path except closing WashAndGo returns true, including any action not handled
			// by the switch.
			return true;
		}



		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// In background mode closing only hides the window to the tray, unless the tray menu's
			// close or a failed licence check set m_close.
			if (Settings.AutoCleaning == Settings.AutoClean.InBackground && !m_close)
			{
				// The balloon is shown for 5000 ms.
				if (Settings.ShowBalloonTips)
				{
					App.TrayIcon.ShowBalloonTip((int)TimeSpan.FromSeconds(5).TotalMilliseconds, "WashAndGo", Settings.Language.GetEntry("traymsg.background"), ToolTipIcon.Info);
				}
				// Cancelling the close and collapsing the window hides it to the tray; the tray
				// click handler or activation brings it back.
				e.Cancel = true;
				this.Visibility = Visibility.Collapsed;
				ShowInTaskbar = false;
			}
			else
			{
				// On a real close every cancelable progress item is cancelled.
				Api.ProgressItemCancelable.CancelAll();
			}
			base.OnClosing(e);
		}

		private void updater()
		{
			// Loops forever on a pool thread: when checks are enabled and CheckForUpdates returns
			// false it retries after 10 minutes (600000 ms); otherwise, including when checks are
			// disabled, it waits 24 hours (86400000 ms).
			ThreadPool.QueueUserWorkItem(delegate(object e)
			{
				while (true)
				{
					if (Settings.CheckForUpdates)
					{
						if (!App.CheckForUpdates(this.Dispatcher))
						{
							Thread.Sleep(600000);
							continue;
						}
					}
					Thread.Sleep(86400000);
				}
			});
		}

		private void image1_MouseDown(object sender, MouseButtonEventArgs e)
		{
			CallWebsite();
		}

		private void CallWebsite()
		{
			// Opens the website, choosing the German variant only when LanguageName is exactly
			// German [de].
			if (Settings.Language.LanguageName == "German [de]")
			{
				GuiUtils.Helper.CreateProcess("http://obrotia.de");
			}
			else
			{
				GuiUtils.Helper.CreateProcess("http://obrotia.com");
			}	
		}

		private void m_updateCheck_Click(object sender, EventArgs e)
		{
			// Runs the manual check off the UI thread; if no update is available it waits 3
			// seconds and shows the message on the UI thread through Dispatcher.Invoke.
			ThreadPool.QueueUserWorkItem(delegate(object o)
			{
				bool avail = false;
				App.CheckForUpdates(Dispatcher, out avail);
				if (!avail)
				{
					Thread.Sleep(3000);

					Dispatcher.Invoke(new ThreadStart(delegate()
					{
						System.Windows.MessageBox.Show(Settings.Language.GetEntry("msg.no.update"));

					}), null);
				}
			});
		}

		private void ContactItem_Click(object sender, EventArgs e)
		{
			CallWebsite();
		}
	}
}
