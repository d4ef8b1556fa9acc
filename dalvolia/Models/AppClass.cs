/*
 * Looks up a single URL from the ServiceList API, with a blocking and an awaitable method that run
 * the same steps. Each posts a request with TypeID "SYS" to PelvirexAPI.ApiUrl, and retries once
 * against ApiUrl2 when the first call throws or returns nothing. It then deserializes the JSON,
 * finds the ServiceGroup whose GroupName upper-cases to APPWEBURL, and returns the trimmed Content
 * of the first ServiceList row with that GroupID. When both calls fail or return empty text, the
 * result is an empty string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace dalvolia.Models
{
    public class AppClass
    {
        /// <summary>
        /// 同步應用程式結盟網址
        /// </summary> 
        public string SyncGetAppWebUrl()

        {

            // A new service object is created on each call, so separate lookups share nothing.
            var service = new Services.PelvirexService();

            //取得結盟網址
            string method = "app/api/app/standard/v1/ServiceList";

            app_standard_v1_ServiceList_RequestData objData = new app_standard_v1_ServiceList_RequestData()
            {

                TypeID = "SYS"

            };

            string content = string.Empty;

            // Any exception from the first endpoint is discarded, so a failure looks the same as
            // an empty reply and leads to the fallback below.
            try
            {

                content = service.SyncPelvirexService(Services.PelvirexService.HttpMethod.POST, PelvirexAPI.ApiUrl, method, objData);

            }

            catch
            {
   

            }

            if (string.IsNullOrEmpty(content))

            {

                try

                {
            
                    content = service.SyncPelvirexService(Services.PelvirexService.HttpMethod.POST, PelvirexAPI.ApiUrl2, method, objData);

                }

                catch
                {
            

                }

            }

            if (!string.IsNullOrEmpty(content))

            {

                // Example: groups [{GroupID 4, GroupName "AppWebUrl"}] and services [{GroupID 4,
                // Content " abc "}] yield "abc". If no group matches, or no service row has that
                // GroupID, First throws InvalidOperationException, which is not caught here.
                app_standard_v1_ServiceList obj = Newtonsoft.Json.JsonConvert.DeserializeObject<app_standard_v1_ServiceList>(content);

                //依客戶端目前需求，找回需要的欄位,群組名稱(ServiceGroup)GroupName 結盟網址：AppWebURL

                //取得欄位群組識別號(GroupID)
                long GroupID = obj.ServiceGroup
                                        .Where(row => row.GroupName.ToUpper().Equals("APPWEBURL"))
                                        .Select(row => row.GroupID)
                                        .First();

                //取得結盟網址
                return obj.ServiceList
                            .Where(row => row.GroupID == GroupID)
                            .Select(row => row.Content.Trim())
                            .First();

            }

            return string.Empty;

        }
        /// <summary>
        /// 異步應用程式結盟網址
        /// </summary>
        public async Task<string> AsyncGetAppWebUrl()

        {

            var service = new Services.PelvirexService();

            //取得結盟網址
            string method = "app/api/app/standard/v1/ServiceList";

            app_standard_v1_ServiceList_RequestData objData = new app_standard_v1_ServiceList_RequestData()
            {

                TypeID = "SYS"

            };

            string content = string.Empty;

            try
            {

                content = await service.AsyncPelvirexService(Services.PelvirexService.HttpMethod.POST, PelvirexAPI.ApiUrl, method, objData);

            }

            catch
            {


            }

            // The fallback runs only when the first await produced null or empty text; a non-empty
            // reply that cannot be used is not retried.
            if (string.IsNullOrEmpty(content))

            {

                try

                {

                    content = await service.AsyncPelvirexService(Services.PelvirexService.HttpMethod.POST, PelvirexAPI.ApiUrl2, method, objData);

                }

                catch
                {


                }

            }

            if (!string.IsNullOrEmpty(content))

            {

                app_standard_v1_ServiceList obj = Newtonsoft.Json.JsonConvert.DeserializeObject<app_standard_v1_ServiceList>(content);

                //依客戶端目前需求，找回需要的欄位,群組名稱(ServiceGroup)GroupName 結盟網址：AppWebURL

                //取得欄位群組識別號(GroupID)
                long GroupID = obj.ServiceGroup
                                        .Where(row => row.GroupName.ToUpper().Equals("APPWEBURL"))
                                        .Select(row => row.GroupID)
                                        .First();

                //取得結盟網址
                return obj.ServiceList
                            .Where(row => row.GroupID == GroupID)
                            .Select(row => row.Content.Trim())
                            .First();

            }

            // Reached only when both endpoints failed or returned empty text.
            return string.Empty;


        }


    }
}
