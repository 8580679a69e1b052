// Stand-in for the app service connection to PoolWebServer (Windows.ApplicationModel.AppService,
// Windows.Foundation, Windows.Foundation.Collections): a small HTTP listener that hands on each
// request's query-string fields as the message that the web server would pass on.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
    public class ValueSet : Dictionary<string, object>
    {
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppServiceUnavailable
    }

    public enum AppServiceResponseStatus
    {
        Success
    }

    public class AppServiceResponse
    {
        public AppServiceResponseStatus Status { get; set; }
    }

    public class AppServiceRequest
    {
        public ValueSet Message { get; set; }
    }

    public class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequest Request { get; set; }
    }

    public class AppServiceConnection
    {
        public string PackageFamilyName { get; set; }

        public string AppServiceName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        /// <summary>
        /// Listens at POOLWEBSERVER_URL (http://localhost:8000/ when unset).
        /// </summary>
        public async Task<AppServiceConnectionStatus> OpenAsync()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(Environment.GetEnvironmentVariable("POOLWEBSERVER_URL") ?? "http://localhost:8000/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                return AppServiceConnectionStatus.AppServiceUnavailable;
            }
            _ = Listen(listener);
            return AppServiceConnectionStatus.Success;
        }

        async Task Listen(HttpListener listener)
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var message = new ValueSet();
                foreach (string key in context.Request.QueryString)
                {
                    message[key] = context.Request.QueryString[key];
                }
                RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs { Request = new AppServiceRequest { Message = message } });
                context.Response.Close();
            }
        }

        public Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            // In this stub nothing is sent and the status is always Success, whereas the real
            // connection delivers the message to the other app and can report failure statuses.
            return Task.FromResult(new AppServiceResponse { Status = AppServiceResponseStatus.Success });
        }
    }
}
