/*
 * Asks the user a yes/no question whose text the caller supplies, next to a checkbox bound to
 * Settings.AutoCleaningForce. The checkbox writes the setting at once on every toggle, so the
 * choice is kept whether the dialog ends with OK or Cancel. The static Ask shows the window
 * modally and turns its result into a bool.
 */
using System;
using System.Windows;

namespace WashAndGo.Dialog
{
	/// <summary>
	/// Interaktionslogik für ForceClean.xaml
	/// </summary>
	public partial class ForceClean : Window
	{
		public string Text
		{
			get
			{
				return m_text.Text;
			}
			set
			{
				m_text.Text = value;
			}
		}
		
		#region ForceClean constructor
		public ForceClean()
		{
			InitializeComponent();
			
			m_AutoCleaningForce.IsChecked = Settings.AutoCleaningForce;
			
			Settings.LanguageChanged += delegate(object e, EventArgs o) { setLang(); };

            setLang();
		}
		#endregion
		
		#region hilfsFunktionen
		/// <summary>
		/// Setzte die Sprach-Werte ein
		/// </summary>
		void setLang()
		{
			try
			{
				m_cancelText.Text = Settings.Language.GetEntry("dlg.mp.cancel");
				m_okayText.Text = Settings.Language.GetEntry("dlg.mp.okay");
				m_autoCleaningForceText.Text = Settings.Language.GetEntry("dlg.mp.force.text");
				m_autoCleaningForceText2.Text = Settings.Language.GetEntry("dlg.mp.force.text2");
			}
			catch {}
		}
		#endregion
		


		#region Button dersign
		void m_cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
		
		void m_okay_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
		#endregion
		
		#region static Ask
		public static bool Ask(string text)
		{
			// The text is assigned after the constructor has run; ShowDialog gives null or false
			// when the window closes without OK, and both map to false.
			bool ? result = new ForceClean(){ Text= text}.ShowDialog();
			if (result == true && result.HasValue)
				return true;
			else
				return false;
		}
		#endregion

		#region m_AutoCleaningForce
		void m_AutoCleaningForce_Checked(object sender, RoutedEventArgs e)
		{
			Settings.AutoCleaningForce = true;
		}
		
		void m_AutoCleaningForce_Unchecked(object sender, RoutedEventArgs e)
		{
			Settings.AutoCleaningForce = false;
		}
		#endregion
	}
}
