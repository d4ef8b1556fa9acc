/*
 * Renders HybridWebView on Android and connects its page's scripts to C#. Attaching an element
 * registers a JSBridge as jsBridge, whose invokeAction hands the page's text to the element. It
 * also sets a client that defines invokeCSharpAction after each finished page, gives the element
 * an EvaluateJavascript delegate and loads its Uri. Detaching removes the interface and calls
 * Cleanup on the old element.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using dalvolia.Controls;
using dalvolia.Droid;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace dalvolia.Droid
{
    public class HybridWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Page scripts call invokeCSharpAction(data), which only forwards to the jsBridge
        /// interface registered below.
        /// </summary>
        const string JavascriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                ((HybridWebView)e.OldElement).Cleanup();
            }
            if (e.NewElement != null)
            {
                var hybridWebView = (HybridWebView)e.NewElement;
                Control.SetWebViewClient(new JavascriptWebViewClient(this, $"javascript: {JavascriptFunction}"));
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                // 在頁面執行 js，回傳其結果
                hybridWebView.EvaluateJavascript = (js) =>
                {
                    var result = new TaskCompletionSource<string>();
                    // Android WebView calls must run on the main thread; the task completes only
                    // when the callback delivers the result text, or null.
                    Device.BeginInvokeOnMainThread(() => Control.EvaluateJavascript(js, new JavascriptCallback(result.SetResult)));
                    return result.Task;
                };
                Control.LoadUrl(hybridWebView.Uri);
            }
        }
    }

    /// <summary>
    /// 頁面載入完成後加入 invokeCSharpAction 函式
    /// </summary>
    public class JavascriptWebViewClient : FormsWebViewClient
    {
        readonly string javascript;

        public JavascriptWebViewClient(HybridWebViewRenderer renderer, string javascript) : base(renderer)
        {
            this.javascript = javascript;
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // A newly loaded page starts without earlier script definitions, so the function is
            // defined again after every load; no result is wanted.
            view.EvaluateJavascript(javascript, null);
        }
    }

    /// <summary>
    /// js 呼叫 jsBridge.invokeAction(data) 交給 HybridWebView
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// The reference is weak so that the interface object held by the web view does not keep
        /// the renderer alive.
        /// </summary>
        readonly WeakReference<HybridWebViewRenderer> hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            // A call is dropped if it arrives after the renderer was collected, or while its
            // element is null or not a HybridWebView.
            if (hybridWebViewRenderer.TryGetTarget(out var hybridRenderer) && hybridRenderer.Element is HybridWebView hybridWebView)
            {
                hybridWebView.InvokeAction(data);
            }
        }
    }

    public class JavascriptCallback : Java.Lang.Object, IValueCallback
    {
        readonly Action<string> callback;

        public JavascriptCallback(Action<string> callback)
        {
            this.callback = callback;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            callback?.Invoke(value?.ToString());
        }
    }
}
