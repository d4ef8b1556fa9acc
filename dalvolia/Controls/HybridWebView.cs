/*
 * Extends the Xamarin.Forms WebView with a bindable Uri string, a bindable slot for a function
 * that runs JavaScript and returns its result as a string, and one stored callback for messages
 * from page script. RegisterAction stores the callback, InvokeAction forwards a string to it, and
 * Cleanup drops it, so later InvokeAction calls do nothing.
 */
using System;

using Xamarin.Forms;

namespace dalvolia.Controls
{
    public class HybridWebView : WebView
    {
        /// <summary>
        /// Holds at most one callback; a second RegisterAction replaces the first rather than
        /// adding to it.
        /// </summary>
        Action<string> action;
        /// <summary>
        /// 網址Binding屬性
        /// </summary>
        public static readonly BindableProperty UriProperty =
        BindableProperty.Create(propertyName: "Uri",
                                  returnType: typeof(string),
                                  declaringType: typeof(HybridWebView),
                                  defaultValue: default(string));
        /// <summary>
        /// 呼叫 js 函式 Binding 屬性
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty =
        BindableProperty.Create(
        propertyName: "EvaluateJavascript",
        returnType: typeof(Func<string, System.Threading.Tasks.Task<string>>),
        declaringType: typeof(HybridWebView),
        defaultBindingMode: BindingMode.OneWayToSource);
        /// <summary>
        /// 呼叫 js 函式
        /// </summary>
        public Func<string, System.Threading.Tasks.Task<string>> EvaluateJavascript
        {
            // With OneWayToSource binding, a function assigned through this property is pushed to
            // the bound source; until something assigns it, the getter returns null.
            get { return (Func<string, System.Threading.Tasks.Task<string>>)base.GetValue(EvaluateJavascriptProperty); }
            set { base.SetValue(EvaluateJavascriptProperty, value); }
        }

        /// <summary>
        /// 網址 Binding 屬性
        /// </summary>
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// 註冊 js 觸發的事件
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        /// <summary>
        /// 清除 註冊 js 觸發的事件
        /// </summary>
        public void Cleanup()
        {
            action = null;
        }

        /// <summary>
        ///處理js的函式
        /// </summary>
        public void InvokeAction(string data)
        {
            // Null data or no registered callback makes the call a no-op, while an empty string is
            // still delivered.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }

}
