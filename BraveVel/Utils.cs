/*
 * Shows Windows toast notifications for a finished recording and for failures, and handles clicks
 * on them. The success toast carries the output path and the tag value 998 as arguments.
 * WasToastActivated subscribes a handler that, for a 998 toast, opens that path if it is an
 * existing directory. When the process itself was started by a toast click, it adds a second
 * handler that shuts the application down on the UI thread and returns true.
 */
using BraveVel.Resource;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace BraveVel
{
    public static class Utils
    {
        private static readonly String TAG = "Utils";
        
        public static void NotifySuccess(String path)
        {
            new ToastContentBuilder()
                .AddArgument("path", path)
                .AddArgument("conversationId", 998)
                .AddText(StringResources.Toast_RecordingFinish)
                .AddText(StringResources.Toast_StoreIn + path)
                .AddText(StringResources.Toast_ClickToOpen)
                .Show();
        }

        public static void NotifyFailed(String failed)
        {
            new ToastContentBuilder()
                .AddArgument("conversationId", 996)
                .AddText(failed)
                .Show();
        }

        public static bool WasToastActivated()
        {
            Logger.Debug(TAG, "OnActivated + Open folder");
            ToastNotificationManagerCompat.OnActivated += toastArgs =>
            {
                Logger.Debug(TAG, "Toast OnActivated");
                ToastArguments args = ToastArguments.Parse(toastArgs.Argument);
                try
                {
                    // Only the success toast (998) carries a path; the failure toast's 996 skips
                    // this branch.
                    if (args.GetInt("conversationId") == 998)
                    {
                        string url = args.Get("path");
                        if (Directory.Exists(url))
                        {
                            Process.Start(url);
                            Logger.Debug(TAG, "Open the folder");
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            };

            if (ToastNotificationManagerCompat.WasCurrentProcessToastActivated())
            {
                Logger.Debug(TAG, "WasCurrentProcessToastActivated");
                ToastNotificationManagerCompat.OnActivated += toastArgs =>
                {
                    // Activation callbacks can arrive off the UI thread, so Shutdown is marshalled
                    // through the dispatcher.
                    Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            Logger.Debug(TAG, "Shutdown App");
                            Application.Current.Shutdown();
                        }
                    );
                };
                return true;
            }

            return false;
        }
    }
}
