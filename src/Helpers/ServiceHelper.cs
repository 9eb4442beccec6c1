/*
 * Turns enum members into service endpoint URLs by reading each member's Description attribute and
 * joining it onto a server base address. It also sends GET and POST requests and deserializes
 * their JSON bodies with Newtonsoft.Json. Base addresses come from the shared OOApplicationData
 * instance when it already holds a server with an address; otherwise they come from the active
 * server stored through SQLiteController. GetActiveLogistikServer and GetActiveOO4Server also
 * write a stored server back into that shared instance, so later calls skip the lookup.
 * GetServerVersion chains these steps: active server, then the URL for MainSvc.GetServerVersion,
 * then a GET request.
 */
using Android.Util;
using AndroidX.RecyclerView.Widget;
using Logistik.Controllers;
using Logistik.Feature.Settings;
using Logistik.Models.OrderEntry;
using MainService;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Logistik.Helpers
{
    public class ServiceHelper
    {
        /// <summary>
        /// Looks up the enum member by its name and takes the text of its single
        /// DescriptionAttribute as a relative path, which it combines with baseUrl. If the member
        /// does not have exactly one Description attribute, or the description is empty, Value
        /// stays empty and an exception is raised. The handler below logs that exception and
        /// rethrows it.
        /// </summary>
        public static Uri GetMethodUrl(ERPMethods e, string baseUrl)
        {
            try
            {
                string Value = string.Empty;
                // A defined member yields one match. A value that is not a defined member (for
                // example a cast integer) formats as a number, matches nothing and ends in the
                // exception below.
                MemberInfo[] memberInfoList = e.GetType().GetMember(e.ToString());

                if (memberInfoList.Length == 1)
                {
                    object[] attrs = memberInfoList[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                    if (attrs.Length == 1)
                    {
                        Value = ((DescriptionAttribute)attrs[0]).Description;
                    }

                }
                if (string.Empty == Value)
                {
                    throw new Exception("Unable to derive url, method not defined.");
                }
                Value = Path.Combine(baseUrl, Value);

                // The Uri constructor throws UriFormatException if the combined text is not a
                // valid absolute URI. The handler below logs and rethrows it.
                return new Uri(Value);
            }
            catch (Exception ex)
            {
                Log.Error("ServiceHelper.GetMethodUrl", ex.Message);
                // A bare throw keeps the original exception type and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Same Description-based lookup as the ERPMethods overload, applied to LogistikMethods
        /// members.
        /// </summary>
        public static Uri GetMethodUrl(LogistikMethods e, string baseurl)
        {
            try
            {
                string Value = string.Empty;
                MemberInfo[] memberInfoList = e.GetType().GetMember(e.ToString());

                if (memberInfoList.Length == 1)
                {
                    object[] attrs = memberInfoList[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                    if (attrs.Length == 1)
                    {
                        Value = ((DescriptionAttribute)attrs[0]).Description;
                    }

                }
                if (string.Empty == Value)
                {
                    throw new Exception("Unable to derive url, method not defined.");
                }

                Value = Path.Combine(baseurl, Value);
                return new Uri(Value);
            }
            catch (Exception ex)
            {
                Log.Error("ServiceHelper.GetMethodUrl", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Same lookup, applied to AuthMethods members.
        /// </summary>
        public static Uri GetMethodUrl(AuthMethods e, string baseurl)
        {
            try
            {
                string Value = string.Empty;
                MemberInfo[] memberInfoList = e.GetType().GetMember(e.ToString());

                if (memberInfoList.Length == 1)
                {
                    object[] attrs = memberInfoList[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                    if (attrs.Length == 1)
                    {
                        Value = ((DescriptionAttribute)attrs[0]).Description;
                    }

                }
                if (string.Empty == Value)
                {
                    throw new Exception("Unable to derive url, method not defined.");
                }

                Value = Path.Combine(baseurl, Value);
                return new Uri(Value);
            }
            catch (Exception ex)
            {
                Log.Error("ServiceHelper.GetMethodUrl", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Same lookup, applied to PrintServiceMethods members.
        /// </summary>
        public static Uri GetMethodUrl(PrintServiceMethods e, string baseurl)
        {
            try
            {
                string Value = string.Empty;
                MemberInfo[] memberInfoList = e.GetType().GetMember(e.ToString());

                if (memberInfoList.Length == 1)
                {
                    object[] attrs = memberInfoList[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                    if (attrs.Length == 1)
                    {
                        Value = ((DescriptionAttribute)attrs[0]).Description;
                    }

                }
                if (string.Empty == Value)
                {
                    throw new Exception("Unable to derive url, method not defined.");
                }

                Value = Path.Combine(baseurl, Value);
                return new Uri(Value);
            }
            catch (Exception ex)
            {
                Log.Error("ServiceHelper.GetMethodUrl", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Same lookup, applied to MainSvc members. GetServerVersion below uses it.
        /// </summary>
        public static Uri GetMethodUrl(MainSvc e, string baseurl)
        {
            try
            {
                string Value = string.Empty;
                MemberInfo[] memberInfoList = e.GetType().GetMember(e.ToString());

                if (memberInfoList.Length == 1)
                {
                    object[] attrs = memberInfoList[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                    if (attrs.Length == 1)
                    {
                        Value = ((DescriptionAttribute)attrs[0]).Description;
                    }

                }
                if (string.Empty == Value)
                {
                    throw new Exception("Unable to derive url, method not defined.");
                }

                Value = Path.Combine(baseurl, Value);
                return new Uri(Value);
            }
            catch (Exception ex)
            {
                Log.Error("ServiceHelper.GetMethodUrl", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Same lookup, applied to ServerStaticPrefix members. It logs under the GetMethodUrl tag
        /// like the other overloads.
        /// </summary>
        public static Uri GetMethodUrlServerStatic(ServerStaticPrefix s, string baseurl)
        {
            try
            {
                string Value = string.Empty;
                MemberInfo[] memberInfoList = s.GetType().GetMember(s.ToString());

                if (memberInfoList.Length == 1)
                {
                    object[] attrs = memberInfoList[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                    if (attrs.Length == 1)
                    {
                        Value = ((DescriptionAttribute)attrs[0]).Description;
                    }

                }
                if (string.Empty == Value)
                {
                    throw new Exception("Unable to derive url, method not defined.");
                }

                Value = Path.Combine(baseurl, Value);
                return new Uri(Value);
            }
            catch (Exception ex)
            {
                Log.Error("ServiceHelper.GetMethodUrl", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Blocks the calling thread until a response arrives or the 10-second timeout expires; on
        /// timeout HttpClient throws TaskCanceledException. A 2xx status has its body deserialized
        /// into T. Any other status throws HttpRequestException carrying the status and reason
        /// phrase.
        /// </summary>
        public static T GetRequestSync<T>(Uri uri)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = System.TimeSpan.FromMilliseconds(10000);
                HttpResponseMessage response = client.GetAsync(uri).GetAwaiter().GetResult();

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content.ReadAsStringAsync().GetAwaiter();
                    return JsonConvert.DeserializeObject<T>(responseContent.GetResult());
                }
                throw new HttpRequestException($"Error {response.StatusCode}: {response.ReasonPhrase}");
            }

        }

        /// <summary>
        /// Uses HttpWebRequest instead of HttpClient. GetResponseAsync throws WebException for
        /// error statuses, so only successful responses reach the deserialization step.
        /// </summary>
        public static async Task<T> GetRequestAsync<T>(Uri uri)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";

            using (WebResponse response = await httpWebRequest.GetResponseAsync())
            {
                using (var stream = response.GetResponseStream())
                {
                    // With no response stream, the result is default(T), which is null for
                    // reference types.
                    if (stream == null) return default;

                    using (var sr = new StreamReader(stream))
                    {
                        return JsonConvert.DeserializeObject<T>(await sr.ReadToEndAsync());
                    }
                }
            }
        }

        /// <summary>
        /// Posts json as UTF-8 application/json and deserializes the response body into T without
        /// checking the status code. The time taken by the post and by the read is written to the
        /// console. A failure in either step is wrapped with a step-specific message, then logged
        /// by the outer handler and wrapped again with that exception as its inner exception.
        /// </summary>
        public static async Task<T> PostRequestAsync<T>(Uri uri, string json)
        {
            try
            {
                // dt marks the start of each timed step and is reset before the read.
                DateTime dt;
                dt = System.DateTime.Now;

                HttpResponseMessage response = null;
                var httpClientHandler = new HttpClientHandler();

            using (var client = new HttpClient(httpClientHandler, false))
            {
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");

                try
                {
                    // With ConfigureAwait(false), the rest of the method may continue on a
                    // thread-pool thread instead of the caller's context.
                    response = await client.PostAsync(uri, stringContent).ConfigureAwait(false);
                    System.Console.WriteLine("Response took: " + (DateTime.Now - dt).TotalMilliseconds);
                }
                catch (Exception ex1)
                {
                   // Only ex1's message is carried forward. The outer catch prefixes it again,
                   // which gives 'Could not perform operation. Error:Could not complete PostAsync
                   // operation. Error:...'.
                   throw new Exception("Could not complete PostAsync operation. Error:" + ex1.Message);
                }
               

                try
                {
                    dt = System.DateTime.Now;
                    var result =  JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                    System.Console.WriteLine("ReadPostData took: " + (DateTime.Now - dt).TotalMilliseconds);

                    return result;
                }
                catch (Exception ex2)
                {
                    throw new Exception("Could not read content (ReadAsStringAsync) operation. Error:" + ex2.Message);
                }
               

                
            }

            }
            catch(Exception ex)
            {
                Log.Error("ServiceHelper.PostRequestAsync", ex.Message);
                throw new Exception("Could not perform operation. Error:" + ex.Message, ex);
            }

        }

        /// <summary>
        /// Blocking counterpart with a 30-second timeout. Unlike PostRequestAsync it checks the
        /// status: a non-2xx response throws, for example, 'Error code 500 received from server:
        /// Internal Server Error'. Every error is logged and rethrown unchanged.
        /// </summary>
        internal static T PostRequestSync<T>(Uri uri, string json)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = System.TimeSpan.FromSeconds(30);
                    var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = client.PostAsync(uri, stringContent).GetAwaiter().GetResult();

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = response.Content.ReadAsStringAsync().GetAwaiter();
                        return JsonConvert.DeserializeObject<T>(responseContent.GetResult());
                    }
                    throw new HttpRequestException($"Error code {(int)response.StatusCode} received from server: {response.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                Log.Error("ServiceHelper.PostRequestSync", ex.Message);
                throw;
            }
        }

        public static string GetFriendlyVersion(Logistik.Models.OrderEntry.Version resp)
        {
            return $"{resp.Major}.{resp.Minor}.{resp.Release}.{resp.Build}";
        }

        /// <summary>
        /// Looks up the stored active MainService server and performs a blocking GET of its
        /// version. HTTP and lookup errors propagate to the caller.
        /// </summary>
        internal static MainService.ServerVersion GetServerVersion()
        {
            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.MainService);
            return GetRequestSync<MainService.ServerVersion>(GetMethodUrl(MainSvc.GetServerVersion, activeServer.ServersFullAddress));
        }

        /// <summary>
        /// Async variant that reads its address from the stored active MainService server. Any
        /// failure, including HTTP errors and a failed lookup, is logged and turned into a null
        /// result, so callers must test for null.
        /// </summary>
        internal static async Task<MainService.ServerVersion> GetServerVersion(string url)
        {
            try
            {
                var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.MainService);
                return await GetRequestAsync<MainService.ServerVersion>(GetMethodUrl(MainSvc.GetServerVersion, activeServer.ServersFullAddress));
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("Error fetching server version", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Prefers the address held on the shared application data, then falls back to the stored
        /// active LogistikRO server. It returns an empty string if neither exists, and unlike
        /// GetActiveLogistikServer it does not cache the stored server.
        /// </summary>
        public static string GetLogistikServiceUrl()
        {
            if (OOApplication.OOApplicationData.Instance.LogistikServer != null && !string.IsNullOrEmpty(OOApplication.OOApplicationData.Instance.LogistikServer.ServersFullAddress))
            {
                return OOApplication.OOApplicationData.Instance.LogistikServer.ServersFullAddress;
            }

            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.LogistikRO);
            if (activeServer != null)
            {
                return activeServer.ServersFullAddress;
            }
            return string.Empty;
        }
        /// <summary>
        /// Same lookup order as GetLogistikServiceUrl, for the OO4Svc server.
        /// </summary>
        public static string GetOrderOnlineServiceUrl()
        {
            if (OOApplication.OOApplicationData.Instance.OO4Server != null && !string.IsNullOrEmpty(OOApplication.OOApplicationData.Instance.OO4Server.ServersFullAddress))
            {
                return OOApplication.OOApplicationData.Instance.OO4Server.ServersFullAddress;
            }

            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
            if (activeServer != null)
            {
                return activeServer.ServersFullAddress;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup order as GetLogistikServiceUrl, but a server found in storage is put on the
        /// shared instance, so later calls return it without querying the database. If no server
        /// exists anywhere, a new empty SettingsServerModel is returned instead of null, and it is
        /// not cached.
        /// </summary>
        public static SettingsServerModel GetActiveLogistikServer()
        {
            if (OOApplication.OOApplicationData.Instance.LogistikServer != null && !string.IsNullOrEmpty(OOApplication.OOApplicationData.Instance.LogistikServer.ServersFullAddress))
            {
                return OOApplication.OOApplicationData.Instance.LogistikServer;
            }

            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.LogistikRO);
            if (activeServer != null)
            {
                OOApplication.OOApplicationData.Instance.LogistikServer = activeServer;
                return OOApplication.OOApplicationData.Instance.LogistikServer;
            }
            return new SettingsServerModel();
        }
        /// <summary>
        /// OO4Svc counterpart of GetActiveLogistikServer, with the same caching and the same
        /// empty-model fallback.
        /// </summary>
        public static SettingsServerModel GetActiveOO4Server()
        {
            if (OOApplication.OOApplicationData.Instance.OO4Server != null && !string.IsNullOrEmpty(OOApplication.OOApplicationData.Instance.OO4Server.ServersFullAddress))
            {
                return OOApplication.OOApplicationData.Instance.OO4Server;
            }


            var activeServer = SQLiteController.GetActiveServer(ServerStaticPrefix.OO4Svc);
            if (activeServer != null)
            {
                OOApplication.OOApplicationData.Instance.OO4Server = activeServer;
                return OOApplication.OOApplicationData.Instance.OO4Server;
            }
            return new SettingsServerModel();
        }


        /// <summary>
        /// Passes straight through to storage, without the prefix filter or the cache check used by
        /// the methods above.
        /// </summary>
        internal static SettingsServerModel GetActiveServer()
        {
            return SQLiteController.GetActiveServer();
        }
    }
}
