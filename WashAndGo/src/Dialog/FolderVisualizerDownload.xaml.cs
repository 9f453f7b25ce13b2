/*
 * Downloads the FolderVisualizer zip into the local application data folder as soon as the window
 * is created and shows the byte progress. On success it unpacks the zip into a FolderVisualizer
 * subfolder on a thread-pool thread, then closes with DialogResult true. An error, a cancellation
 * or a second failed unpack closes it with false instead. The static Exsits and Start look for and
 * launch the unpacked FolderVisualizer.exe, passing the language id, and every close deletes the
 * downloaded zip.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.IO.Compression;
using System.ComponentModel;
using GuiUtils;
using System.Windows;
using System.Windows.Input;
using WashAndGo.Api;


namespace WashAndGo.Dialog
{
	/// <summary>
	/// Interaktionslogik für FolderVisualizerDownload.xaml
	/// </summary>
	public partial class FolderVisualizerDownload : Window
	{
		private string m_zipFile;
		private WebClient m_client;
		
		/// <summary>
		/// Builds the same base path as Start, the constructor and the unpack step; all four must
		/// change together if the folder layout changes.
		/// </summary>
		public static bool Exsits
		{
			get
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				
				if (!path.EndsWith("/"))
					path = path.Insert(path.Length, @"\");
				
				path = path.Insert(path.Length, @"Obrotia\WashAndGo\FolderVisualizer\FolderVisualizer.exe");
				
				return File.Exists(path);
			}
		}
		
		public static void Start()
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				
			if (!path.EndsWith("/"))
				path = path.Insert(path.Length, @"\");
			
			path = path.Insert(path.Length, @"Obrotia\WashAndGo\FolderVisualizer\FolderVisualizer.exe");
			
			Helper.CreateProcess(path, Settings.Language.LanguageId);
		}
		
		public FolderVisualizerDownload()
		{
			InitializeComponent();
			
			m_zipFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			
			if (!m_zipFile.EndsWith("/"))
				m_zipFile = m_zipFile.Insert(m_zipFile.Length, @"\");
			
			m_zipFile = m_zipFile.Insert(m_zipFile.Length, @"Obrotia\WashAndGo\FolderVisualizer.zip");
			
			// Created on the UI thread, so WebClient raises its progress and completion events
			// there, which lets both handlers touch controls directly.
			m_client = new WebClient();
			m_client.DownloadFileCompleted += new AsyncCompletedEventHandler(m_client_DownloadFileCompleted);
			m_client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(m_client_DownloadProgressChanged);
			
			// The download starts in the constructor, before the window is shown, and writes to
			// m_zipFile.
			m_client.DownloadFileAsync(new Uri("https://download.example/FolderVisualizer.zip"), m_zipFile);
			
			Settings.LanguageChanged += delegate(object e, EventArgs o) { setLang(); };

            setLang();
		}
		
		
		/// <summary>
		/// Setzte die Sprach-Werte ein
		/// </summary>
		void setLang()
		{
			try
			{
				m_title.Text =  Settings.Language.GetEntry("dlg.foldervisualizerdownload.title");
				m_cancelText.Text =  Settings.Language.GetEntry("dlg.foldervisualizerdownload.cancel");
			}
			catch {}
		}
		
		
		void m_client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Example: 2,000 of 8,000 bytes received fills a quarter of the bar.
			m_progressBar.Maximum = e.TotalBytesToReceive;
			m_progressBar.Value = e.BytesReceived;
		}
		
		/// <summary>
		/// Der Download wurde abgeschlossen
		/// </summary>
		void m_client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// An error is checked before cancellation; setting DialogResult closes the modal
			// dialog.
			if (e.Error != null)
			{
				MessageBox.Show(e.Error.Message, Settings.Language.GetEntry("msgtitle.error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				DialogResult = false;
				return;
			}
			
			if (e.Cancelled)
			{
				DialogResult = false;
				return;
			}
			
			//dezip
			
			Cursor = Cursors.Wait;
			// From here the download is complete, and the cancel button stays disabled while
			// unpacking runs.
			m_cancel.IsEnabled = false;
			
			ThreadPool.QueueUserWorkItem(delegate
			                             {
			                             	UnzipHelper zipHelper = new UnzipHelper(new Uri(m_zipFile), "");
			                             	
			                             	string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				
											if (!path.EndsWith("/"))
												path = path.Insert(path.Length, @"\");
											
											path = path.Insert(path.Length, @"Obrotia\WashAndGo\FolderVisualizer\");
											
											bool createNew = true;
											
											
											try
											{
												// On an IOException the unpack is tried once more
												// after a five-second pause.
												zipHelper.Restore(path, ref createNew, true, null);
											}
											catch (IOException)
											{
												Thread.Sleep(5000);
												try
												{
													zipHelper.Restore(path, ref createNew, true, null);
												}
												catch (IOException ex)
												{
													// The second failure closes the dialog as a failed download does.
													Dispatcher.Invoke(new ThreadStart(delegate
													                                  {
													                                  	MessageBox.Show(ex.Message, Settings.Language.GetEntry("msgtitle.error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
													                                  	Cursor = Cursors.Arrow;
													                                  	DialogResult = false;
													                                  }));
													return;
												}
											}
											
											// Reached only when one of the two Restore calls
											// returned normally; the cursor is reset before the
											// dialog closes.
											Dispatcher.Invoke(new ThreadStart(delegate
											                                  {
											                                  	Cursor = Cursors.Arrow;
											                                  	DialogResult = true;
											                                  }));
											
			                             });
		}
		
		/// <summary>
		/// Runs on every close, including those caused by setting DialogResult; the handlers are
		/// removed first so no further download events reach the closing window.
		/// </summary>
		void Window_Closing(object sender, CancelEventArgs e)
		{
			m_client.DownloadFileCompleted -= new AsyncCompletedEventHandler(m_client_DownloadFileCompleted);
			m_client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(m_client_DownloadProgressChanged);
			 
			try
			{
				// If deleting fails, it is tried once more after two seconds; a second failure is
				// ignored and the zip stays on disk.
				File.Delete(m_zipFile);
			}catch
			{
				Thread.Sleep(2000);
				try
				{
					File.Delete(m_zipFile);
				}
				catch
				{
					//fail
				}
			}
		}
		
		void m_cancel_Click(object sender, RoutedEventArgs e)
		{
			m_client.CancelAsync();
			DialogResult = false;
		}
		
		void Cleanup()
		{
			Cursor = Cursors.Arrow;
			DialogResult = true;
		}
		
	}
}
