/*
 * Hosts the tools page, whose labels are filled from the current language and refilled on every
 * language change, and whose click handlers each launch a separate tool. The folder visualizer
 * starts directly when FolderVisualizerDownload reports it exists; otherwise it starts only after
 * its download dialog returns true. The uninstall entry hands off to the Control Panel programs
 * applet, the shredder opens as a modal dialog, and the god-mode link is shown only on the OS that
 * Helper.GetOSVersion reports as WOSVISTA.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WashAndGo.Dialog;
using GuiUtils;

namespace WashAndGo.Forms
{
	/// <summary>
	/// Interaction logic for Tools.xaml
	/// </summary>
	public partial class Tools : UserControl
	{
		public Tools()
		{
			InitializeComponent();
			if (Helper.GetOSVersion() != Helper.WindowsVersion.WOSVISTA)
			{
				m_godMode.Visibility = System.Windows.Visibility.Collapsed;
			}

			// The subscription re-runs setLang on every language change, and the direct call after
			// it fills the texts once at construction.
			Settings.LanguageChanged += delegate(object e, EventArgs o) { setLang(); };
			setLang();
		}

		#region Language des Steuerelementes
		/// <summary>
		/// Lädt alle Texte der Programmsteuerelemente neu. (In aktueller Sprache)
		/// </summary>
		private void setLang()
		{
			// If any lookup throws, the empty catch swallows it, so labels set before the failing
			// one show the new language and the rest keep their previous text.
			try
			{
				m_title.Text = Settings.Language.GetEntry("dlg.forms.tools.title");

				m_folderVisulizerButton.Text = Settings.Language.GetEntry("dlg.forms.tools.fv.button");
				m_folderVisulizerTitle.Text = Settings.Language.GetEntry("dlg.forms.tools.fv.title");
				m_folderVisulizerText.Text = Settings.Language.GetEntry("dlg.forms.tools.fv.text");

				m_uninstallButton.Text = Settings.Language.GetEntry("dlg.forms.tools.uninstall.button");
				m_uninstallTitle.Text = Settings.Language.GetEntry("dlg.forms.tools.uninstall.title");
				m_uninstallText.Text = Settings.Language.GetEntry("dlg.forms.tools.uninstall.text");

				m_shredderButton.Text = Settings.Language.GetEntry("dlg.forms.tools.shredder.button");
				m_shredderTitle.Text = Settings.Language.GetEntry("dlg.forms.tools.shredder.title");
				m_shredderText.Text = Settings.Language.GetEntry("dlg.forms.tools.shredder.text");

				m_godMode.Text = Settings.Language.GetEntry("dlg.forms.tools.godmode");

			}
			catch
			{
			}
		}
		#endregion

		#region Event Handling
		private void m_folderVisualizer_Click(object sender, RoutedEventArgs e)
		{
			if (FolderVisualizerDownload.Exsits)
			{
				FolderVisualizerDownload.Start();
			}
			else
			{
				FolderVisualizerDownload form = new FolderVisualizerDownload();
				// ShowDialog returns a nullable bool, so only an explicit true starts the tool;
				// false or null leaves it unstarted.
				if(form.ShowDialog() == true)
				{
					FolderVisualizerDownload.Start();
				}
			}
		}

		private void m_uninstaller_Click(object sender, RoutedEventArgs e)
		{
			// Opens the Control Panel's installed-programs applet (appwiz.cpl through
			// control.exe).
			Helper.CreateProcess("control.exe","appwiz.cpl");
		}

		private void m_godMode_Click(object sender, MouseButtonEventArgs e)
		{
			App.OpenGodeMode();
		}

		private void m_fileshredder_Click(object sender, RoutedEventArgs e)
		{
			FileShredder form = new FileShredder();
			form.ShowDialog();
		}
		#endregion


    }
}
