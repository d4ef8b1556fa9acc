using System.Collections.Generic;

namespace dalvolia.Models
{
    public class RequestBody
    {
        public object RequestData { get; set; }
    }

    /// <summary>
    /// ResponseNo "0000" means success. ResponseData holds the encrypted payload. ResponseNa is
    /// never read by the service.
    /// </summary>
    public class ResponseBody
    {
        public string ResponseNo { get; set; }
        public string ResponseNa { get; set; }
        public string ResponseData { get; set; }
    }
    #region AppActivitiy
    /// <summary>
    /// Request for a service list. TypeID picks which list is returned.
    /// </summary>
    public class app_standard_v1_ServiceList_RequestData
    {
        /// <summary>
        /// T001：點子空間
        /// T002：活動直播
        /// </summary>
        public string TypeID { get; set; }
    }

    /// <summary>
    /// ServiceGroup and ServiceList start as empty lists, so they are never null when the JSON
    /// leaves them out.
    /// </summary>
    public class app_standard_v1_ServiceList
    {
        /// <summary>
        /// T001：點子空間
        /// T002：活動直播
        /// </summary>
        public string TypeID { get; set; }
        /// <summary>
        /// 點子空間
        /// 活動直播
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// 預設背景圖
        /// </summary>
        public string DefaultImage { get; set; }
        /// <summary>
        /// 服務分組
        /// </summary>
        public List<AppServiceGroup> ServiceGroup { get; set; } = new List<AppServiceGroup>();
        /// <summary>
        /// 服務項目
        /// </summary>
        public List<AppService> ServiceList { get; set; } = new List<AppService>();
    }

    public class AppServiceGroup
    {
        /// <summary>
        /// 服務分組編號
        /// </summary>
        public long GroupID { get; set; }
        /// <summary>
        /// 服務分組名稱
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 文字前景色
        /// </summary>
        public string ForeColor { get; set; }
        /// <summary>
        /// 文字背景色
        /// </summary>
        public string BackColor { get; set; }
        /// <summary>
        /// 預設背景圖
        /// </summary>
        public string DefaultImage { get; set; }
    }

    /// <summary>
    /// Each item joins its group through GroupID, matching AppServiceGroup.GroupID. RankNumber sets
    /// the display order.
    /// </summary>
    public class AppService
    {
        /// <summary>
        /// 服務項目編號
        /// </summary>
        public long ServiceID { get; set; }
        /// <summary>
        /// 服務分組編號
        /// </summary>
        public long GroupID { get; set; }
        /// <summary>
        /// OU：開啟外部連結
        /// INNER：開啟瀏覽器
        /// IFRAME：開啟視窗中
        /// </summary>
        public string ViewMode { get; set; }
        /// <summary>
        /// 服務標題
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 服務標題背景圖
        /// </summary>
        public string TitleImage { get; set; }
        /// <summary>
        /// 點子內容簡短描述
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 服務內容背景圖
        /// </summary>
        public string ContentImage { get; set; }
        /// <summary>
        /// 排序號碼
        /// </summary>
        public int RankNumber { get; set; }
    }
    #endregion
}
