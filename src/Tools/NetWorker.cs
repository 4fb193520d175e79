/*
 * Sends JSON requests to the application's web API and turns each reply into a ResponseData.
 * PostDataToURL and GetDataFromURL both go through VisitWebAPI, which builds a fresh HttpClient
 * with the base address, ticket and app id headers. VisitWebAPI reports the transport outcome as a
 * dictionary with Response, StateCode and Message entries. TranslateResponse then parses the
 * body's code, message, ticket and data. A binary octet-stream reply is instead written to a file
 * by GetDownLoadedDocument and replaced by a small JSON body carrying the download code.
 */
using AViewer.Service.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;
using System;

namespace AViewer.Tools
{
    /// <summary>
    /// 网络连接类
    /// </summary>
    public class NetWorker
    {
        /// <summary>
        /// 提交数据到URL
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">地址</param>
        /// <param name="data">数据</param>
        /// <param name="ticket">Ticket</param>
        /// <param name="sign">是否签名</param>
        internal static async Task<ResponseData> PostDataToURL<T>(string url, T data, string ticket = "", bool sign = false)
        {
            // PostData carries the payload together with the sign flag and the payload's type, and
            // its JsonData is the body that gets sent.
            PostData postData = new PostData()
            {
                Data = data,
                Sign = sign,
                DataType = typeof(T)
            };

            // A signed request with no ticket sends the user id wrapped in dashes; user 42 gives
            // the ticket -42-.
            if (postData.Sign && string.IsNullOrEmpty(ticket))
            {
                ticket = $"-{AppData.AppUser.UserID}-";
            }

            Dictionary<string, object> result = await WebAPIPost(url, postData.JsonData, ticket);

            return TranslateResponse(result);
        }

        /// <summary>
        /// 从URL接收数据
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <param name="ticket">票</param>
        /// <returns></returns>
        internal static async Task<ResponseData> GetDataFromURL(string url, string ticket = "")
        {
            Dictionary<string, object> result = await VisitWebAPI(false, url, ticket);

            return TranslateResponse(result);
        }

        /// <summary>
        /// 翻译数据
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        private static ResponseData TranslateResponse(Dictionary<string, object> dictionary)
        {
            // Code starts as UnKnow and is overwritten on every path below.
            ResponseData responseData = new ResponseData()
            {
                Code = StateCode.UnKnow
            };

            void ReadResponseData()
            {
                // The body is parsed as a JSON object, and its integer code is cast straight to
                // StateCode, so the server's codes must match the enum values.
                JObject JsonResponse = (JObject)JsonConvert.DeserializeObject(dictionary["Response"].ToString());
                responseData.Code = (StateCode)(int)JsonResponse["code"];

                switch (responseData.Code)
                {
                    case StateCode.OK:
                        ReadStateOK(JsonResponse);
                        break;
                    // A download reply has no message or data to read, because the file was
                    // already saved.
                    case StateCode.DownloadOK:
                        break;
                    default:
                        // Any other code must carry a message field, which becomes the error text.
                        responseData.Message = JsonResponse["message"].ToString();
                        break;
                }
            }

            void ReadStateOK(JObject response)
            {
                // ticket is optional in a successful reply, but data is read unconditionally.
                if (response.ContainsKey("ticket"))
                {
                    responseData.Ticket = response["ticket"].ToString();
                }

                object Data = JsonConvert.DeserializeObject(response["data"].ToString());
                if (Data != null)
                {
                    // data may be an array or an object. The matching property is filled, and
                    // JsonDataType tells the caller which one it is.
                    responseData.JsonDataType = Data.GetType();

                    if (responseData.JsonDataType == typeof(Newtonsoft.Json.Linq.JArray))
                    {
                        responseData.JsonArray = (Newtonsoft.Json.Linq.JArray)Data;
                    }
                    else
                    {
                        responseData.JsonData = (Newtonsoft.Json.Linq.JObject)Data;
                    }
                }
            }

            // The transport outcome decides first. Only OK replies are parsed; anything else
            // becomes the code, with its enum name as the message, for example NoResponse.
            StateCode stateCode = (StateCode)dictionary["StateCode"];
            if (stateCode == StateCode.OK)
            {
                ReadResponseData();
            }
            else
            {
                responseData.Code = stateCode;
                responseData.Message = stateCode.ToString();
            }

            return responseData;
        }

