/*
 * Backs a settings window with a version string, a user-experience flag persisted in Settings and
 * the translation save folder. Its commands close the window, open the privacy and EULA targets,
 * show a source-library window, open the save folder and change it. Changing the folder loops
 * through folder picking, validation and confirm dialogs built from ChangeViewEventArgs and shown
 * through ShowDialog. On confirmation it closes the windows, moves the folder, saves the new root
 * and restarts the process. TranslateSavePath falls back to FileUtil's root folder and creates it
 * when the stored path does not exist.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using BraveVel.Properties;
using Newtonsoft.Json.Linq;
using BraveVel.Resource;
using BraveVel.Views;
using Process = System.Diagnostics.Process;
using Evritra.Voice.Addin.Utilities;

namespace BraveVel
{
    public class SettingViewModel : PropertyChangedBase
    {        
        /// <summary>
        /// Class tag passed to Logger calls.
        /// </summary>
        private static string ClassName = "SettingViewModel";
        /// <summary>
        /// Holds the open source-library window between clicks; it is reset to null when that
        /// window closes.
        /// </summary>
        private SourceLibraryWindow mSourceLibraryWindow;
        private string mVersionNum;
        public string VersionNum
        {
            get { return mVersionNum; }
            set
            {
                mVersionNum = value;
                NotifyPropertyChanged("VersionNum");
            }
        }
        /// <summary>
        /// Has no backing field. Every read goes to the Settings store, which returns true while
        /// the key is absent, and every write stores the value before notifying.
        /// </summary>
        public bool userExperienceAllowed
        {
            get
            {
                return Settings.Get("UserExperienceAllowed", true);
            }
            set
            {
                Settings.Set("UserExperienceAllowed", value);
                NotifyPropertyChanged("userExperienceAllowed");
            }
        }
        /// <summary>
        /// Each command's CanExecute returns true, so bound buttons are always enabled.
        /// </summary>
        public SettingViewModel() {
            CloseCommand = new DelegateCommand(
                OnCloseCommandExecute,
                (object p) => { return true; });

            EditTranslatePathCommand = new DelegateCommand(
                OnEditTranslatePathCommandExecute,
                (object p) => { return true; });

            PrivacyCommand = new DelegateCommand(
                OnPrivacyCommandExecute,
                (object p) => { return true; });

            EulaCommand = new DelegateCommand(
                OnEulaCommandExecute,
                (object p) => { return true; });

            OpenSourceCommand = new DelegateCommand(
                OnOpenSourceCommandExecute,
                (object p) => { return true; });

            OpenTranslatePathCommand = new DelegateCommand(
                OnOpenTranslatePathCommandExecute,
                (object p) => { return true; });
        }

        public DelegateCommand CloseCommand { get; private set; }
        private void OnCloseCommandExecute(object obj)
        {
            // Closes the window found by name in GetSettingWindow.
            GetSettingWindow().Close();
        }

        public DelegateCommand PrivacyCommand { get; private set; }
        private void OnPrivacyCommandExecute(object obj)
        {
            // Process.Start hands the resource string to the shell, which opens it with its
            // default handler.
            Process.Start(StringResources.PrivacyLinkAddress_ChinaEndPoint);
        }

        public DelegateCommand EulaCommand { get; private set; }
        private void OnEulaCommandExecute(object obj)
        {
            Process.Start(StringResources.EULAPath);
        }

        public DelegateCommand OpenSourceCommand { get; private set; }
        private void OnOpenSourceCommandExecute(object obj)
        {
            // A closed WPF window cannot be shown again, so the Closed handler clears the field
            // and the next click builds a new window.
            if (mSourceLibraryWindow == null)
            {
                mSourceLibraryWindow = new SourceLibraryWindow();
                mSourceLibraryWindow.Closed += (sender, e) => { mSourceLibraryWindow = null; };
            }
            // The position is reset to 400 on every open; ShowDialog blocks until the window
            // closes.
            mSourceLibraryWindow.Left = 400;
            mSourceLibraryWindow.ShowDialog();            
        }

        private string _translateSavePath;
        public string TranslateSavePath
        {
            get 
            {
                // Returns the stored folder only while it exists on disk; a null or vanished path
                // falls through to the default root.
                if (System.IO.Directory.Exists(_translateSavePath))
                {
                    return _translateSavePath;
                }
                // Both the missing-folder case and creation failure are handled here. A failure is
                // only logged, and the path is still stored, so the next read finds it missing and
                // tries again.
                string path = FileUtil.GetRootFolder();
                try
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Logger.Error(ClassName, "TranslateSavePath", "Failed for " + e.Message);
                }
                // Setting through the property raises TranslateSavePath from inside the getter.
                TranslateSavePath = path;

                return _translateSavePath; 
            }
            set
            {
                _translateSavePath = value;
                NotifyPropertyChanged("TranslateSavePath");
            }
        }

        public DelegateCommand OpenTranslatePathCommand { get; private set; }
        private void OnOpenTranslatePathCommandExecute(object obj)
        {
            try
            {
                // Reads the field rather than the property, so nothing opens until the getter has
                // stored a folder. Directory.Exists returns false for null.
                if (System.IO.Directory.Exists(_translateSavePath))
                {
                    System.Diagnostics.Process.Start(_translateSavePath);
                }
            }
            catch (Exception e)
            {
                Logger.Error(ClassName, "OnOpenTranslatePathCommandExecute", "Exception=" + e.Message);
            }
        }

        public DelegateCommand EditTranslatePathCommand { get; private set; }
        private void OnEditTranslatePathCommandExecute(object obj)
        {
            var dialog = new FolderBrowserDialog();
            // Loops so the user can pick again after a rejected folder. It ends on Cancel in the
            // folder dialog, on declining a re-select prompt, or after the restart. The same
            // dialog instance is reused, so its SelectedPath carries over to the next pass.
            while (true)
            {
                if (dialog.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }

                string path = dialog.SelectedPath.Trim();
                // When CheckRootFolder rejects the path, the prompt shown is the DirTooLong text
                // with a re-select button.
                if (FileUtil.CheckRootFolder(path))
                {
                    if (FileUtil.HasOperationPermission(path))
                    {
                        // Read through the property, so if the stored folder is missing, the
                        // getter first recreates the default root and that folder becomes the move
                        // source.
                        var orgPath = TranslateSavePath;
                        ChangeViewEventArgs args = new ChangeViewEventArgs()
                        {
                            FromView = ViewType.MainSetting,
                            ToView = ViewType.MessageDialog,
                            MessageDialogType = Dialog_Type.Confirm,
                            ShowCheckOption = false,
                            MainMessage = StringResources.AppRestart,
                            YesBtn_Text = StringResources.Dialog_OK
                        };
                        // Declining the restart prompt leaves the folder and settings unchanged.
                        if (!ShowDialog(args))
                        {
                            return;
                        }
                        try
                        {
                            GetSettingWindow().Close();
                            Application.Current.MainWindow.Close();
                            FileSystem.MoveDirectory(orgPath, path, UIOption.AllDialogs);
                            // The new root is saved only after the move, so a cancelled or failed
                            // move restarts the app on the old folder, where the files still are.
                            FileUtil.SetRootFolder(path);
                            TranslateSavePath = path;
                        }
                        catch (Exception e)
                        {
                            // Any failure, including a cancelled move, is only logged; the restart
                            // below still runs, on the root saved before.
                            Logger.Debug("SettingViewModel", e.Message);                           
                        }
                        
                        // Starts a new instance from the application's resource assembly, then
                        // kills this process, so normal shutdown handlers do not run. The new
                        // instance reads whichever root was saved last.
                        Process.Start(Application.ResourceAssembly.Location);
                        Process.GetCurrentProcess().Kill();
                        return;
                    }
                    else
                    {
                        ChangeViewEventArgs args = new ChangeViewEventArgs()
                        {
                            FromView = ViewType.MainSetting,
                            ToView = ViewType.MessageDialog,
                            MessageDialogType = Dialog_Type.Confirm,
                            ShowCheckOption = false,
                            MainMessage = StringResources.DirNotAccessible,
                            YesBtn_Text = StringResources.ReSelect
                        };
                        if (!ShowDialog(args))
                        {
                            return;
                        }
                        // Confirming the DirNotAccessible prompt reopens the folder dialog.
                        continue;
                    }
                }
                else
                {
                    ChangeViewEventArgs args = new ChangeViewEventArgs()
                    {
                        FromView = ViewType.MainSetting,
                        ToView = ViewType.MessageDialog,
                        MessageDialogType = Dialog_Type.Confirm,
                        ShowCheckOption = false,
                        MainMessage = StringResources.DirTooLong,
                        YesBtn_Text = StringResources.ReSelect
                    };
                    if (!ShowDialog(args))
                    {
                        // Ends the loop and the method, the same as the return used in the other
                        // branches.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the arguments onto a CustomMessageDialog. Placement BottomRightScreen and Coord
        /// carry across, and any other value becomes CenterOwner. It returns false when the dialog
        /// reports IsPressedClose; otherwise it returns the dialog result, so closing the dialog
        /// counts as a No.
        /// </summary>
        private bool ShowDialog(ChangeViewEventArgs args)
        {
            var customDlg = new CustomMessageDialog(new MessageDialogInfo()
            {
                Title = args.Title,
                MessageDialogType = args.MessageDialogType,
                OwnerView = args.FromView,
                MainMessage = args.MainMessage,
                Subtopic = args.SubMessage,
                ShowAnyMoreCheck = args.ShowCheckOption,
                Data = args.Data,
                YesBtn_Text = args.YesBtn_Text,
                NoBtn_Text = args.NoBtn_Text,
                Placement = args.Placement == EM_Placement.BottomRightScreen ? Placement.BottomRightScreen :
                           (args.Placement == EM_Placement.Coord ? Placement.Coord : Placement.CenterOwner),
                CoordRect = args.Coord 
            });
            var result = customDlg.ShowDialog();
            if (customDlg.IsPressedClose)
                return false;
            return result.Value;
        }

        /// <summary>
        /// Scans the application's open windows for one named AIRecordSettingWindow and returns the
        /// first match, or null if none is open; the null-conditional skips null entries.
        /// </summary>
        private Window GetSettingWindow()
        {
            Window settingWindow = null;
            foreach (Window window in Application.Current.Windows)
            {
                if ("AIRecordSettingWindow".Equals(window?.Name))
                {
                    settingWindow = window;
                    break;
                }
            }
            return settingWindow;
        }

    }
}
