/*
 * Handles the add-in's server traffic: building endpoint URLs from configuration, logging in,
 * uploading a file as multipart form data, opening the browser mapping page, polling for
 * calculation results, and downloading material, benchmark and resource-library files to disk.
 * Almost every public entry point first calls getConfig, which rebuilds all URLs and the
 * installation token, so the static URL fields stay null until one of them has run. Results also
 * travel through shared static fields: PostForm writes errStatus and SeltatorPostResponse, which
 * startHttpTask reads right after CallFileUpload returns. GetCurrentTimeStr leaves the upload
 * timestamp in file_upload_timedump, and GetResultsHttpTask reuses it to rebuild the same
 * fileToken.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Linq;

namespace SeltaDex
{
    public class Http
    {
        public const string MATERIALS_URL_KEY = "materials_url";
        public const string SPECIAL_RULES_URL_KEY = "special_rules_url";
        public const string BENCHMARK_URL_KEY = "benchmark_url";
        /// <summary>
        /// The public URL fields below are null until getConfig runs, and each later getConfig call
        /// overwrites them from the configured server.
        /// </summary>
        public static string upload_url;

        public static string browser_url;

        public static string help_url;

        /// <summary>
        /// securitytoken and originatingsystem are set only by getSecurityToken. installationtoken
        /// is recomputed on every getConfig call.
        /// </summary>
        public static string securitytoken;
        public static string originatingsystem;
        public static string installationtoken;

        /// <summary>
        /// Encodes every part header, separator and footer that GetMultipartFormData writes, so
        /// text fields go out as UTF-8.
        /// </summary>
        private static readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Written only when an upload gets a 200 response, so after a failed upload it still holds
        /// the body of an earlier success; startHttpTask reads it only when errStatus is "200".
        /// </summary>
        public static string SeltatorPostResponse;
        /// <summary>
        /// Holds the last upload outcome as text: "200" and similar codes from the status switch,
        /// the numeric code of a WebException response (for example "500"), or an exception
        /// message.
        /// </summary>
        public static string errStatus;
        public static string errString;
        /// <summary>
        /// Built by getConfig already wrapped in double quotes so it can be pasted directly as an
        /// href attribute value.
        /// </summary>
        public static string errAddress;
        public static string benchmark_url;
        public static string benchmark2_url;

        private static string login_url;
        private static string results_url;
        private static string materials_url;
        private static string material_details;
        /// <summary>
        /// Unix seconds of the most recent fileToken, kept so GetResultsHttpTask can rebuild the
        /// token that CallFileUpload sent.
        /// </summary>
        private static string file_upload_timedump;
        private static string resource_url;

        /// <summary>
        /// Only stores the two values; they are sent with later uploads, downloads and the browser
        /// link.
        /// </summary>
        public static void getSecurityToken(string token, string system)
        {
            securitytoken = token;
            originatingsystem = system;
        }
        /// <summary>
        /// The installation token is regenerated on every call through registry, DNS and
        /// network-interface lookups. An empty server_url falls back to the built-in host;
        /// otherwise a server value S yields login_url S + "/app/api/login", and so on for each
        /// endpoint. help_url is fixed regardless of the server.
        /// </summary>
        public static void getConfig()
        {
            installationtoken = getInstallationToken();
            string server = readConfig.getConfigByKey("server_url");
            if (server == "") server = "https://carbonapp.example";

            login_url = server + "/app/api/login";

            browser_url = server + "/app/sec/importMapper";

            benchmark_url = server + "/app/dumpIndicatorBenchmarks";

            upload_url = server + "/app/api/startCalculationRequest";

            results_url = server + "/app/api/getCalculationResults";

            help_url = "https://carbonapp.example/premium-support-for-customers";

            materials_url = server + "/app/importMappingFile";

            benchmark2_url = server + "/app/api/getBenchmarks";

            material_details = server + "/app/sec/util/sourceListingExternal";

            resource_url = server + "/app/api/getResourceLibrary?dataCategory=fullResourceList";

            errString = readConfig.getConfigByKey("errormessage");

            errAddress = "\"" + server + "/app/sec/importMapper?applicationId=IFC&importMapperId=IFCFromSimpleBIM\"";
        }

        /// <summary>
        /// Uploads without a bearer token (apiCalculation false, skipUserCheck true), then, on
        /// status 200 with a non-empty body, opens the mapping page with the returned path. It
        /// returns "success", the exception message if the browser launch fails, an HTML link
        /// message for an empty body, or a status text.
        /// </summary>
        public static string startHttpTask(string filePath, string fileName, string version, string pluginVersion)
        {
            // Exceptions from opening or reading filePath are not caught in CallFileUpload, so
            // they propagate to this method's caller.
            CallFileUpload(filePath, false, pluginVersion, true);

            if (errStatus == "200")
            {
                if (SeltatorPostResponse != "" && SeltatorPostResponse != null)
                {
                    // The server's upload response body is passed back unchanged as
                    // importFilePath, which tells the mapping page which uploaded file to open.
                    NameValueCollection data = new NameValueCollection
                    {
                        { "applicationId", "IFC" },
                        { "importMapperId", "IFCFromSimpleBIM" },
                        { "importFilePath", SeltatorPostResponse },
                        { "addOnVersion", pluginVersion },
                        { "originatingSystem", originatingsystem },
                        { "filename", fileName },
                        { "dllVersion", version }
                    };

                    // ToQueryString already begins with "?", so its result is appended straight to
                    // the base URL.
                    string url = browser_url + ToQueryString(data);

                    try
                    {
                        // UseShellExecute lets the operating system open the URL with the default
                        // browser instead of treating it as an executable.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = url,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                    return "success";
                }
                else
                {
                    // A 200 with an empty or null body ends here, returning the configured error
                    // text followed by a link to errAddress.
                    return errString + " <a href=" + errAddress + ">SeltaDex</a>";
                }
            }
            else
            {
                // "403" and the numeric codes set in PostForm's WebException handler fall to the
                // default branch and are returned as they are, for example "500".
                switch (errStatus)
                {
                    case "204":
                        return "204 No content";
                    case "401":
                        return "401 Unauthorized request";
                    case "400":
                        return "400 Bad request";
                    default:
                        return errStatus;
                }
            }
        }

        /// <summary>
        /// Posts the credentials as JSON and, on 200, deserializes the body into a User. It returns
        /// null when there is no connection, no response, or any other status, including the 403
        /// response that PostLoginForm passes through.
        /// </summary>
        public static User Login(string login, string password)
        {
            getConfig();

            if (InternetConnection.ConnectMain())
            {
                // JsonConvert.ToString adds the surrounding quotes and escapes the content, so a
                // login of a"b is sent as "a\"b" and cannot break the JSON.
                string formParams = "{\"username\": " + JsonConvert.ToString(login) + ",\"password\": " + JsonConvert.ToString(password) + "}";
                byte[] formData = Encoding.UTF8.GetBytes(formParams);

                HttpWebResponse resp = PostLoginForm(login_url, "Revit", "application/json", formData);
                if (resp == null)
                    return null;

                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {
                        string jsonResponse = reader.ReadToEnd();
                        User user = JsonConvert.DeserializeObject<User>(jsonResponse);
                        return user;
                    }
                }
                // Reached only for a non-OK response, which in practice is the 403 passed through
                // by PostLoginForm; it is closed before returning null.
                resp.Close();
                return null;
            }
            System.Windows.Forms.MessageBox.Show("No internet connection", "SeltaDex");
            ErrorLogger.LogError("No internet connection", "SeltaDex.Http.Login(string login, string password)");
            return null;
        }

        /// <summary>
        /// Returns the response on success, the error response only when the status is 403, and
        /// null for any other failure. The request-stream write sits outside the try block, so
        /// connection errors there propagate to Login.
        /// </summary>
        private static HttpWebResponse PostLoginForm(string postUrl, string userAgent, string contentType, byte[] formData)
        {
            if (!(System.Net.WebRequest.Create(postUrl) is HttpWebRequest request))
            {
                ErrorLogger.LogError("request is not a HttpWebRequest.", "SeltaDex.Http.PostLoginForm(string postUrl, string userAgent, string contentType, byte[] formData)");
                throw new NullReferenceException("request is not a HttpWebRequest");
            }

            request.Method = "POST";
            request.ContentType = contentType;
            request.UserAgent = userAgent;
            request.CookieContainer = new CookieContainer();
            request.ContentLength = formData.Length;
            request.PreAuthenticate = true;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(formData, 0, formData.Length);
                requestStream.Close();
            }

            try
            {
                return request.GetResponse() as HttpWebResponse;
            }
            catch (WebException webEx)
            {
                // Only a 403 error response is handed back so Login can inspect it; every other
                // WebException becomes null.
                if (webEx.Response is HttpWebResponse responseEx && responseEx.StatusCode == HttpStatusCode.Forbidden)
                {
                    return responseEx;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the whole file into memory, builds the form fields and posts them to upload_url.
        /// Nothing is returned; the outcome is left in errStatus and SeltatorPostResponse. The
        /// fileToken is the file name plus Unix seconds, so model.ifc at second 1000 gives
        /// "model.ifc1000".
        /// </summary>
        public static void CallFileUpload(string filePath, bool apiCalculation, string pluginVersion, bool skipUserCheck)
        {
            getConfig();

            string fileName = Path.GetFileName(filePath);

            byte[] data;

            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The buffer is sized from the stream length and filled by a single Read call.
                data = new byte[fileStream.Length];
                fileStream.Read(data, 0, data.Length);
            }

            var formData = new Dictionary<string, object>
            {
                { "fileToken", string.Format("{0}{1}", fileName, GetCurrentTimeStr()) },
                { "securityToken", securitytoken },
                { "importFile", new FileParameter(data, fileName, "application/msexcel") },
                { "addOnVersion", pluginVersion },
                { "installationToken", installationtoken },
                { "APINoCombine", true }
            };

            // With skipUserCheck false, bearerToken and APICalculation are added only for a stored
            // user whose token is non-empty and unexpired; otherwise the form is sent without
            // them.
            if (!skipUserCheck)
            {
                User user = new User();
                user.Load();

                if (!string.IsNullOrEmpty(user.Token) && user.ExpiredDateTime > DateTime.Now)
                {
                    formData.Add("bearerToken", user.Token);
                    formData.Add("APICalculation", apiCalculation);
                }
            }
            
            string userAgent = "Revit";
            try
            {
                // Only the null case is checked here. PostForm has already recorded the status and
                // body, and it disposes the response object before returning it.
                HttpWebResponse resp = MultipartFormDataPost(upload_url, userAgent, formData);

                if (resp == null)
                {
                    ErrorLogger.LogError("No response received.", "SeltaDex.Http.CallFileUpload(string filePath, bool apiCalculation, string pluginVersion, bool skipUserCheck)");
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "CallFileUpload");
                ErrorLogger.LogError(ex);
            }
        }
        public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters)
        {
            // Ten dashes plus a GUID in "N" format (32 hex digits) give a random boundary that is
            // unlikely to appear inside the file bytes.
            string formDataBoundary = string.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;

            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

            return PostForm(postUrl, userAgent, contentType, formData);
        }

        /// <summary>
        /// Sends the body, reads the full response, maps the status into errStatus and keeps the
        /// body only for 200. It returns the response (already disposed by its using block), or
        /// null after any exception.
        /// </summary>
        private static HttpWebResponse PostForm(string postUrl, string userAgent, string contentType, byte[] formData)
        {
            try
            {
                if (!(System.Net.WebRequest.Create(postUrl) is HttpWebRequest request))
                {
                    ErrorLogger.LogError("request is not a HttpWebRequest.", "SeltaDex.Http.PostForm(string postUrl, string userAgent, string contentType, byte[] formData)");
                    throw new NullReferenceException("request is not a HttpWebRequest");
                }

                request.Method = "POST";
                request.ContentType = contentType;
                request.UserAgent = userAgent;
                request.CookieContainer = new CookieContainer();
                request.ContentLength = formData.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(formData, 0, formData.Length);
                }

                // For 4xx and 5xx statuses HttpWebRequest.GetResponse throws WebException, so
                // those statuses are recorded in the catch block as numeric strings.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response != null)
                    {
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
                        {
                            string responseString = responseReader.ReadToEnd();

                            switch (response.StatusCode)
                            {
                                case HttpStatusCode.OK:
                                    SeltatorPostResponse = responseString;
                                    errStatus = "200";
                                    break;
                                case HttpStatusCode.NoContent:
                                    errStatus = "204";
                                    break;
                                case HttpStatusCode.Unauthorized:
                                    errStatus = "401";
                                    break;
                                case HttpStatusCode.BadRequest:
                                    errStatus = "400";
                                    break;
                                case HttpStatusCode.Forbidden:
                                    errStatus = "403";
                                    break;
                                default:
                                    errStatus = response.StatusCode.ToString();
                                    break;
                            }
                        }
                        return response;
                    }
                }
            }
            catch (WebException ex)
            {
                // An error response gives errStatus its numeric code (401 becomes "401") and its
                // body is shown to the user. Without a response, as with a connection failure,
                // errStatus becomes the exception message.
                using (var response = ex.Response as HttpWebResponse)
                {
                    if (response != null)
                    {
                        errStatus = ((int)response.StatusCode).ToString();
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
                        {
                            string responseString = responseReader.ReadToEnd();
                            System.Windows.Forms.MessageBox.Show("Error: " + responseString);
                            ErrorLogger.LogError(ex);
                        }
                    }
                    else
                    {
                        errStatus = ex.Message;
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        ErrorLogger.LogError(ex);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                errStatus = ex.Message;
                System.Windows.Forms.MessageBox.Show(ex.Message);
                ErrorLogger.LogError(ex);
                return null;
            }

            // Reached only when GetResponse returns something that is not an HttpWebResponse.
            return null;
        }


        /// <summary>
        /// Builds the body in dictionary order. Each part starts with "--boundary" and a
        /// Content-Disposition header; file parts add a filename and Content-Type and then the raw
        /// bytes. For fields a=1 and b=2 the result is
        /// "--B\r\n...name=\"a\"\r\n\r\n1\r\n--B\r\n...name=\"b\"\r\n\r\n2\r\n--B--\r\n".
        /// </summary>
        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary)
        {
            Stream formDataStream = new MemoryStream();
            bool needsCLRF = false;

            foreach (var param in postParameters)
            {
                // The CRLF written before every part except the first ends the previous part's
                // content.
                if (needsCLRF)
                {
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));
                }

                needsCLRF = true;

                if (param.Value is FileParameter)
                {
                    FileParameter fileToUpload = (FileParameter)param.Value;

                    // A null FileName falls back to the field key, and a null ContentType falls
                    // back to application/octet-stream.
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
                                                  boundary,
                                                  param.Key,
                                                  fileToUpload.FileName ?? param.Key,
                                                  fileToUpload.ContentType ?? "application/octet-stream");

                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

                    formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
                }
                else
                {
                    // string.Format calls ToString on the value, so a bool true is sent as "True"
                    // and a null value as an empty string.
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                                                     boundary,
                                                     param.Key,
                                                     param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // The closing delimiter adds two trailing dashes, which marks the end of the multipart
            // body.
            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // The buffered stream is rewound and copied into an array that matches its length
            // exactly.
            formDataStream.Position = 0;
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Seek(0, SeekOrigin.Begin);
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Flush();
            formDataStream.Close();

            return formData;
        }

        /// <summary>
        /// Whole seconds since the Unix epoch, truncated, so 90.7 s becomes "90". It also stores
        /// the value in file_upload_timedump as a side effect.
        /// </summary>
        private static string GetCurrentTimeStr()
        {
            return (file_upload_timedump = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString());
        }

        /// <summary>
        /// Carries one file's bytes with an optional name and content type; GetMultipartFormData
        /// substitutes defaults for the null values.
        /// </summary>
        public class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }

            public FileParameter(byte[] file) : this(file, null)
            {}

            public FileParameter(byte[] file, string filename) : this(file, filename, null)
            {}

            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }

        /// <summary>
        /// urlKey is used as the full base URL, to which the security token and the stored user's
        /// bearer token are appended; token expiry is not checked here. It returns the response
        /// stream only when GetForm reports OK, and the caller owns and disposes that stream.
        /// </summary>
        public static Stream GetFileHttpTask(string urlKey, out HttpStatusCode statusCode)
        {
            getConfig();

            User user = new User();
            user.Load();

            NameValueCollection data = new NameValueCollection
            {
                { "securityToken", securitytoken },
                { "bearerToken", user.Token }
            };
            
            // The NotFound value assigned next is always overwritten by GetForm before it is read.
            string url = urlKey + ToQueryString(data);

            statusCode = HttpStatusCode.NotFound;

            HttpWebResponse response = GetForm(url, "Revit", out statusCode);

            if (statusCode == HttpStatusCode.OK)
            {
                if (response == null)
                    return null;

                return response.GetResponseStream();
            }

            return null;
        }

        /// <summary>
        /// Produces "?" followed by escaped key=value pairs joined with "&amp;", repeating a key
        /// once for each of its values. For example {a: "x y", b: "1"} gives "?a=x%20y&amp;b=1",
        /// and an empty collection gives just "?".
        /// </summary>
        public static string ToQueryString(NameValueCollection nvc)
        {
            StringBuilder sb = new StringBuilder("?");

            bool first = true;

            foreach (string key in nvc.AllKeys)
            {
                foreach (string value in nvc.GetValues(key))
                {
                    if (!first)
                    {
                        sb.Append("&");
                    }

                    sb.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));

                    first = false;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a link without sending a request. It returns null when no stored token exists;
        /// expiry is not checked.
        /// </summary>
        public static string GetMaterialLink(string materialId, string pluginVersion)
        {
            getConfig();

            User user = new User();
            user.Load();

            if (!string.IsNullOrEmpty(user.Token))
            {
                NameValueCollection data = new NameValueCollection
                {
                    { "resourceInternalId", materialId },
                    { "bearerToken", user.Token },
                    { "addOnVersion", pluginVersion },
                };

                string url = material_details + ToQueryString(data);
                return url;
            }

            return null;
        }

        /// <summary>
        /// The fileToken is rebuilt from fileName and file_upload_timedump, so it matches the one
        /// that was uploaded only after CallFileUpload has run in this process with the same file
        /// name.
        /// </summary>
        public static Stream GetResultsHttpTask(string filePath, string fileName, string version, string pluginVersion)
        {
            getConfig();

            User user = new User();
            user.Load();

            if (!string.IsNullOrEmpty(user.Token))
            {
                NameValueCollection data = new NameValueCollection
                {
                    { "fileToken", string.Format("{0}{1}", fileName, file_upload_timedump ) },
                    { "securityToken", securitytoken },
                    { "bearerToken", user.Token },
                    { "installationToken", installationtoken },
                    { "addOnVersion", pluginVersion },
                };

                string url = results_url + ToQueryString(data);
                HttpStatusCode statusCode = HttpStatusCode.NotFound;

                HttpWebResponse response = null;

                // A 404 is treated as "not ready yet" and the request is repeated immediately; any
                // other status, including the ExpectationFailed that GetForm reports when no
                // response arrives, ends the loop.
                while (statusCode == HttpStatusCode.NotFound)
                {
                    response = GetForm(url, "Revit", out statusCode);
                }

                // Only OK yields a stream; every other status that ends the loop returns null.
                switch (statusCode)
                {
                    case HttpStatusCode.OK:
                        if (response == null)
                            return null;

                        return response.GetResponseStream();
                    case HttpStatusCode.BadRequest:
                        return null;
                    case HttpStatusCode.Unauthorized:
                        return null;
                    case HttpStatusCode.InternalServerError:
                        return null;
                    case HttpStatusCode.Gone:
                        return null;
                    default:
                        return null;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Reports OK whenever GetResponse returns normally. On a WebException it reports the error
        /// response's status and closes that response, or ExpectationFailed when there is no
        /// response, and it returns null in both cases.
        /// </summary>
        private static HttpWebResponse GetForm(string getUri, string userAgent, out HttpStatusCode statusCode)
        {

            if (!(System.Net.WebRequest.Create(getUri) is HttpWebRequest request))
            {
                ErrorLogger.LogError("request is not a HttpWebRequest.", "SeltaDex.Http.GetForm(string getUri, string userAgent, out HttpStatusCode statusCode)");
                throw new NullReferenceException("request is not a HttpWebRequest");
            }

            request.Method = "GET";
            request.UserAgent = userAgent;
            request.CookieContainer = new CookieContainer();
            request.PreAuthenticate = true;
            request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;


            try
            {
                statusCode = HttpStatusCode.OK;
                return request.GetResponse() as HttpWebResponse;
            }
            catch (WebException webEx)
            {
                var error = webEx.Response as HttpWebResponse;

                statusCode = HttpStatusCode.ExpectationFailed;

                if (error == null)
                    return null;

                statusCode = error.StatusCode;
                error.Close();
                return null;
            }
        }

        /// <summary>
        /// Returns false when there is no connection, on 401, or when no stream comes back, and
        /// true once the download is saved. File.Create runs only after a stream is available, so a
        /// failed download leaves an existing file at path untouched.
        /// </summary>
        public static bool RefreshMaterials(string path)
        {
            getConfig();

            if (InternetConnection.ConnectMain())
            {
                using (Stream stream = GetFileHttpTask(materials_url, out HttpStatusCode statusCode))
                {
                    if (statusCode == HttpStatusCode.Unauthorized || stream == null)
                    {
                        return false;
                    }

                    if (stream != null)
                    {
                        // File.Create truncates any existing file before the downloaded bytes are
                        // copied in.
                        using (FileStream fileStream = File.Create(path))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("No internet connection", "SeltaDex");
                ErrorLogger.LogError("No internet connection", "SeltaDex.Http.RefreshMaterials(String path)");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the same steps and return rules as RefreshMaterials, using benchmark_url.
        /// </summary>
        public static bool RefreshBenchmarks(string path)
        {
            getConfig();
            if (InternetConnection.ConnectMain())
            {
                using (Stream stream = GetFileHttpTask(benchmark_url, out HttpStatusCode statusCode))
                {
                    if (statusCode == HttpStatusCode.Unauthorized || stream == null)
                    {
                        return false;
                    }

                    if (stream != null)
                    {
                        using (FileStream fileStream = File.Create(path))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("No internet connection", "SeltaDex");
                ErrorLogger.LogError("No internet connection", "SeltaDex.Http.RefreshBenchmarks(String path)");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same steps as RefreshMaterials, using benchmark2_url.
        /// </summary>
        public static bool RefreshBenchmarks2(string path)
        {
            getConfig();
            if (InternetConnection.ConnectMain())
            {
                using (Stream stream = GetFileHttpTask(benchmark2_url, out HttpStatusCode statusCode))
                {
                    if (statusCode == HttpStatusCode.Unauthorized || stream == null)
                    {
                        return false;
                    }

                    if (stream != null)
                    {
                        using (FileStream fileStream = File.Create(path))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("No internet connection", "SeltaDex");
                ErrorLogger.LogError("No internet connection", "SeltaDex.Http.RefreshBenchmarks2(String path)");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when there is no connection or no unexpired login (after showing a message), 2
        /// when the download is null or is not a JSON object, and 1 after path has been replaced.
        /// The download goes to temppath first, so an invalid download never overwrites path.
        /// </summary>
        public static int GetResourceLibrary(string path, string temppath)
        {
            getConfig();
            if (InternetConnection.ConnectMain())
            {
                User user = new User();
                user.Load();

                if (!string.IsNullOrEmpty(user.Token) && user.ExpiredDateTime > DateTime.Now)
                {
                    NameValueCollection data = new NameValueCollection
                    {
                        { "securityToken", securitytoken },
                        { "bearerToken", user.Token }
                    };

                    string URL = resource_url + ToQueryString(data);

                    RestRequest request = new RestRequest();
                    RestClient client = new RestClient(URL);

                    request.AddHeader("Accept", "application/json");
                    request.Method = Method.GET;

                    // RestSharp's DownloadData returns the raw response bytes, which are written
                    // out before any parsing happens.
                    var response = client.DownloadData(request);
                    if (response == null)
                    {
                        return 2;
                    }
                    File.WriteAllBytes(temppath, response);

                    string fileContent = File.ReadAllText(temppath);
                    try
                    {
                        // JObject.Parse accepts only a top-level JSON object, so a JSON array also
                        // takes the invalid branch.
                        JObject.Parse(fileContent);
                        File.WriteAllBytes(path, response);
                    }
                    catch
                    {
                        ErrorLogger.LogError("Downloaded database is not valid and is not refreshed now", "SeltaDex.Http.GetResourceLibrary(String path, string temppath)");
                        return 2;
                    }

                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Please login first to refresh database from the server", "SeltaDex", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return 0;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("No internet connection", "SeltaDex", MessageBoxButtons.OK, MessageBoxIcon.Information);
                ErrorLogger.LogError("No internet connection", "SeltaDex.Http.GetResourceLibrary(String path, string temppath)");
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Collects the country (from the current user's Geo "Nation" registry value, matched
        /// against the GeoId of each specific culture's region), the UI language, the OS product
        /// name, the host's first DNS address and the MAC of the first interface that is up. These
        /// are joined as country=..&amp;lang=..&amp;os=..&amp;ip=..&amp;mac=.. and Base64-encoded;
        /// a missing IP or MAC becomes "0".
        /// </summary>
        private static string getInstallationToken()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Control Panel\\International\\Geo");
            string geoID = (string)rk.GetValue("Nation");

            RegionInfo country = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => new RegionInfo(x.ToString())).FirstOrDefault(r => r.GeoId == int.Parse(geoID));
            string language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            string productName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            string os = Registry.LocalMachine.OpenSubKey(productName).GetValue("ProductName").ToString() ?? "0";

            string ipRetVal = string.Empty;
            string ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault()?.ToString() ?? "0";

            string physAddress = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault()?.ToString() ?? "0";

            string descriptor = "country=" + country.TwoLetterISORegionName + "&lang=" + language + "&os=" + os + "&ip=" + ip + "&mac=" + physAddress;
            // ASCII encoding replaces any non-ASCII character, such as one in the OS product name,
            // with '?' before Base64 encoding.
            byte[] tokenAsBytes = ASCIIEncoding.ASCII.GetBytes(descriptor);
            string encodedToken = Convert.ToBase64String(tokenAsBytes);

            return encodedToken;
        }
    }
}