        private async static Task<Dictionary<string, object>> WebAPIPost(string url, string postData, string ticket)
        {
            // The body is sent as JSON with a UTF-8 charset.
            HttpContent httpContent = new StringContent(postData);
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            httpContent.Headers.ContentType.CharSet = "utf-8";

            return await VisitWebAPI(true, url, ticket, httpContent);
        }

        /// <summary>
        /// 访问API
        /// </summary>
        /// <param name="isPost">是否Post</param>
        /// <param name="url">地址</param>
        /// <param name="ticket">ticket</param>
        /// <param name="httpContent">PostData</param>
        /// <returns></returns>
        private static async Task<Dictionary<string, object>> VisitWebAPI(bool isPost, string url, string ticket, HttpContent httpContent = null)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            string result = string.Empty;

            StateCode stateCode = StateCode.UnKnow;
            string message = string.Empty;

            // A new client is created per request, and url is resolved against URL.Base.
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new System.Uri(URL.Base);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The timeout is 10 minutes plus 60 seconds, so requests time out after 11
                // minutes.
                httpClient.Timeout = new System.TimeSpan(0, 10, 60);
                // Every request carries the ticket, which may be empty, and the app id.
                httpClient.DefaultRequestHeaders.Add("ticket", ticket);
                httpClient.DefaultRequestHeaders.Add("appid", AppData.AppID);

                try
                {
                    HttpResponseMessage response = null;

                    // The request runs on the thread pool and blocks there on Result. Any
                    // exception inside is swallowed, which leaves response null.
                    await Task.Run(() =>
                    {
                        try
                        {
                            if (isPost)
                            {
                                response = httpClient.PostAsync(url, httpContent).Result;
                            }
                            else
                            {
                                response = httpClient.GetAsync(url).Result;
                            }
                        }
                        catch { }
                    });

                    if (response == null)
                    {
                        // Failed sends and timeouts swallowed above end up here.
                        stateCode = StateCode.NoResponse;
                        message = "No Response.";
                    }
                    else if (response.IsSuccessStatusCode)
                    {
                        // 如果服务器返回的是非JSON数据流，则尝试将其保存为文件
                        if (response.Content.Headers.ContentType.MediaType == "application/octet-stream")
                        {
                            // A binary reply is saved to disk and replaced by a JSON body holding
                            // the download code in the form {'code':N}. Json.NET accepts the
                            // single quotes when TranslateResponse parses it.
                            StateCode downloadstate = await GetDownLoadedDocument(response);
                            result = $"{{'code':{(int)downloadstate}}}";
                        }
                        else
                        {
                            result = response.Content.ReadAsStringAsync().Result;
                        }

                        // OK here means only that the HTTP exchange succeeded; the server's own
                        // code is read later from the body.
                        stateCode = StateCode.OK;
                    }
                    else
                    {
                        // A non-success reply keeps the status name, for example NotFound, as its
                        // message.
                        message = response.StatusCode.ToString();
                        stateCode = StateCode.Failed;
                    }
                }
                catch (System.Exception ex)
                {
                    // The innermost exception's message is the one reported.
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    message = ex.Message;
                    stateCode = StateCode.Failed;
                }
            }

            // The dictionary always holds these three keys, which TranslateResponse reads by name.
            dictionary.Add("Response", result);
            dictionary.Add("StateCode", stateCode);
            dictionary.Add("Message", message);

            return dictionary;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <returns></returns>
        internal static async Task<StateCode> GetDownLoadedDocument(HttpResponseMessage response)
        {
            // 获取响应的流
            var stream = await response.Content.ReadAsStreamAsync();

            // Disposing the reader at the end of this block also closes the response stream.
            using (new StreamReader(stream))
            {
                // Every download is written under the same name in the temp folder under
                // AppData.AppPath, and FileMode.Create overwrites any earlier file.
                string fileName = "example.pdf";
                string fileDirectory = AppData.AppPath + @"temp\";
                if (!Directory.Exists(fileDirectory))
                {
                    Directory.CreateDirectory(fileDirectory);
                }

                string path = Path.Combine(fileDirectory, fileName);

                // 保存文件
                using (FileStream fileStream = new FileStream(path, FileMode.Create))
                {
                    stream.CopyTo(fileStream);
                }

                Console.WriteLine("文件下载成功，文件路径: " + path);
            }

            // Reaching here returns DownloadOK; directory and file errors propagate to the caller
            // as exceptions.
            return StateCode.DownloadOK;
        }
    }
}
