// Stand-in for the outside library AbSettingsKeeper: the kinds of store a SettingsKeeper writes to.
namespace AbSettingsKeeper
{
    public static class Managers
    {
        public enum ManagerType
        {
            RegistryLocalMachine,
            RegistryCurrentUser
        }
    }
}
