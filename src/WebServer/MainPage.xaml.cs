/*
 * Hosts the app's page, which opens an app service connection, sends an Initialize command, and
 * then handles incoming requests. Requests whose Command is "Accelometer" carry a Result string
 * with two axis readings. The handler scales each reading into a byte and writes the x byte and
 * then the y byte to the I2C device through I2cHelper. The x byte lands in 100–199 and the y byte
 * in 0–99, so the two ranges never overlap.
 */
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using System;
using System.Diagnostics;
using System.Linq;
using Windows.Foundation.Collections;
using System.Net.Sockets;


// The Blank Page item template is documented at https://go.microsoft.com/fwlink/?LinkId=234238

namespace WebServer
{
    /// <summary>
    /// An empty page that can be used on its own or navigated to within a Frame.
    /// </summary>
    public sealed partial class MainPage : Page
    {

        /// <summary>
        /// Opened by InitializeAppSvc; OnMessageReceived is attached to it only after the
        /// Initialize message gets a successful reply.
        /// </summary>
        private AppServiceConnection appServiceConnection;
        public MainPage()
        {
            // InitializeAppSvc is async void, so the constructor returns before the connection is
            // open.
            this.InitializeComponent();
            
            // This call needs to complete before PoolWebServer can start responding
            // to app service requests from desktop extension
            InitializeAppSvc();
        }
        
        /// <summary>
        /// Sends 100 over I2C and then calls itself again, so once started it repeats the exchange
        /// with no exit.
        /// </summary>
        public async void TestFunction()
        {
            byte X = 0xFF, Y = 0xFF, Z = 0xFF;

            X = 100;
            Z = await I2cHelper.WriteRead_OneByte(X);

            TestFunction();
        }

        /// <summary>
        /// Initialize app service connection
        /// </summary>
        async private void InitializeAppSvc()
        {
            // Kept as the shown status when OpenAsync does not succeed.
            var WebServerStatus = "PoolWebServer failed to start. AppServiceConnectionStatus was not successful.";

            appServiceConnection = new AppServiceConnection();
            appServiceConnection.PackageFamilyName = "WebServer_1w720vyc4ccym";
            appServiceConnection.AppServiceName = "App2AppComService";

            AppServiceConnectionStatus status = await appServiceConnection.OpenAsync();
            if (status == AppServiceConnectionStatus.Success)
            {
                var message = new ValueSet();
                message.Add("Command", "Initialize");                   //Příkaz k inicializaci

                AppServiceResponse response = await appServiceConnection.SendMessageAsync(message);
                // If the reply fails, the exception is raised before the dispatcher call, so the
                // status text is left unchanged.
                if (response.Status != AppServiceResponseStatus.Success)
                {
                    WebServerStatus = "PoolWebServer failed to start.";
                    throw new Exception("Failed to send message");
                }

                appServiceConnection.RequestReceived += OnMessageReceived;
                WebServerStatus = "PoolWebServer started.";
            }

            // The status text is set through the page's dispatcher.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
            () => txtWebServerStatus.Text = WebServerStatus);
        }

        /// <summary>
        /// Handle command received from desktop extension
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        async private void OnMessageReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            //Obsluha žádostí od klientů
            var message = args.Request.Message;
            var data = "";
            var command = "";
            var result = "";

            // A key holding a non-string value leaves that variable null.
            if (message.ContainsKey("Data")) data = message["Data"] as string;
            if (message.ContainsKey("Command")) command = message["Command"] as string;
            if (message.ContainsKey("Result")) result = message["Result"] as string;

            System.Diagnostics.Debug.WriteLine("Data: " + data);
            System.Diagnostics.Debug.WriteLine("Command: " + command);
            System.Diagnostics.Debug.WriteLine("Result: " + result);

            if (command == "Accelometer")
            {
                if (result == null) return;

                // Turns "x:0.53y:-0.27z" into "0.53:-0.27", so the split gives x in res[0] and y
                // in res[1].
                result=result.Replace("x:", "").Replace("y", "").Replace("z", "");
                var res = result.Split(':');
                if (res.Length < 2) return;

                var x = res[0].Replace(".", "");
                var y = res[1].Replace(".", "");

                // After the dot is removed, "0.53" becomes "053". The leading digit is not
                // checked, and the two digits after it become the scaled value.
                if (!HasTwoDigitsAfterFirst(x.TrimStart('-')) || !HasTwoDigitsAfterFirst(y.TrimStart('-'))) return;

                byte pX, pY;

                // Negative x maps to 100–149 and positive x to 150–199. For "053": Substring(1,2)
                // is "53", 50+53/2 gives 76, and the byte is 176. For "-027": Substring(2,2) is
                // "27", 27/2 gives 13, and the byte is 113.
                if (x.StartsWith("-"))
                {
                    x = x.Substring(2, 2);
                    x = (Convert.ToInt32(x) / 2).ToString();
                    // PadLeft keeps a single-digit result in two places, so 1 becomes "101" rather
                    // than "11".
                    x = "1" + x.PadLeft(2, '0');
                    pX = Convert.ToByte(x);
                }
                else
                {
                    x = x.Substring(1, 2);
                    x = (50 + Convert.ToInt32(x) / 2).ToString();
                    x = "1" + x.PadLeft(2, '0');
                    pX = Convert.ToByte(x);
                }

                // Same scaling as x but without the leading "1": negative y gives 0–49 and
                // positive y gives 50–99.
                if (y.StartsWith("-"))
                {
                    y = y.Substring(2, 2);
                    y = (Convert.ToInt32(y) / 2).ToString();
                    pY = Convert.ToByte(y);
                }
                else
                {
                    y = y.Substring(1, 2);
                    y = (50 + Convert.ToInt32(y) / 2).ToString();
                    pY = Convert.ToByte(y);
                }

                Debug.WriteLine("Data Started");
                Debug.WriteLine(res[0]);
                Debug.WriteLine(res[1]);
                Debug.WriteLine("Data Result");
                Debug.WriteLine(pX.ToString());
                Debug.WriteLine(pY.ToString());

                // The x byte is sent before the y byte. Each call opens and closes its own
                // I2cDevice.
                await I2cHelper.WriteRead_OneByte(pX);
                await I2cHelper.WriteRead_OneByte(pY);
            }
        }

        /// <summary>
        /// Index 0 is skipped because it holds the integer digit of the reading.
        /// </summary>
        private static bool HasTwoDigitsAfterFirst(string value)
        {
            return value.Length >= 3
                && value[1] >= '0' && value[1] <= '9'
                && value[2] >= '0' && value[2] <= '9';
        }

        /// <summary>
        /// Copies the UTF-16 code units as they lie in memory, two bytes per char.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
