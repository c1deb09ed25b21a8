// Stand-in: DeviceId 6.x no longer has the 5.x members AddProcessorId, AddMotherboardSerialNumber and
// AddSystemDriveSerialNumber that login.cs calls. These add the same kind of value of this (Linux) machine
// through the package's own AddComponent.
using DeviceId.CommandExecutors;
using DeviceId.Components;

namespace DeviceId
{
    public static class DeviceIdEkleri
    {
        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", new CommandComponent("grep -v MHz /proc/cpuinfo", CommandExecutor.Bash));
        }

        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", new FileContentsDeviceIdComponent(new[] { "/sys/class/dmi/id/board_serial", "/etc/machine-id" }, false));
        }

        public static DeviceIdBuilder AddSystemDriveSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("SystemDriveSerialNumber", new CommandComponent("stat -fc %i /", CommandExecutor.Bash));
        }
    }
}
