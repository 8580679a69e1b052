using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.I2c;

namespace WebServer
{
    public class I2cHelper
    {
        //I2C Stuff start
        static string AQS;  //Advanced Query Syntax
        /// <summary>
        /// The selector and controller list are cached across calls and filled only on first use.
        /// An empty result is cached too, so every later call would fail at DIS[0].
        /// </summary>
        static DeviceInformationCollection DIS;
        //Writes and reads a single byte using the I2C bus
        // Input: the byte to be sent
        // Output: the byte read
        public static async Task<byte> WriteRead_OneByte(byte ByteToBeSend)
        {
            //Return value
            byte[] ReadBuffer = new byte[1];    //Buffer to store the I2C read data, 1 bytes long.
            Int32 DevAddr = 0x40;              //7-Bit Device address.
            try
            {
                //Setup I2C device
                var settings = new I2cConnectionSettings(DevAddr);
                settings.BusSpeed = I2cBusSpeed.StandardMode;   //100 kHz

                //Find I2C controller
                if (AQS == null || DIS == null)
                {
                    AQS = I2cDevice.GetDeviceSelector("I2C1");                  //Find the selector string for the I2C bus controller
                    DIS = await DeviceInformation.FindAllAsync(AQS);            //Find the I2C bus controller device with our selector string
                }

                // The device is opened and disposed on every call. DIS[0] picks the first
                // controller found.
                using (I2cDevice Device = await I2cDevice.FromIdAsync(DIS[0].Id, settings))    //Create an I2cDevice with our selected bus controller and I2C settings
                {

                    {
                        // Write and Read are two separate bus transactions, not one combined
                        // write-read. The returned byte is whatever the device sends after the
                        // write.
                        Device.Write(new byte[] { ByteToBeSend });   //Writes and reads the registers
                        Device.Read(ReadBuffer);
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return ReadBuffer[0];
        }
    }
}
