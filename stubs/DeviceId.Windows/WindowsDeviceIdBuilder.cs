// Stand-in for the DeviceId.Windows packages (OnWindows, and the WMI components AddProcessorId and
// AddMotherboardSerialNumber), which are not served here. It sits on top of the served DeviceId
// package; off Windows, OnWindows does nothing, so the device ID is built from no component.
using System;
using System.Management;
using DeviceId.Components;

namespace DeviceId
{
    public static class WindowsDeviceIdBuilderExtensions
    {
        /// <summary>
        /// Runs the Windows-specific part of the builder only when running on Windows.
        /// </summary>
        public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                windowsBuilder?.Invoke(new WindowsDeviceIdBuilder(builder));
            }
            return builder;
        }
    }

    /// <summary>
    /// Adds Windows hardware components, read through WMI, to a device ID builder.
    /// </summary>
    public class WindowsDeviceIdBuilder
    {
        private readonly DeviceIdBuilder m_Builder;

        public WindowsDeviceIdBuilder(DeviceIdBuilder builder)
        {
            m_Builder = builder ?? throw new ArgumentNullException(nameof(builder));
        }

        public WindowsDeviceIdBuilder AddProcessorId()
        {
            return AddWmiComponent("ProcessorId", "Win32_Processor", "ProcessorId");
        }

        public WindowsDeviceIdBuilder AddMotherboardSerialNumber()
        {
            return AddWmiComponent("MotherboardSerialNumber", "Win32_BaseBoard", "SerialNumber");
        }

        private WindowsDeviceIdBuilder AddWmiComponent(string name, string wmiClass, string property)
        {
            m_Builder.AddComponent(name, new DeviceIdComponent(() => ReadWmi(wmiClass, property)));
            return this;
        }

        /// <summary>
        /// The first instance's value, or null when WMI cannot be read.
        /// </summary>
        private static string ReadWmi(string wmiClass, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        using (item)
                        {
                            return item[property]?.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
