/*
 * Shows a Search's progress in a Status control. The constructor adds a start button, an
 * initializing text and a SearchStatus panel to the status area. It also subscribes to the
 * search's StatusChanged and Finished events. Each event runs update on the status control's
 * dispatcher, which shows the element matching the search state and copies the counters. Clicking
 * the start button hides it and starts the search.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;

using WashAndGo.Api;
using WashAndGo.Api.Results;
using WashAndGo.Api.Results.ResultTree;
using WashAndGo.Forms.Cleaner;

namespace WashAndGo
{
    class SearchHelper
    {
        Controls.Status m_output;
        Controls.SearchStatus m_searchStatus;
        TextBlock m_intiBlock;
        Search m_search;
        Button m_startButton;

        internal Search Search
        {
            get { return m_search; }
            // Replacing the search here leaves the event subscriptions on the search passed to the
            // constructor.
            set { m_search = value; }
        }

        public SearchHelper(Search search, Controls.Status output)
        {
            m_search = search;
            m_output = output;

            m_searchStatus = new Controls.SearchStatus();
            m_intiBlock = new TextBlock();
            m_intiBlock.Text = Settings.Language.GetEntry("searchhelper.inti");
            m_intiBlock.Visibility = Visibility.Collapsed;
            m_startButton = new Button();
            m_startButton.Content = new TextBlock();
            (m_startButton.Content as TextBlock).Text = Settings.Language.GetEntry("searchhelper.start.search");
            m_startButton.Click += new RoutedEventHandler(m_startButton_Click);
            m_startButton.Visibility = Visibility.Collapsed;

            m_searchStatus.Visibility = Visibility.Collapsed;
            m_output.AddStatus(m_startButton);
            m_output.AddStatus(m_intiBlock);
            m_output.AddStatus(m_searchStatus);

            m_search.Started += new EventHandler(search_Started);
            m_search.StatusChanged += new EventHandler(search_StatusChanged);
            // Finished goes to the same handler, so the final counts and the Done state are shown.
            m_search.Finished += new EventHandler(search_StatusChanged);

            // Applies the current state at once, so the controls match the search before any event
            // fires.
            update();
        }

        void m_startButton_Click(object sender, RoutedEventArgs e)
        {
            m_startButton.Visibility = Visibility.Collapsed;
            m_search.Start();
        }

        void search_Started(object sender, EventArgs e)
        {
        }

        private void update()
        {
            // Ready means not yet started: only the start button is offered and the status light
            // is cleared.
            if (m_search.Status == StatusTypes.Ready)
            {
                m_startButton.Visibility = System.Windows.Visibility.Visible;
                m_searchStatus.Visibility = System.Windows.Visibility.Collapsed;
                m_output.CurrentStatus = Controls.Status.StatusTypes.None;
            }
            else
            {
                m_startButton.Visibility = Visibility.Collapsed;
                // Until the search is initialized, the initializing text is shown instead of the
                // counters panel.
                if (m_search.IsInitialized)
                {
                    m_intiBlock.Visibility = System.Windows.Visibility.Collapsed;
                    m_searchStatus.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_intiBlock.Visibility = System.Windows.Visibility.Visible;
                    m_searchStatus.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            m_searchStatus.CurrentApplication = m_search.CurrentlyScannedApplicationName;
            m_searchStatus.CheckedCount = m_search.NumberOfFilesAndDirsSavedInTheDatabase;
            // N0 uses the user's culture with no decimals; 1234567 becomes "1,234,567" under
            // en-US.
            m_searchStatus.Traces = m_search.NumberOfTraces.ToString("N0", CultureInfo.CurrentCulture);
            m_searchStatus.Files = m_search.NumberOfFilesAndDirsAndRegisryKeysToBeDeletedOrChanged.ToString("N0", CultureInfo.CurrentCulture);
            m_searchStatus.Size = m_search.SizeOfAllTracesThatWillBeDeletedPermanently.ToString("N0", CultureInfo.CurrentCulture);

            if (m_search.Status == StatusTypes.Paused || m_search.Status == StatusTypes.Done)
            {
                // Paused and Done both switch the status to Ready and stop the running indicator.
                m_output.CurrentStatus = Controls.Status.StatusTypes.Ready;
                m_searchStatus.IsRunning = false;
            }
            else if (m_search.Status == StatusTypes.Running && m_output.CurrentStatus != Controls.Status.StatusTypes.Loading)
            {
                // Reached only while the status is not already Loading, so repeated running events
                // do not set it again.
                m_output.CurrentStatus = Controls.Status.StatusTypes.Loading;
                m_searchStatus.IsRunning = true;
            }
        }

        void search_StatusChanged(object sender, EventArgs e)
        {
            // Invoke waits while update runs on the thread that owns the WPF controls; events
            // raised on another thread could not touch them directly.
            m_output.Dispatcher.Invoke(new ThreadStart(delegate { update(); }));
        }
    }
}
