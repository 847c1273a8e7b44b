/*
 * Builds a multipart/form-data POST by hand and returns the server's response, which the caller
 * then owns. The form-field parts and the file part header are assembled as text first. This lets
 * Content-Length be set in advance from their size plus the file length and the closing boundary.
 * The file bytes are then streamed after the header, followed by the closing boundary.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace JalvaNor.Cobra.Core.Service.Impl
{
    public static class WebRequestUtils
    {
        public static WebResponse PostFile(
            string requestUri, NameValueCollection postData, 
            Stream fileData, string fileName, 
            string fileContentType, string fileFieldName, 
            CookieContainer cookies, NameValueCollection headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUri);
            if (WebRequest.DefaultWebProxy != null)
            {
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                request.Credentials = CredentialCache.DefaultCredentials;
            }
            // A null or empty content type or field name falls back to a default.
            fileContentType = !string.IsNullOrEmpty(fileContentType) ? fileContentType : "application/octet-stream";
            fileFieldName = !string.IsNullOrEmpty(fileFieldName) ? fileFieldName : "file";
            if (headers != null)
            {
                foreach (string a in headers.AllKeys)
                {
                    string[] values = headers.GetValues(a);
                    if (values != null)
                    {
                        foreach (string value in values)
                        {
                            request.Headers.Add(a, value);
                        }
                    }
                }   
            }
            request.Method = "POST";
            if (cookies != null)
            {
                request.CookieContainer = cookies;
            }
            const string _boundaryString = "----------";
            // The boundary is ten dashes plus the current tick count in hex; for example, ticks
            // 255 give "----------ff".
            string boundary = _boundaryString + DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);
            request.ContentType = "multipart/form-data; boundary=" + boundary;            
            var formDataBuilder = new StringBuilder();
            if (postData != null)
            {
                // Each value of a multi-valued key becomes its own part under the same name.
                foreach (string key in postData.AllKeys)
                {
                    string[] values = postData.GetValues(key);
                    if (values != null)
                    {
                        foreach (string value in values)
                        {
                            formDataBuilder.AppendFormat("--{0}\r\n", boundary);
                            formDataBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", key, value);
                        }
                    }
                }
            }            
            if (fileData != null)
            {
                formDataBuilder.AppendFormat("--{0}\r\n", boundary);
                // Path.GetFileName keeps only the last path segment, so "dir/a.dat" is sent as
                // "a.dat". Without a file name, the filename attribute is left out.
                formDataBuilder.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; {1}\r\n", fileFieldName, !string.IsNullOrEmpty(fileName) ? string.Format(CultureInfo.InvariantCulture, "filename=\"{0}\";", Path.GetFileName(fileName)) : string.Empty);
                formDataBuilder.AppendFormat("Content-Type: {0}\r\n\r\n", fileContentType);
                if (fileData.CanSeek)
                {
                    // Rewinds the stream so all of it is sent, matching the Length counted into
                    // Content-Length.
                    fileData.Position = 0;
                }
            }
            byte[] req = Encoding.UTF8.GetBytes(formDataBuilder.ToString());
            byte[] endBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            // Must equal the bytes written below exactly; it reads fileData.Length, so a non-null
            // stream has to report its length.
            long length = req.Length
                          + (fileData == null ? 0 : fileData.Length)
                          + endBoundary.Length;
            request.ContentLength = length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(req, 0, req.Length);
                if (fileData != null)
                {
                    // The buffer holds at most 4096 bytes. An empty stream gets a zero-length
                    // buffer, Read returns 0 and nothing is copied.
                    var buffer = new byte[Math.Min(4096, (int)fileData.Length)];
                    int bytesRead;
                    while ((bytesRead = fileData.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                    }
                }
                stream.Write(endBoundary, 0, endBoundary.Length);
                // The response is requested only after the closing boundary is written, while the
                // request stream is still open.
                return request.GetResponse();
            }
        }
    }
}
