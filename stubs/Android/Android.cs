// Stand-in for the phone's Android and Java APIs (Mono.Android), which this machine doesn't have: the members that the
// Android head calls, with their real names, doing what the phone does for them, and what the phone shows printed as a tagged line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>
    /// The main thread's queue: work posted from any thread runs in order on the thread that runs the loop.
    /// </summary>
    public sealed class Looper
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static int mainThreadId;

        /// <summary>
        /// Runs after each piece of work, so the screen follows what it changed.
        /// </summary>
        internal static Action AfterEach;

        public static bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        public static void Prepare()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
        }

        public static void Post(Action action)
        {
            Queue.Add(action);
        }

        /// <summary>
        /// Runs the posted work until none has come for a fifth of a second.
        /// </summary>
        public static void RunUntilIdle()
        {
            while (Queue.TryTake(out var action, 200))
            {
                action();
                AfterEach?.Invoke();
            }
        }
    }
}

namespace Android.Content
{
    public class Context
    {
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public string Action { get; set; }

        public string DataString { get; set; }
    }
}

namespace Android.Views
{
    public class WindowManagerLayoutParams
    {
        /// <summary>
        /// -1 is Android's "no override": the phone's own setting.
        /// </summary>
        public float ScreenBrightness { get; set; } = -1;
    }

    public class Window
    {
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        public WindowManagerLayoutParams Attributes
        {
            get => attributes;
            set
            {
                attributes = value;
                Console.WriteLine($"[brightness] {value.ScreenBrightness}");
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string[] DataSchemes { get; set; }

        public string[] DataHosts { get; set; }
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            IsFinishing = true;
            Console.WriteLine("[app] finished");
        }
    }

    /// <summary>
    /// How the system drives an activity through its life.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnStart(Activity activity) => activity.OnStart();

        public void CallActivityOnStop(Activity activity) => activity.OnStop();

        public void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();

        public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.OnNewIntent(intent);
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    /// <summary>
    /// The site itself is not fetched: a load prints which URL it is.
    /// </summary>
    public class WebView
    {
        readonly List<string> history = new List<string>();
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        WebViewClient client = new WebViewClient();

        public WebView(Context context)
        {
        }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => interfaces[interfaceName] = obj;

        public void RemoveJavascriptInterface(string interfaceName) => interfaces.Remove(interfaceName);

        /// <summary>
        /// Every load, from a link or from the app, asks the client first and is dropped where the client takes it.
        /// </summary>
        public void LoadUrl(string url)
        {
            if (client.ShouldOverrideUrlLoading(this, url))
            {
                return;
            }
            history.Add(url);
            Console.WriteLine($"[web] {url}");
            client.OnPageFinished(this, url);
        }

        public bool CanGoBack() => history.Count > 1;

        public void GoBack()
        {
            if (CanGoBack())
            {
                history.RemoveAt(history.Count - 1);
                Console.WriteLine($"[web] back to {history[history.Count - 1]}");
                client.OnPageFinished(this, history[history.Count - 1]);
            }
        }

        /// <summary>
        /// A page without a result answers null.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Console.WriteLine($"[js] {script}");
            resultCallback?.OnReceiveValue(null);
        }

        /// <summary>
        /// The page's script calls NAME.METHOD(text) on an interface added with AddJavascriptInterface.
        /// </summary>
        public void CallInterface(string name, string method, string text)
        {
            var target = interfaces.GetValueOrDefault(name);
            var exported = target?.GetType().GetMethods().FirstOrDefault(m => m.IsDefined(typeof(JavascriptInterfaceAttribute)) && m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method);
            if (exported == null)
            {
                Console.WriteLine($"[js] TypeError: {name}.{method} is not a function");
                return;
            }
            exported.Invoke(target, new object[] { text });
        }
    }
}
