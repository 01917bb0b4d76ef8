/*
 * Wraps one device id and a PortableDeviceClass, so callers can open the device, read its friendly
 * name, walk its object tree, and add folders and files to it. Connect must run before
 * FriendlyName, CreateFolderOnDevice or TransferContentToDevice, because each of them goes through
 * Content(), which asks the opened device for its content interface. The _isConnected flag makes a
 * repeated Connect or Disconnect do nothing. EnumerateContents is static and works on a content
 * object that the caller supplies, building a tree of PortableDeviceFolder and
 * PortableDeviceObject entries.
 */
using System;
using System.IO;
using PortableDeviceApiLib;
using WPD = PortableDeviceApiLib.PortableDeviceConstants;

namespace SimpleTunes
{
    // A portable device, reached through the Windows Portable Devices API.
    public class PortableDevice
    {
        private readonly PortableDeviceClass _device = new PortableDeviceClass();
        /// <summary>
        /// Set only after Open returns, so a Connect whose Open throws leaves it false and can be
        /// tried again.
        /// </summary>
        private bool _isConnected;

        public PortableDevice(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; private set; }

        // Read from the device's root object, so the device must be connected.
        public string FriendlyName
        {
            get
            {
                IPortableDeviceProperties properties;
                IPortableDeviceValues values;
                Content().Properties(out properties);
                // "DEVICE" is the WPD root object id, and the device's friendly name is among its
                // properties.
                properties.GetValues("DEVICE", out values);
                string name;
                values.GetStringValue(ref WPD.WPD_DEVICE_FRIENDLY_NAME, out name);
                return name;
            }
        }

        // The device class that Connect opens.
        public PortableDeviceClass GetDeviceClass()
        {
            return _device;
        }

        public void Connect()
        {
            if (_isConnected)
                return;

            _device.Open(DeviceId, new PortableDeviceValuesClass());
            _isConnected = true;
        }

        public void Disconnect()
        {
            if (!_isConnected)
                return;

            _device.Close();
            _isConnected = false;
        }

        // Adds parent's children to parent.Files, a PortableDeviceFolder for each folder.
        // With singleLevel only parent's own children are read, else the whole tree below it.
        public static void EnumerateContents(ref IPortableDeviceContent content, PortableDeviceFolder parent, bool singleLevel)
        {
            IPortableDeviceProperties properties;
            IEnumPortableDeviceObjectIDs objectIds;
            content.Properties(out properties);
            // Flags 0 and a null filter ask for all direct children of parent.Id.
            content.EnumObjects(0, parent.Id, null, out objectIds);

            // Ids are fetched one at a time. When the enumeration is exhausted, fetched drops to 0
            // and the loop ends.
            uint fetched = 0;
            string objectId;
            objectIds.Next(1, out objectId, ref fetched);
            while (fetched > 0)
            {
                IPortableDeviceValues values;
                string name;
                properties.GetValues(objectId, out values);
                Guid contentType;
                values.GetStringValue(ref WPD.WPD_OBJECT_NAME, out name);
                values.GetGuidValue(ref WPD.WPD_OBJECT_CONTENT_TYPE, out contentType);

                // Folders are told apart from files only by their content type. When singleLevel
                // is false, each folder is followed at once, so the whole subtree loads depth
                // first.
                if (contentType == WPD.WPD_CONTENT_TYPE_FOLDER)
                {
                    var folder = new PortableDeviceFolder(objectId, name);
                    parent.Files.Add(folder);
                    if (!singleLevel)
                        EnumerateContents(ref content, folder, false);
                }
                else
                    parent.Files.Add(new PortableDeviceObject(objectId, name));

                objectIds.Next(1, out objectId, ref fetched);
            }
        }

        // Returns the new folder's object id.
        public string CreateFolderOnDevice(string folderName, string parentObjectId)
        {
            // Only properties are sent, with no data stream, which is how a folder object is
            // created.
            IPortableDeviceValues values = new PortableDeviceValuesClass();
            Guid folderType = WPD.WPD_CONTENT_TYPE_FOLDER;
            values.SetStringValue(ref WPD.WPD_OBJECT_PARENT_ID, parentObjectId);
            values.SetStringValue(ref WPD.WPD_OBJECT_NAME, folderName);
            values.SetStringValue(ref WPD.WPD_OBJECT_ORIGINAL_FILE_NAME, folderName);
            values.SetGuidValue(ref WPD.WPD_OBJECT_CONTENT_TYPE, ref folderType);

            string objectId = string.Empty;
            // objectId comes back filled with the id that the device gave the new folder.
            Content().CreateObjectWithPropertiesOnly(values, ref objectId);
            return objectId;
        }

        // Puts a copy of the file into the folder parentObjectId.
        public void TransferContentToDevice(string filePath, string parentObjectId)
        {
            string fileName = Path.GetFileName(filePath);
            IPortableDeviceValues values = new PortableDeviceValuesClass();
            values.SetStringValue(ref WPD.WPD_OBJECT_PARENT_ID, parentObjectId);
            values.SetStringValue(ref WPD.WPD_OBJECT_NAME, fileName);
            values.SetStringValue(ref WPD.WPD_OBJECT_ORIGINAL_FILE_NAME, fileName);
            // The size is declared before any data is written and is taken from the file on disk.
            values.SetUnsignedLargeIntegerValue(ref WPD.WPD_OBJECT_SIZE, (ulong)new FileInfo(filePath).Length);

            IStream data;
            uint bufferSize = 0;
            string cookie = null;
            // bufferSize comes back as the device's preferred write size, and it sizes the copy
            // buffer below.
            Content().CreateObjectWithPropertiesAndData(values, out data, ref bufferSize, ref cookie);

            using (var source = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var buffer = new byte[bufferSize];
                int read;
                // Each chunk is passed with its real byte count, so a short last read writes only
                // the bytes it read.
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    data.Write(buffer, read, IntPtr.Zero);
            }
            // Commit completes the object on the device, and the transferred data is kept only
            // once it runs.
            data.Commit(0);
        }

        /// <summary>
        /// Asks for the content interface anew on each call, so the device must be open at that
        /// moment.
        /// </summary>
        private IPortableDeviceContent Content()
        {
            IPortableDeviceContent content;
            _device.Content(out content);
            return content;
        }
    }
}
