/*
 * A device object that also holds its child objects, in a list that starts empty and is filled as
 * the device is enumerated.
 */
using System.Collections.Generic;

namespace SimpleTunes
{
    public class PortableDeviceFolder : PortableDeviceObject
    {
        public PortableDeviceFolder(string id, string name)
            : base(id, name)
        {
            Files = new List<PortableDeviceObject>();
        }

        // The folder's children, filled by PortableDevice.EnumerateContents.
        public IList<PortableDeviceObject> Files { get; private set; }
    }
}
