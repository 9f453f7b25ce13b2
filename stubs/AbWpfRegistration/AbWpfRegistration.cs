// Stand-in for the licence service AbWpfRegistration (registration dialog and key check).
// No licence service is reachable, so this stand-in shows no dialog and always answers
// "not registered"; the caller's registration and trial checks stay in force.
using AbFlexTrans;
using AbSettingsKeeper;

namespace AbWpfRegistration
{
    public static class AbWpfRegistration
    {
        /// <summary>
        /// True when the product is registered (or was registered in the dialog); this stand-in
        /// always returns false.
        /// </summary>
        public static bool ShowRegistrationDialogIfNecessary(LanguageInfo language, SettingsKeeper settings, string affiliate, string productName, bool option1, bool option2, object owner, object callback)
        {
            return false;
        }
    }
}
