// Stand-in for the Windows Portable Devices (WPD) API, which these machines lack and no registry serves.
// A device is a folder: each subfolder of the folder named by the environment variable WPD_DEVICES is one
// attached device, named by its folder; with the variable unset, no device is attached. "DEVICE" is a
// device's root object, and any other object id is the object's path below the device's folder.
// Only the members that SimpleTunes' portable-device classes call are here, under the API's names.
using System;
using System.Collections.Generic;
using System.IO;

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    // The property keys and content types of the WPD header that a type library can't carry.
    public static class PortableDeviceConstants
    {
        private static readonly Guid ObjectProperties = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid DeviceProperties = new Guid("26D4979A-E643-4626-9E2B-736DC0C92FDC");

        public static _tagpropertykey WPD_OBJECT_PARENT_ID = new _tagpropertykey { fmtid = ObjectProperties, pid = 3 };
        public static _tagpropertykey WPD_OBJECT_NAME = new _tagpropertykey { fmtid = ObjectProperties, pid = 4 };
        public static _tagpropertykey WPD_OBJECT_CONTENT_TYPE = new _tagpropertykey { fmtid = ObjectProperties, pid = 7 };
        public static _tagpropertykey WPD_OBJECT_SIZE = new _tagpropertykey { fmtid = ObjectProperties, pid = 11 };
        public static _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = new _tagpropertykey { fmtid = ObjectProperties, pid = 12 };
        public static _tagpropertykey WPD_DEVICE_FRIENDLY_NAME = new _tagpropertykey { fmtid = DeviceProperties, pid = 12 };

        public static readonly Guid WPD_CONTENT_TYPE_FOLDER = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        public static readonly Guid WPD_CONTENT_TYPE_GENERIC_FILE = new Guid("0085E0A6-8D34-45D7-BC5C-447E59C73D48");
    }

    public interface IPortableDeviceValues
    {
        void GetStringValue(ref _tagpropertykey key, out string pValue);
        void GetGuidValue(ref _tagpropertykey key, out Guid pValue);
        void SetStringValue(ref _tagpropertykey key, string Value);
        void SetGuidValue(ref _tagpropertykey key, ref Guid Value);
        void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value);
    }

    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        private readonly Dictionary<_tagpropertykey, object> _values = new Dictionary<_tagpropertykey, object>();

        /// <summary>
        /// A key that was never set throws KeyNotFoundException here, while the real values object
        /// reports an error result.
        /// </summary>
        public void GetStringValue(ref _tagpropertykey key, out string pValue) { pValue = (string)_values[key]; }
        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue) { pValue = (Guid)_values[key]; }
        public void SetStringValue(ref _tagpropertykey key, string Value) { _values[key] = Value; }
        public void SetGuidValue(ref _tagpropertykey key, ref Guid Value) { _values[key] = Value; }
        public void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value) { _values[key] = Value; }
    }

    public interface IStream
    {
        void Write(byte[] pv, int cb, IntPtr pcbWritten);
        void Commit(int grfCommitFlags);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetValues(string pszObjectID, out IPortableDeviceValues ppValues);
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppEnum);
        void Properties(out IPortableDeviceProperties ppProperties);
        void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID);
        void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie);
    }

    public class PortableDeviceManagerClass
    {
        private string[] _devices;

        public PortableDeviceManagerClass()
        {
            RefreshDeviceList();
        }

        public void RefreshDeviceList()
        {
            string folder = Environment.GetEnvironmentVariable("WPD_DEVICES");
            _devices = string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? new string[0] : Directory.GetDirectories(folder);
            Array.Sort(_devices, StringComparer.Ordinal);
        }

        // With no array, only the count is returned.
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            if (pPnPDeviceIDs != null)
                Array.Copy(_devices, pPnPDeviceIDs, Math.Min(pPnPDeviceIDs.Length, _devices.Length));
            pcPnPDeviceIDs = (uint)_devices.Length;
        }
    }

    public class PortableDeviceClass
    {
        private string _root;

        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            // pClientInfo is ignored here, and a missing device throws IOException. The real Open
            // passes the client information to the device and fails with a COM error.
            if (!Directory.Exists(pszPnPDeviceID))
                throw new IOException("Device not found: " + pszPnPDeviceID);
            _root = pszPnPDeviceID;
        }

        public void Close()
        {
            _root = null;
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            // Reading content from a device that isn't open throws InvalidOperationException in
            // this stub, whereas the real call fails with a COM error.
            if (_root == null)
                throw new InvalidOperationException("The device is not open.");
            ppContent = new FolderContent(_root);
        }
    }

    // A device's objects are the files and folders below its folder.
    internal class FolderContent : IPortableDeviceContent, IPortableDeviceProperties
    {
        private const string Root = "DEVICE";
        private readonly string _root;

        public FolderContent(string root)
        {
            _root = root;
        }

        private string PathOf(string objectId)
        {
            return objectId == Root ? _root : Path.Combine(_root, objectId);
        }

        private static string ChildId(string parentId, string name)
        {
            return parentId == Root ? name : Path.Combine(parentId, name);
        }

        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppEnum)
        {
            var ids = new List<string>();
            foreach (string entry in Directory.GetFileSystemEntries(PathOf(pszParentObjectID)))
                ids.Add(ChildId(pszParentObjectID, Path.GetFileName(entry)));
            ids.Sort(StringComparer.Ordinal);
            ppEnum = new ObjectIds(ids);
        }

        public void Properties(out IPortableDeviceProperties ppProperties)
        {
            ppProperties = this;
        }

        public void GetValues(string pszObjectID, out IPortableDeviceValues ppValues)
        {
            string path = PathOf(pszObjectID);
            string name = Path.GetFileName(path);
            Guid type = Directory.Exists(path) ? PortableDeviceConstants.WPD_CONTENT_TYPE_FOLDER : PortableDeviceConstants.WPD_CONTENT_TYPE_GENERIC_FILE;

            ppValues = new PortableDeviceValuesClass();
            ppValues.SetStringValue(ref PortableDeviceConstants.WPD_OBJECT_NAME, name);
            ppValues.SetGuidValue(ref PortableDeviceConstants.WPD_OBJECT_CONTENT_TYPE, ref type);
            if (pszObjectID == Root)
                ppValues.SetStringValue(ref PortableDeviceConstants.WPD_DEVICE_FRIENDLY_NAME, name);
        }

        // Makes a folder.
        public void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID)
        {
            ppszObjectID = NewObjectId(pValues);
            Directory.CreateDirectory(PathOf(ppszObjectID));
        }

        // Makes a file whose bytes are written to the stream and kept on Commit.
        public void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie)
        {
            ppData = new FileData(new FileStream(PathOf(NewObjectId(pValues)), FileMode.Create, FileAccess.Write));
            // This is a fixed size here; the real API reports the device's own preferred write
            // buffer size.
            pdwOptimalWriteBufferSize = 4096;
        }

        private static string NewObjectId(IPortableDeviceValues values)
        {
            string parentId, name;
            values.GetStringValue(ref PortableDeviceConstants.WPD_OBJECT_PARENT_ID, out parentId);
            values.GetStringValue(ref PortableDeviceConstants.WPD_OBJECT_NAME, out name);
            return ChildId(parentId, name);
        }
    }

    internal class ObjectIds : IEnumPortableDeviceObjectIDs
    {
        private readonly Queue<string> _ids;

        public ObjectIds(IEnumerable<string> ids)
        {
            _ids = new Queue<string>(ids);
        }

        // Hands on one id at a time; pcFetched is 0 once all are fetched.
        public void Next(uint cObjects, out string pObjIDs, ref uint pcFetched)
        {
            // cObjects is ignored and at most one id is given per call, whereas the real
            // enumerator can return up to cObjects ids at once.
            pObjIDs = _ids.Count > 0 ? _ids.Dequeue() : null;
            pcFetched = pObjIDs == null ? 0u : 1u;
        }
    }

    internal class FileData : IStream
    {
        private readonly FileStream _file;

        public FileData(FileStream file)
        {
            _file = file;
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _file.Write(pv, 0, cb);
        }

        public void Commit(int grfCommitFlags)
        {
            _file.Close();
        }
    }
}
