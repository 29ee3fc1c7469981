// Stand-in for Unity's UnityWebRequest: real HTTP through .NET's HttpClient (the standard proxy setting applies); not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string m_Name;
        private readonly byte[] m_Data;

        public MultipartFormDataSection(string name, string data)
        {
            m_Name = name;
            m_Data = Encoding.UTF8.GetBytes(data ?? "");
        }

        public string sectionName
        {
            get { return m_Name; }
        }

        public byte[] sectionData
        {
            get { return m_Data; }
        }

        public string fileName
        {
            get { return null; }
        }

        public string contentType
        {
            get { return "text/plain; charset=utf-8"; }
        }
    }

    public class DownloadHandler
    {
        private byte[] m_Data = new byte[0];

        // The body as UTF-8 ("" before an answer or when none came).
        public string text
        {
            get { return Encoding.UTF8.GetString(m_Data); }
        }

        internal void SetData(byte[] data)
        {
            m_Data = data ?? new byte[0];
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Complete()
        {
            SetDone();
        }
    }

    // SendWebRequest runs the request on a worker task through one shared HttpClient whose handler uses
    // HttpClient.DefaultProxy (the http_proxy variable, or what a test set); the fields are filled before the
    // returned operation turns done. A connection failure gives isNetworkError, an error text and responseCode 0;
    // an answer of 400 or more gives an error text "HTTP/1.1 code reason".
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly object s_ClientLock = new object();
        private static HttpClient s_Client;
        private static IWebProxy s_ClientProxy;

        private string m_Url;
        private string m_Method;
        private byte[] m_Body;
        private string m_ContentType;
        /// <summary>
        /// Every request starts with a buffer here, even one made with the public constructor. In
        /// Unity that constructor leaves downloadHandler null, and only helpers such as Get and
        /// Post attach a buffer.
        /// </summary>
        private DownloadHandler m_DownloadHandler = new DownloadHandlerBuffer();
        private string m_Error;
        private long m_ResponseCode;
        private bool m_IsNetworkError;
        private UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method)
        {
            m_Url = url;
            m_Method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET);
        }

        // A POST with a multipart/form-data body made of the sections.
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST);
            string boundary = "----StandInFormBoundary" + Guid.NewGuid().ToString("N");
            request.m_Body = BuildMultipartBody(multipartFormSections, boundary);
            request.m_ContentType = "multipart/form-data; boundary=" + boundary;
            return request;
        }

        private static byte[] BuildMultipartBody(List<IMultipartFormSection> sections, string boundary)
        {
            var stream = new MemoryStream();
            void Write(string s)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(s);
                stream.Write(bytes, 0, bytes.Length);
            }
            if (sections != null)
            {
                foreach (var section in sections)
                {
                    if (section == null)
                    {
                        continue;
                    }
                    Write("--" + boundary + "\r\n");
                    string disposition = "Content-Disposition: form-data; name=\"" + section.sectionName + "\"";
                    if (section.fileName != null)
                    {
                        disposition += "; filename=\"" + section.fileName + "\"";
                    }
                    Write(disposition + "\r\n");
                    if (section.contentType != null)
                    {
                        Write("Content-Type: " + section.contentType + "\r\n");
                    }
                    Write("\r\n");
                    byte[] data = section.sectionData ?? new byte[0];
                    stream.Write(data, 0, data.Length);
                    Write("\r\n");
                }
            }
            Write("--" + boundary + "--\r\n");
            return stream.ToArray();
        }

        // Kept for the callers; the body is always sent with a Content-Length.
        public bool chunkedTransfer { get; set; }

        public DownloadHandler downloadHandler
        {
            get { return m_DownloadHandler; }
            set { m_DownloadHandler = value; }
        }

        // Null until the request ended with a failure.
        public string error
        {
            get { return m_Error; }
        }

        public bool isNetworkError
        {
            get { return m_IsNetworkError; }
        }

        public long responseCode
        {
            get { return m_ResponseCode; }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; a request can be sent only once");
            }
            m_Operation = new UnityWebRequestAsyncOperation();
            var operation = m_Operation;
            HttpClient client = GetClient();
            Task.Run(async () =>
            {
                await RunAsync(client).ConfigureAwait(false);
                System.Threading.Thread.MemoryBarrier();
                operation.Complete();
            });
            return operation;
        }

        // The shared client; made again only when HttpClient.DefaultProxy was replaced since (the handler
        // reads the default proxy once, at its first request).
        private static HttpClient GetClient()
        {
            lock (s_ClientLock)
            {
                IWebProxy proxy = HttpClient.DefaultProxy;
                if (s_Client == null || !ReferenceEquals(proxy, s_ClientProxy))
                {
                    // The client keeps HttpClient's default Timeout of 100 seconds, and when it
                    // runs out RunAsync records "Request timeout" as a network error. Unity's
                    // UnityWebRequest has no timeout unless one is set on the request.
                    s_Client = new HttpClient(new HttpClientHandler { UseProxy = true });
                    s_ClientProxy = proxy;
                }
                return s_Client;
            }
        }

        private async Task RunAsync(HttpClient client)
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(m_Method), m_Url))
                {
                    if (m_Body != null)
                    {
                        message.Content = new ByteArrayContent(m_Body);
                        message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(m_ContentType);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        m_DownloadHandler?.SetData(body);
                        m_ResponseCode = (long)response.StatusCode;
                        if (m_ResponseCode >= 400)
                        {
                            m_Error = "HTTP/" + response.Version.ToString(2) + " " + m_ResponseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_ResponseCode = 0;
                m_IsNetworkError = true;
                m_Error = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
        }

        /// <summary>
        /// Unity's Dispose releases the request's native resources. Here it does nothing, and a
        /// request that has already been sent still runs to completion and fills in its fields.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
