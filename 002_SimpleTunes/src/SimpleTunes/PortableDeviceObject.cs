namespace SimpleTunes
{
    // An object on a portable device: a file, or a folder (PortableDeviceFolder).
    public class PortableDeviceObject
    {
        public PortableDeviceObject(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }
    }
}
