/*
 * Exposes four strings kept in the Plugin.Settings store, each saved under its own property name
 * through nameof and read back as an empty string when absent. Renaming a property therefore
 * changes its key and hides values saved earlier.
 */
using System.Collections.Generic;

namespace dalvolia.Models
{
	public static class Settings
	{

		private static Plugin.Settings.Abstractions.ISettings AppSettings
		{
			get
			{
				return Plugin.Settings.CrossSettings.Current;
			}
		}

		public static string DEVICE_ID
		{
			get => AppSettings.GetValueOrDefault(nameof(DEVICE_ID), string.Empty);
			set => AppSettings.AddOrUpdateValue(nameof(DEVICE_ID), value);
		}
		public static string APP_TOKEN
		{
			get => AppSettings.GetValueOrDefault(nameof(APP_TOKEN), string.Empty);
			set => AppSettings.AddOrUpdateValue(nameof(APP_TOKEN), value);
		}
		public static string APP_WEB_URL
		{
			get => AppSettings.GetValueOrDefault(nameof(APP_WEB_URL), string.Empty);
			set => AppSettings.AddOrUpdateValue(nameof(APP_WEB_URL), value);
		}
		public static string FCM_TOKEN
		{
			get => AppSettings.GetValueOrDefault(nameof(FCM_TOKEN), string.Empty);
			set => AppSettings.AddOrUpdateValue(nameof(FCM_TOKEN), value);
		}
	}

}
