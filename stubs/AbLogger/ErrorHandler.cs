// Stand-in for the outside library AbLogger: a working replacement over log4net with only the
// members this program calls.
using System;
using AbFlexTrans;
using AbSettingsKeeper;
using AbWpfRegistration;
using log4net;

namespace AbLogger
{
    public class ErrorHandler
    {
        private readonly ILog _log;

        public ErrorHandler(ILog log, LanguageInfo language, string applicationName, float version, LicenseKeyType licenseType, SettingsKeeper settingsKeeper)
        {
            _log = log ?? LogManager.GetLogger(applicationName ?? "AbLogger");
        }

        public void LogException(Exception exception)
        {
            _log.Error(exception.Message, exception);
        }

        public void LogException(string message, Exception exception)
        {
            _log.Error(message, exception);
        }

        public void LogInfo(string message)
        {
            _log.Info(message);
        }

        public void LogInfo(string message, Exception exception)
        {
            _log.Info(message, exception);
        }

        public void LogErrorMessage(string message)
        {
            _log.Error(message);
        }

        public void HandleFatalException(Exception exception)
        {
            _log.Fatal(exception.Message, exception);
        }
    }
}
