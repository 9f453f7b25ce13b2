// Stand-in for the licence service AbWpfRegistration: the kinds of licence key.
namespace AbWpfRegistration
{
    public enum LicenseKeyType
    {
        OemIcognito,
        Affiliate
    }
}
