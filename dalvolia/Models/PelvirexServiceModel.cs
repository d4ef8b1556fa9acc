using System;

namespace dalvolia.Models
{
    /// <summary>
    /// Web Url 要求傳送的 JSON Token
    /// </summary>
    public class clsWebUrlToken
    {
        /// <summary>
        /// App 來源，Android or IOS
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 設備識別號
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// 推播權杖識別號
        /// </summary>
        public string FCMToken { get; set; }

        /// <summary>
        /// Android or IOS 版本號碼
        /// </summary>
        public string Version { get; set; }


    }

    /// <summary>
    /// WebView 與 js 交換訊息的類別
    /// </summary>
    public class clsWebViewData
    {
        /// <summary>
        /// WebView 與 js 交換訊息的類別
        /// </summary>
        public clsWebViewData()
        {


        }

        /// <summary>
        /// Tells the receiver how Content should be read.
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Typed as object, so its shape depends on Command once JSON is deserialized.
        /// </summary>
        public object Content { get; set; }
    }

    /// <summary>
    /// 分享提示語的類別
    /// </summary>
    public class clsShareCode
    {
        /// <summary>
        /// 分享提示語類別
        /// </summary>
        public clsShareCode()
        {


        }

        /// <summary>
        /// The meaning of Type is set by the page scripts that build this object, not here.
        /// </summary>
        public string Type { get; set; }
        public string Title { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }
    }



    /// <summary>
    /// 生物驗證的類別
    /// </summary>
    public class clsBiometrics
    {
        /// <summary>
        /// 生物驗證類別
        /// </summary>
        public clsBiometrics()
        {


        }

        /// <summary>
        /// Result of the biometric check as passed between the app and the page.
        /// </summary>
        public string ResultCode { get; set; }

        public string ResultMessage { get; set; }
    }
}
