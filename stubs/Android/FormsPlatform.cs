// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), which needs the phone: the members that the
// Android head calls, with their real names, and the platform's work behind them: the main thread, renderers found through
// [assembly: ExportRenderer], pages marked IsPlatformEnabled, alerts shown and answered, app links and the app's life.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Xamarin.Forms' Forms.Init also sets up the activity context, resources and many
        /// services; this stub only installs the platform services and registers the ExportRenderer
        /// handlers.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, AndroidPlatformServices>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    class AndroidPlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        public bool IsInvokeRequired => !Looper.IsMainThread;

        /// <summary>
        /// Always Light here; Xamarin.Forms reads the phone's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.Post(action);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => Looper.Post(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        /// <summary>
        /// Only printed here; Xamarin.Forms starts an activity to view the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

        /// <summary>
        /// Every size and element gets 14 here, while Xamarin.Forms gives each NamedSize its own
        /// size.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        /// <summary>
        /// Color.Default for any name here; Xamarin.Forms looks up Android's named colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// An empty request here; Xamarin.Forms measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public void QuitApplication() => throw new NotSupportedException();

        public Ticker CreateTicker() => throw new NotSupportedException();

        /// <summary>
        /// Both hashes throw here; Xamarin.Forms computes them.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        /// <summary>
        /// Throws here; Xamarin.Forms downloads the stream.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
    }

    /// <summary>
    /// What the phone shows: a renderer for the web view of every page in the navigation stack, and the alerts on screen.
    /// </summary>
    public static class Platform
    {
        static readonly Dictionary<WebView, WebViewRenderer> Renderers = new Dictionary<WebView, WebViewRenderer>();
        static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        static Context context;

        /// <summary>
        /// Gives a renderer only for web views and null for any other element; Xamarin.Forms gives
        /// the renderer of every rendered element.
        /// </summary>
        public static WebViewRenderer GetRenderer(VisualElement element) => element is WebView view ? Renderers.GetValueOrDefault(view) : null;

        /// <summary>
        /// Presses the accept (true) or cancel (false) button of the alert on top.
        /// </summary>
        public static void AnswerAlert(bool accept)
        {
            if (Alerts.Count > 0)
            {
                var alert = Alerts[Alerts.Count - 1];
                Alerts.Remove(alert);
                alert.SetResult(accept);
            }
        }

        internal static void Attach(FormsAppCompatActivity activity)
        {
            context = activity;
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Add(alert);
                Console.WriteLine($"[alert] {alert.Title} | {alert.Message} | {string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}");
            });
            Looper.AfterEach = Update;
        }

        internal static void Detach(FormsAppCompatActivity activity)
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(activity, Page.AlertSignalName);
            Looper.AfterEach = null;
            Alerts.Clear();
            foreach (var renderer in Renderers.Values)
            {
                renderer.SetElement(null);
            }
            Renderers.Clear();
        }

        /// <summary>
        /// Follows the pages: new web views get a renderer, and the renderers of those that went are told so.
        /// </summary>
        static void Update()
        {
            var root = Application.Current?.MainPage;
            var pages = new List<Page> { root };
            if (root is NavigationPage navigation)
            {
                pages.AddRange(navigation.Navigation.NavigationStack);
            }
            var views = new List<WebView>();
            foreach (var page in pages.Where(p => p != null))
            {
                page.IsPlatformEnabled = true;
                Collect(page, views);
            }
            foreach (var gone in Renderers.Keys.Except(views).ToList())
            {
                Renderers[gone].SetElement(null);
                Renderers.Remove(gone);
            }
            // Only web views get renderers in this stub; Xamarin.Forms renders every element of
            // the page.
            foreach (var view in views.Where(v => !Renderers.ContainsKey(v)))
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IRegisterable>(view, context) as WebViewRenderer ?? new WebViewRenderer(context);
                Renderers[view] = renderer;
                renderer.SetElement(view);
            }
        }

        static void Collect(Element element, List<WebView> views)
        {
            if (element is WebView view)
            {
                views.Add(view);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, views);
            }
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool started;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Platform.Attach(this);
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) => Console.WriteLine($"[page] pushed {e.Page.Title}");
                navigation.Popped += (s, e) => Console.WriteLine($"[page] popped {e.Page.Title}");
                // As on the phone, a pop ends with its animation, on a later turn of the main thread.
                ((INavigationPageController)navigation).PopRequested += (s, e) =>
                {
                    var animation = new TaskCompletionSource<bool>();
                    Looper.Post(() => animation.SetResult(true));
                    e.Task = animation.Task;
                };
            }
            CheckForAppLink(Intent);
        }

        protected internal override void OnStart()
        {
            if (started)
            {
                application.SendResume();
            }
            else
            {
                started = true;
                application.SendStart();
            }
        }

        protected internal override void OnStop() => application.SendSleep();

        protected internal override void OnDestroy() => Platform.Detach(this);

        protected internal override void OnNewIntent(Intent intent) => CheckForAppLink(intent);

        public override void OnBackPressed()
        {
            if (!application.MainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }

        void CheckForAppLink(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && !string.IsNullOrEmpty(intent.DataString))
            {
                application.SendOnAppLinkRequestReceived(new Uri(intent.DataString));
            }
        }
    }

    public class WebViewRenderer : IRegisterable, IWebViewDelegate
    {
        readonly Context context;

        public WebViewRenderer(Context context)
        {
            this.context = context;
        }

        public global::Android.Webkit.WebView Control { get; private set; }

        public WebView Element { get; private set; }

        internal IWebViewController ElementController => Element;

        internal void SetElement(WebView element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<WebView>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
                ((IWebViewController)e.OldElement).GoBackRequested -= OnGoBackRequested;
            }
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    Control = new global::Android.Webkit.WebView(context);
                    Control.SetWebViewClient(new FormsWebViewClient(this));
                }
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
                ((IWebViewController)e.NewElement).GoBackRequested += OnGoBackRequested;
                e.NewElement.Source?.Load(this);
            }
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Element.Source?.Load(this);
            }
        }

        void OnGoBackRequested(object sender, EventArgs e)
        {
            Control.GoBack();
            ElementController.CanGoBack = Control.CanGoBack();
        }

        public void LoadUrl(string url) => Control.LoadUrl(url);

        /// <summary>
        /// The HTML is never loaded here, so no Navigated follows; Xamarin.Forms loads it with the
        /// base URL.
        /// </summary>
        public void LoadHtml(string html, string baseUrl) => Console.WriteLine($"[web] html {baseUrl}");
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        readonly WebViewRenderer renderer;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>
        /// Raises the element's Navigating; a cancelled navigation is taken here and not loaded.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            renderer.ElementController?.SendNavigating(args);
            return args.Cancel;
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            var controller = renderer.ElementController;
            if (controller != null)
            {
                controller.CanGoBack = view.CanGoBack();
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
            }
        }
    }
}
