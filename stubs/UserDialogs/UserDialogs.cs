// Stand-in for the Acr.UserDialogs package, which no registry here serves: it prints the loading indicator shown or hidden.
using System;
using Android.App;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static void Init(Activity activity)
        {
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Console.WriteLine("[loading] show");
        }

        public void HideLoading()
        {
            Console.WriteLine("[loading] hide");
        }
    }
}
