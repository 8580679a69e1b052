// Stand-in for the I2C bus and its devices (Windows.Devices.I2c, Windows.Devices.Enumeration):
// each byte written is shown on standard output, and a read gives back the last byte written.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace Windows.Devices.Enumeration
{
    public class DeviceInformation
    {
        public string Id { get; set; }

        /// <summary>
        /// Finds the bus controller that the selector names.
        /// </summary>
        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            var found = new DeviceInformationCollection();
            found.Add(new DeviceInformation { Id = aqsFilter });
            return Task.FromResult(found);
        }
    }

    public class DeviceInformationCollection : List<DeviceInformation>
    {
    }
}

namespace Windows.Devices.I2c
{
    public enum I2cBusSpeed
    {
        StandardMode
    }

    public class I2cConnectionSettings
    {
        public I2cConnectionSettings(int slaveAddress)
        {
            SlaveAddress = slaveAddress;
        }

        public int SlaveAddress { get; }

        public I2cBusSpeed BusSpeed { get; set; }
    }

    public class I2cDevice : IDisposable
    {
        static readonly Dictionary<string, byte> lastWritten = new Dictionary<string, byte>();
        static readonly HashSet<string> open = new HashSet<string>();

        readonly string name;

        I2cDevice(string name)
        {
            this.name = name;
        }

        public static string GetDeviceSelector(string friendlyName)
        {
            // Gives the name back, unlike Windows, which builds a selector.
            return friendlyName;
        }

        /// <summary>
        /// Opens the device, or gives null while it is open already (exclusive sharing).
        /// </summary>
        public static Task<I2cDevice> FromIdAsync(string deviceId, I2cConnectionSettings settings)
        {
            var name = deviceId + " 0x" + settings.SlaveAddress.ToString("X2");
            lock (open)
            {
                return Task.FromResult(open.Add(name) ? new I2cDevice(name) : null);
            }
        }

        public void Write(byte[] buffer)
        {
            foreach (var b in buffer)
            {
                lastWritten[name] = b;
                Console.WriteLine(name + " <- " + b);
            }
        }

        public void Read(byte[] buffer)
        {
            // Fills only the first byte, unlike a real device, which fills the whole buffer.
            lastWritten.TryGetValue(name, out buffer[0]);
        }

        public void Dispose()
        {
            lock (open)
            {
                open.Remove(name);
            }
        }
    }
}
