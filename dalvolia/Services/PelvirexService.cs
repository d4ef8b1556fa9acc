/*
 * Sends JSON requests to the Pelvirex web API and unwraps its replies, in an async and a blocking
 * variant that follow the same steps. The request is wrapped in RequestBody and serialized. The
 * private sender signs the request and sends the signature in the ts, t and s headers. It returns
 * the body of a success response, or an empty string on any failure. The public wrapper expects a
 * ResponseBody whose ResponseData is AES-encrypted JSON; it decrypts and re-serializes that data.
 * On any failure it throws an exception whose message starts with an error code.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace dalvolia.Services
{
    public class PelvirexService
    {
        /// <summary>
        /// Declared inside the class, so it shadows System.Net.Http.HttpMethod here; any value
        /// outside the five cases falls back to POST.
        /// </summary>
        public enum HttpMethod
        {
            GET,
            POST,
            PUT,
            PATCH,
            DELETE
        }

        public PelvirexService()
        {
        }

        #region Web Api Client

        /// <summary>
        /// Exceptions inside the try are swallowed and give an empty string, as does a non-success
        /// status; the public wrapper turns empty into code 8000.
        /// </summary>
        private async Task<string> AsyncPelvirexAPI(HttpMethod httpMethod, string apiUrl, string apiMethod, string request)
        {
            var content = string.Empty;
            using (var client = new HttpClient())
            {
                try
                {
                    // Example: apiUrl "base" with apiMethod "m" gives "base/m"; an empty apiMethod
                    // adds no slash.
                    var url = apiUrl + (string.IsNullOrEmpty(apiMethod) ? "" : "/") + apiMethod;

                    // Spaces, CRLF and tabs are removed before encryption, including spaces inside
                    // string values, so the signed text can differ from the JSON actually sent.
                    var encryptedRequest = Models.PelvirexAPI.EncryptAES256_STD(request.Replace(" ", "").Replace("\r\n", "").Replace("\t", ""), Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiKey), Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiIV));

                    var ts = Models.PelvirexAPI.GetTimestamp();
                    // The signature input is timestamp + API token + salt key + encrypted request
                    // with no separators; any change in order changes every signature.
                    var signature = Models.PelvirexAPI.EncryptSHA512_X2(ts + Models.PelvirexAPI.ApiToken + Models.PelvirexAPI.ApiSaltKey + encryptedRequest);

                    client.Timeout = TimeSpan.FromSeconds(30);
                    // Default headers are per call here, since each call creates its own
                    // HttpClient.
                    client.DefaultRequestHeaders.Add("ts", ts);
                    client.DefaultRequestHeaders.Add("t", Models.PelvirexAPI.ApiToken);
                    client.DefaultRequestHeaders.Add("s", signature);

                    // The body sent is the plain request JSON; only the signature uses the
                    // encrypted form.
                    HttpContent requestContent = new StringContent(request, Encoding.UTF8, "application/json");

                    HttpResponseMessage response;
                    // GET and DELETE send no body, but their signature still covers the request
                    // JSON.
                    switch (httpMethod)
                    {
                        case HttpMethod.GET:
                            response = await client.GetAsync(url);
                            break;
                        case HttpMethod.POST:
                            response = await client.PostAsync(url, requestContent);
                            break;
                        case HttpMethod.PUT:
                            response = await client.PutAsync(url, requestContent);
                            break;
                        case HttpMethod.PATCH:
                            response = await client.PatchAsync(url, requestContent);
                            break;
                        case HttpMethod.DELETE:
                            response = await client.DeleteAsync(url);
                            break;
                        default:
                            response = await client.PostAsync(url, requestContent);
                            break;
                    }

                    // A non-success status leaves content empty, so the status code itself is not
                    // passed on.
                    if (response.IsSuccessStatusCode)
                    {
                        content = await response.Content.ReadAsStringAsync();
                    }
                }
                catch { }
            }
            return content;
        }

        /// <summary>
        /// Wraps requestData as {"RequestData": ...} before sending.
        /// </summary>
        public async Task<string> AsyncPelvirexService(HttpMethod httpMethod, string apiUrl, string apiMethod, object requestData)
        {
            var requestBody = new Models.RequestBody
            {
                RequestData = requestData
            };

            var result = await AsyncPelvirexAPI(httpMethod, apiUrl, apiMethod, JsonConvert.SerializeObject(requestBody));

            var data = string.Empty;
            var errCode = string.Empty;
            var errMsg = string.Empty;

            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    var apiResult = JsonConvert.DeserializeObject<Models.ResponseBody>(result);
                    // Success needs ResponseNo "0000" and non-empty ResponseData; otherwise
                    // ResponseNo becomes the error code, so "0000" with empty data throws with
                    // code "0000".
                    if (apiResult.ResponseNo.Equals("0000") && !string.IsNullOrEmpty(apiResult.ResponseData))
                    {
                        // Decrypts with the same key and IV, parses the JSON and turns it back
                        // into a string. Null results or parse failures throw and become 8100, as
                        // does a null ResponseNo. 8200 marks JSON whose string form is empty, such
                        // as "".
                        data = JsonConvert.DeserializeObject(Models.PelvirexAPI.DecryptAES256_STD(apiResult.ResponseData, Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiKey), Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiIV))).ToString();
                        if (string.IsNullOrEmpty(data))
                        {
                            errCode = "8200";
                        }
                    }
                    else
                    {
                        errCode = apiResult.ResponseNo;
                    }
                }
                catch
                {
                    errCode = "8100";
                }
            }
            else
            {
                errCode = "8000";
            }

            if (string.IsNullOrEmpty(errCode))
            {
                return data;
            }
            else
            {
                // errMsg is never filled, so the message reads e.g. "8000｜"; the code is the text
                // before the full-width bar.
                throw new Exception(errCode + "｜" + errMsg);
            }
        }
        #endregion

        #region Web Api Sync

        /// <summary>
        /// Same steps as AsyncPelvirexAPI, but blocks the calling thread on .Result, with a
        /// 60-second timeout instead of 30.
        /// </summary>
        private string SyncPelvirexAPI(HttpMethod httpMethod, string apiUrl, string apiMethod, string request)
        {
            var content = string.Empty;
            using (var client = new HttpClient())
            {
                try
                {
                    var url = apiUrl + (string.IsNullOrEmpty(apiMethod) ? "" : "/") + apiMethod;

                    var encryptedRequest = Models.PelvirexAPI.EncryptAES256_STD(request.Replace(" ", "").Replace("\r\n", "").Replace("\t", ""), Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiKey), Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiIV));

                    var ts = Models.PelvirexAPI.GetTimestamp();
                    var signature = Models.PelvirexAPI.EncryptSHA512_X2(ts + Models.PelvirexAPI.ApiToken + Models.PelvirexAPI.ApiSaltKey + encryptedRequest);

                    client.Timeout = TimeSpan.FromSeconds(60);
                    client.DefaultRequestHeaders.Add("ts", ts);
                    client.DefaultRequestHeaders.Add("t", Models.PelvirexAPI.ApiToken);
                    client.DefaultRequestHeaders.Add("s", signature);

                    HttpContent requestContent = new StringContent(request, Encoding.UTF8, "application/json");

                    HttpResponseMessage response;
                    switch (httpMethod)
                    {
                        case HttpMethod.GET:
                            response = client.GetAsync(url).Result;
                            break;
                        case HttpMethod.POST:
                            response = client.PostAsync(url, requestContent).Result;
                            break;
                        case HttpMethod.PUT:
                            response = client.PutAsync(url, requestContent).Result;
                            break;
                        case HttpMethod.PATCH:
                            response = client.PatchAsync(url, requestContent).Result;
                            break;
                        case HttpMethod.DELETE:
                            response = client.DeleteAsync(url).Result;
                            break;
                        default:
                            response = client.PostAsync(url, requestContent).Result;
                            break;
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        content = response.Content.ReadAsStringAsync().Result;
                    }
                }
                catch { }
            }
            return content;
        }

        /// <summary>
        /// Same unwrapping and error codes as AsyncPelvirexService, returned or thrown on the
        /// calling thread.
        /// </summary>
        public string SyncPelvirexService(HttpMethod httpMethod, string apiUrl, string apiMethod, object requestData)
        {
            var requestBody = new Models.RequestBody
            {
                RequestData = requestData
            };

            var result = SyncPelvirexAPI(httpMethod, apiUrl, apiMethod, JsonConvert.SerializeObject(requestBody));

            var data = string.Empty;
            var errCode = string.Empty;
            var errMsg = string.Empty;

            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    var apiResult = JsonConvert.DeserializeObject<Models.ResponseBody>(result);
                    if (apiResult.ResponseNo.Equals("0000") && !string.IsNullOrEmpty(apiResult.ResponseData))
                    {
                        data = JsonConvert.DeserializeObject(Models.PelvirexAPI.DecryptAES256_STD(apiResult.ResponseData, Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiKey), Models.PelvirexAPI.Base64Decode(Models.PelvirexAPI.ApiIV))).ToString();
                        if (string.IsNullOrEmpty(data))
                        {
                            errCode = "8200";
                        }
                    }
                    else
                    {
                        errCode = apiResult.ResponseNo;
                    }
                }
                catch
                {
                    errCode = "8100";
                }
            }
            else
            {
                errCode = "8000";
            }

            if (string.IsNullOrEmpty(errCode))
            {
                return data;
            }
            else
            {
                throw new Exception(errCode + "｜" + errMsg);
            }
        }
        #endregion
    }
}
