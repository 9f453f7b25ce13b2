/*
 * Wraps a single DeviceTypes value for a device entry; the parameterless constructor starts it as
 * UNDEFINED, and ToString prints the enum name.
 */
namespace ChuckCore.Model.Datatypes
{
    public class DeviceType
    {
        public static readonly DeviceTypes[] AllDeviceTypes = new DeviceTypes[1];

        public DeviceTypes Device { get; set; }

        public DeviceType()
        {
            Device = DeviceTypes.UNDEFINED;
        }
        public DeviceType(DeviceTypes type)
        {
            Device = type;
        }

        public override string ToString()
        {
            return Device.ToString();
        }
    }
}
