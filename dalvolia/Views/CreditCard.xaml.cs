/*
 * Shows the card payment page in a hybrid web view pushed directly above MainPage. It hands
 * control back when the flow navigates to a URL containing RETEXVIEWMODE=HOME. That URL is loaded
 * into a fresh web view on the page below, and this page is popped. The toolbar back button is
 * hidden while a navigation runs.
 */
using Xamarin.Forms;

namespace dalvolia.Views
{
    public partial class CreditCard : ContentPage
    {
        public Controls.HybridWebView WebViewApp;
        public CreditCard(string SourceUrl)
        {
            Title = "信用卡付款";
            NavigationPage.SetIconColor(this, Color.FromHex("#707070"));

            string viewMode = "RETEXVIEWMODE=HOME";

            WebViewApp = new Controls.HybridWebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Uri = SourceUrl,
            };

            WebViewApp.Navigating += async (s, e) =>
            {
                // Hidden from the start of each navigation until Navigated fires, so the toolbar
                // offers no way back mid-load.
                NavigationPage.SetHasBackButton(this, false);
                if (e.Url.IndexOf(viewMode) >= 0)
                {
                    // Cancel is set before the first await, while the web view still waits on this
                    // event, and even if the hand-off throws, so this web view never loads the
                    // home URL.
                    e.Cancel = true;
                    try
                    {
                        var stacks = ((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack;
                        // The page just below this one; the stack [MainPage, CreditCard] gives
                        // index 0. A page there that is not a MainPage yields null, and the catch
                        // ends the hand-off without popping.
                        var targetIndex = stacks.Count - 2;

                        MainPage mainPage = stacks[targetIndex] as MainPage;
                        mainPage.OpenLoading("show");
                        mainPage.Content = mainPage.MainPageInitial(e.Url);

                        await Navigation.PopAsync();
                    }
                    catch (System.Exception) { }
                }
            };

            WebViewApp.Navigated += (s, e) =>
            {
                NavigationPage.SetHasBackButton(this, true);
            };

            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    WebViewApp
                }
            };

            Content = stackLayout;
        }
        /// <summary>
        /// Returning true swallows the hardware back button, so leaving goes through the toolbar
        /// back button or the home URL hand-off.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
