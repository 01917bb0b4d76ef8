/*
 * Holds the attached portable devices. Refresh rescans the system, clears the collection and adds
 * one PortableDevice per device id, none of them connected yet.
 */
using System.Collections.ObjectModel;
using PortableDeviceApiLib;

namespace SimpleTunes
{
    // The portable devices attached to this computer.
    public class PortableDeviceCollection : Collection<PortableDevice>
    {
        private readonly PortableDeviceManagerClass _deviceManager = new PortableDeviceManagerClass();

        public void Refresh()
        {
            _deviceManager.RefreshDeviceList();
            Clear();

            // The first call only counts the devices.
            uint count = 0;
            _deviceManager.GetDevices(null, ref count);
            if (count == 0)
                return;

            var deviceIds = new string[count];
            // The second call fills an array sized from the count the first call returned.
            _deviceManager.GetDevices(deviceIds, ref count);
            foreach (string deviceId in deviceIds)
                Add(new PortableDevice(deviceId));
        }
    }
}
