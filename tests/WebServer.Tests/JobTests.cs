/*
 * Runs the web-server back end end to end: the app is started once on a background thread as Main
 * would start it, with the stub app service listening on a free local port. Tests then send HTTP
 * queries to that port and check the I2C writes that the stubs print to standard output, which the
 * class captures in a shared StringWriter. Static state (the window, the output, the port and the
 * open I2C devices) is shared, so the tests depend on running one at a time in this single class.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Windows.Devices.I2c;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using WebServer;
using Xunit;

namespace WebServer.Tests
{
    /// <summary>
    /// The back end's jobs, through App, MainPage and I2cHelper as Main joins them. One class, so
    /// that the tests, which share standard output, the window and the port, run one at a time.
    /// </summary>
    public class JobTests
    {
        static readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Binds port 0 to let the OS pick a port, then frees it so the stub HttpListener can take
        /// it. Initializers run in textual order, so this runs before page is started.
        /// </summary>
        static readonly string url = Url(new TcpListener(IPAddress.Loopback, 0), true);
        static readonly MainPage page = Start(url);

        static JobTests()
        {
            // Runs after the field initializers, so anything printed while Start brings up the app
            // goes to the real console, not into output.
            Console.SetOut(output);
        }

        /// <summary>
        /// With free set to false the listener stays bound, so another listener on that port cannot
        /// start; the failure test relies on this.
        /// </summary>
        static string Url(TcpListener listener, bool free)
        {
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (free)
            {
                listener.Stop();
            }
            return "http://localhost:" + port + "/";
        }

        static MainPage Start(string poolWebServerUrl)
        {
            Environment.SetEnvironmentVariable("POOLWEBSERVER_URL", poolWebServerUrl);
            var before = Window.Current;
            // Application.Start blocks until Ctrl+C, so it runs on a background thread that never
            // returns during the tests and does not keep the process alive.
            new Thread(() => Application.Start(p => new App())) { IsBackground = true }.Start();
            MainPage started = null;
            // Window.Current is static and shared, so the check against before keeps a second
            // Start from seeing the first app's window. The wait lasts up to 10 seconds, until the
            // new window's frame holds a MainPage.
            Assert.True(SpinWait.SpinUntil(() => Window.Current != before && (started = (Window.Current.Content as Frame)?.Content as MainPage) != null, 10000));
            return started;
        }

        static string Status(MainPage mainPage)
        {
            // Assumes the page's root is a StackPanel whose first child is the status TextBlock.
            return ((TextBlock)((StackPanel)mainPage.Content).Children[0]).Text;
        }

        static string[] Send(string query)
        {
            // Output is cleared first so only this request's lines are returned. The stub raises
            // RequestReceived before closing the response, so the handler has run when GetAsync
            // completes.
            output.GetStringBuilder().Clear();
            using (var client = new HttpClient())
            {
                client.GetAsync(url + "?" + query).Result.EnsureSuccessStatusCode();
            }
            // Removing empty entries makes a request that prints nothing give an empty array.
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void StartShowsStarted()
        {
            Assert.Equal("PoolWebServer started.", Status(page));
        }

        [Fact]
        public void StartShowsFailureWhenPoolWebServerCannotListen()
        {
            var taken = new TcpListener(IPAddress.Loopback, 0);
            // The port is still held by taken, so the app service cannot listen and the page shows
            // the failure text.
            Assert.Equal("PoolWebServer failed to start. AppServiceConnectionStatus was not successful.", Status(Start(Url(taken, false))));
            taken.Stop();
        }

        [Theory]
        [InlineData("x:0.12%20y:-0.34%20z:0.98", 156, 17)]
        [InlineData("x:-0.50%20y:0.80%20z:0.98", 125, 90)]
        public void AccelometerReadingIsWrittenToI2c(string result, int x, int y)
        {
            // The stub prints one line per byte written to device I2C1 at address 0x40: the x
            // value, then the y value, and nothing for z.
            Assert.Equal(new[] { "I2C1 0x40 <- " + x, "I2C1 0x40 <- " + y }, Send("Command=Accelometer&Result=" + result));
        }

        [Theory]
        [InlineData("Command=Accelometer&Result=x:0.12")]
        [InlineData("Command=Accelometer&Result=x:5%20y:6")]
        [InlineData("Command=Accelometer&Result=x:-0.5%20y:0.80")]
        [InlineData("Command=Accelometer")]
        [InlineData("Command=Other&Result=x:0.12%20y:-0.34%20z:0.98")]
        public void MalformedReadingOrOtherCommandWritesNothing(string query)
        {
            // Covers a missing y, values outside the expected form, a missing Result and an
            // unknown Command.
            Assert.Empty(Send(query));
        }

        [Fact]
        public void WriteReadOneByteWritesAndReadsBack()
        {
            output.GetStringBuilder().Clear();
            // The stub's Read gives back the last byte written to the same device, so writing 100
            // reads back 100.
            Assert.Equal(100, I2cHelper.WriteRead_OneByte(100).Result);
            Assert.Equal("I2C1 0x40 <- 100" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void WriteReadOneByteFailsWhenTheDeviceCannotBeOpened()
        {
            // Holding the device open makes the helper's own open return null under the stub's
            // exclusive rule. Any exception type is accepted, and disposing frees the device for
            // the other tests.
            using (I2cDevice.FromIdAsync("I2C1", new I2cConnectionSettings(0x40)).Result)
            {
                Assert.ThrowsAny<Exception>(() => I2cHelper.WriteRead_OneByte(100).GetAwaiter().GetResult());
            }
        }
    }
}
