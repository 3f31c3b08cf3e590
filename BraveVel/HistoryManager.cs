/*
 * Keeps the list of recorded videos, saves it to a hashed history file, and drives transcription
 * and translation jobs for its entries. The single instance loads the file, drops entries whose
 * video cannot be found, and resumes any job left part-way. Adding, deleting, renaming and the
 * start, retry and cancel calls change entries and write the whole list back through StoreList.
 * Jobs run in HistoryTranscription and HistoryTranslation objects and report back through two
 * callbacks. Those callbacks save the list when asked and pass the change on to the one item
 * chosen through SetMonitorItem.
 */
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace BraveVel
{
    public class HistoryManager
    {
        private static readonly string TAG = nameof(HistoryManager);
        /// <summary>
        /// Created on the first access of Instance and kept for the rest of the process.
        /// </summary>
        private static HistoryManager mInstance = null;
        /// <summary>
        /// A single file that holds a 32-byte hash followed by the serialized list; StoreList shows
        /// the layout.
        /// </summary>
        private static readonly String HistoryPath = FileUtil.GetStorageFolder() + "History.dat";
        /// <summary>
        /// Length of a SHA-256 digest, and so the size of the header at the start of the history
        /// file.
        /// </summary>
        private static readonly int LEN_CHECK = 32;
        private List<HistoryProperty> mHistoryList;
        /// <summary>
        /// The one item whose status changes are passed to mStatusChangedHandler; the callbacks
        /// compare it by reference.
        /// </summary>
        private HistoryProperty mMonitoringItem;
        public delegate void StatusChanged(HistoryProperty history);
        private StatusChanged mStatusChangedHandler;
        /// <summary>
        /// Shared by LoadList and StoreList to hash the serialized payload.
        /// </summary>
        private SHA256Managed mSHA256Managed;

        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        public static HistoryManager Instance
        {
            get
            {
                // Locks on the same string that StoreList locks on, so the instance is created
                // only once even when several threads ask for it first.
                lock (TAG)
                {
                    if (mInstance == null)
                    {
                        mInstance = new HistoryManager();
                    }
                }

                return mInstance;
            }
        }

        public HistoryManager()
        {
            mSHA256Managed = new SHA256Managed();

            // The list must be loaded before ContinueAllTranscribe walks it to resume unfinished
            // jobs.
            LoadList();
            ContinueAllTranscribe();
        }

        /// <summary>
        /// Exposes the live list, not a copy, so changes made through it are not saved unless a
        /// method here later calls StoreList.
        /// </summary>
        public List<HistoryProperty> HistoryList { get { return mHistoryList; } }

        public void AddHistory(RecordingProperty rp)
        {
            Logger.Debug(TAG, "AddHistory:" + rp.Title);
            // Audio counts as missing only when both sources are off: the microphone and the
            // speaker must each be disabled or at volume zero. For example, a muted microphone
            // with the speaker enabled at volume 40 still leaves isAudioAvailable true.
            bool isAudioAvailable = true;
            if (!rp.Microphone.IsEnabled || (rp.Microphone.Volume == 0))
            {
                if (!rp.Speaker.IsEnabled || (rp.Speaker.Volume == 0))
                {
                    isAudioAvailable = false;
                }
            }

            try
            {
                // Reads the media duration as display text through the Windows shell property
                // system and parses it back into a TimeSpan. If that fails, the error is logged
                // and rp.Duration keeps the value it already had.
                using (ShellObject shellFile = ShellObject.FromParsingName(rp.ResultPath))
                {
                    String duration = shellFile.Properties.System.Media.Duration.FormatForDisplay(PropertyDescriptionFormatOptions.None);
                    rp.Duration = TimeSpan.Parse(duration);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }

            // Inserting at index 0 keeps the newest recording first. The marks are copied into a
            // new list, and the file creation time is stored so CheckItemAvailable can find the
            // video again if it is renamed outside the program.
            mHistoryList.Insert(0, new HistoryProperty()
            {
                Name = rp.Title,
                VideoPath = rp.ResultPath,
                Duration = rp.Duration,
                MarkList = new List<RecordingMark>(rp.RecordingMarkList),
                HasAudio = isAudioAvailable,
                HasTranscription = false,
                HasTranslation = false,
                CreateTime = new FileInfo(rp.ResultPath).CreationTime,
                TranscriptionItem = new TranscriptionItem() { Status = TranscribeStatus.NoTranscription }
            });

            StoreList();
        }

        public void DeleteHistory(HistoryProperty item)
        {
            Logger.Debug(TAG, "DeleteHistory:" + item.Name);

            // The entry is removed and the list saved first. Stopping the job, removing the remote
            // task and deleting the folder then go on in the background.
            mHistoryList.Remove(item);
            StoreList();

            DeleteTranscription(item);

            Logger.Debug(TAG, "DeleteHistory return");
        }

        public void RenameHistory(HistoryProperty item, String name)
        {
            if (item == null)
            {
                return;
            }

            // Renaming to the current name does no file work and no save.
            if (!string.Equals(item.Name, name))
            {
                Logger.Debug(TAG, "RenameHistory:" + item.Name + "->" + name);
                RenameFiles(item, name);
                // The name follows the video file, so a rename that failed on disk keeps the old
                // name.
                item.Name = Path.GetFileNameWithoutExtension(item.VideoPath);
                StoreList();
                Logger.Debug(TAG, "RenameHistory return");
            }
            else
            {
                Logger.Debug(TAG, "RenameHistory: no modification");
            }
        }

        public bool CheckHistory(HistoryProperty item)
        {
            return CheckItemAvailable(item);
        }

        public void OpenFolder(HistoryProperty item)
        {
            // Opens the folder that holds the video rather than the video itself, and does nothing
            // if that folder is gone.
            String folder = Path.GetDirectoryName(item.VideoPath);
            if (Directory.Exists(folder))
            {
                System.Diagnostics.Process.Start(folder);
            }
        }

        public bool StartTranscribe(HistoryProperty item, String language)
        {
            Logger.Debug(TAG, "Start transcribe:" + item.Name + ", language=" + language);

            // Without audio there is nothing to transcribe, so no job is created and false tells
            // the caller that nothing started.
            if (!item.HasAudio)
            {
                Logger.Error(TAG, "This video has no audio!");
                return false;
            }

            // Each job gets its own HistoryTranscription object, and progress comes back through
            // TranscriptionStatusChangedHandler.
            new HistoryTranscription(TranscriptionStatusChangedHandler).CreateTranscription(item, language);
            return true;
        }

        public bool RetryTranscribe(HistoryProperty item)
        {
            Logger.Debug(TAG, "Retry transcribe:" + item.Name);
            // Picks the job up from the item's stored state instead of starting it again; the
            // result is always true.
            new HistoryTranscription(TranscriptionStatusChangedHandler).ContinueTranscribe(item);
            return true;
        }

        public void CancelTranscribe(HistoryProperty item)
        {
            Logger.Debug(TAG, "Cancel transcribe:" + item.Name);

            // Only a failed job is reset, and its status goes back to NoTranscription. Any other
            // status, including a job still running, is left as it is and nothing is saved.
            if ((item.TranscriptionItem.Status == TranscribeStatus.GetAudioFailed) ||
                (item.TranscriptionItem.Status == TranscribeStatus.UploadFailed) ||
                (item.TranscriptionItem.Status == TranscribeStatus.TranscribeCheckFailed) ||
                (item.TranscriptionItem.Status == TranscribeStatus.TranscribeFailed))
            {
                item.TranscriptionItem.Status = TranscribeStatus.NoTranscription;
                StoreList();
            }
        }

        public void StartTranslate(HistoryProperty item, String language)
        {
            Logger.Debug(TAG, "Start translate:" + item.Name + ", language=" + language);
            new HistoryTranslation(TranslationStatusChangedHandler).CreateTranslation(item, language);
            Logger.Debug(TAG, "Translation return");
        }

        public void RetryTranslate(HistoryProperty item)
        {
            Logger.Debug(TAG, "Retry Translate:" + item.Name);
            new HistoryTranslation(TranslationStatusChangedHandler).ContinueTranslate(item);
        }

        public void CancelTranslate(HistoryProperty item)
        {
            Logger.Debug(TAG, "Cancel Translate:" + item.Name);

            // A failed translation falls back to TranscribeFinished, which keeps the finished
            // transcription; other statuses are ignored.
            if (item.TranscriptionItem.Status == TranscribeStatus.TranslateFailed)
            {
                item.TranscriptionItem.Status = TranscribeStatus.TranscribeFinished;
                StoreList();
            }
        }

        /// <summary>
        /// Only one item is monitored at a time, and each call replaces both the item and the
        /// handler.
        /// </summary>
        public void SetMonitorItem(HistoryProperty item, StatusChanged statusChanged)
        {
            mMonitoringItem = item;
            mStatusChangedHandler = statusChanged;
        }

        /// <summary>
        /// Passed to HistoryTranscription jobs as their callback. needStore marks a change worth
        /// logging and saving, but the monitored item's handler is called either way, so progress
        /// can reach a caller without the file being rewritten.
        /// </summary>
        private void TranscriptionStatusChangedHandler(HistoryProperty history, bool needStore)
        {
            if (needStore)
            {
                Logger.Debug(TAG, String.Format("Transcription Task:status={0}", history.TranscriptionItem.Status));
            }

            if (needStore)
            {
                StoreList();
            }

            if (mMonitoringItem == history)
            {
                mStatusChangedHandler?.Invoke(history);
            }
        }

        /// <summary>
        /// Works like TranscriptionStatusChangedHandler but serves translation jobs, and adds the
        /// translation progress to the log line.
        /// </summary>
        private void TranslationStatusChangedHandler(HistoryProperty history, bool needStore)
        {
            if (needStore)
            {
                Logger.Debug(TAG, String.Format("Translation Task:status={0}, progress={1}", history.TranscriptionItem.Status, history.TranscriptionItem.ProgressTranslate));
            }

            if (needStore)
            {
                StoreList();
            }

            if (mMonitoringItem == history)
            {
                mStatusChangedHandler?.Invoke(history);
            }
        }

        private void ContinueAllTranscribe()
        {
            foreach(var his in mHistoryList)
            {
                // Relies on the declared order of TranscribeStatus. Values strictly between
                // NoTranscription and TranscribeFinished resume as transcription, and values
                // strictly between TranscribeFinished and TranslateFinished resume as translation.
                // Those bounds themselves and any value past TranslateFinished are not resumed.
                if ((his.TranscriptionItem.Status > TranscribeStatus.NoTranscription) &&
                    (his.TranscriptionItem.Status < TranscribeStatus.TranscribeFinished))
                {
                    Logger.Debug(TAG, "Continue Transcribe:" + his.Name);
                    new HistoryTranscription(TranscriptionStatusChangedHandler).ContinueTranscribe(his);
                }
                else if ((his.TranscriptionItem.Status > TranscribeStatus.TranscribeFinished) &&
                         (his.TranscriptionItem.Status < TranscribeStatus.TranslateFinished))
                {
                    Logger.Debug(TAG, "Continue Translate:" + his.Name);
                    new HistoryTranslation(TranslationStatusChangedHandler).ContinueTranslate(his);
                }
            }
        }

        private void DeleteDirectory(HistoryProperty item)
        {
            Logger.Debug(TAG, "DeleteDirectory:" + item.Name);
            try
            {
                String folder = Path.GetDirectoryName(item.VideoPath);
                if (Directory.Exists(folder))
                {
                    // Removes the whole folder that holds the video, recursively, with everything
                    // else stored in it; errors are logged and swallowed.
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
        }

        private void DeleteTranscription(HistoryProperty item)
        {
            // Runs in the background and is not awaited, so the caller returns at once.
            Task.Run(() =>
            {
                // Idle, failed and finished statuses have no running job, so the item is marked
                // Deleted straight away. Any other status means a job may still hold the item, and
                // setting Deleting leaves it to that job to move the status on to Deleted.
                if ((item.TranscriptionItem.Status == TranscribeStatus.NoTranscription) ||
                    (item.TranscriptionItem.Status == TranscribeStatus.GetAudioFailed) ||
                    (item.TranscriptionItem.Status == TranscribeStatus.UploadFailed) ||
                    (item.TranscriptionItem.Status == TranscribeStatus.TranscribeCheckFailed) ||
                    (item.TranscriptionItem.Status == TranscribeStatus.TranscribeFailed) ||
                    (item.TranscriptionItem.Status == TranscribeStatus.TranslateFailed) ||
                    (item.TranscriptionItem.Status == TranscribeStatus.TranscribeFinished) ||
                    (item.TranscriptionItem.Status == TranscribeStatus.TranslateFinished))
                {
                    Logger.Debug(TAG, "DeleteTranscription directly delete");
                    item.TranscriptionItem.Status = TranscribeStatus.Deleted;
                }
                else
                {
                    Logger.Debug(TAG, "DeleteTranscription deleting ongoing");
                    item.TranscriptionItem.Status = TranscribeStatus.Deleting;
                }

                Logger.Debug(TAG, "DeleteTranscription wait deleting");
                // Polls every 100 ms, and the loop ends only once the status reads Deleted.
                while (item.TranscriptionItem.Status != TranscribeStatus.Deleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                // A stored TaskID means a task exists with the transcription service, so it is
                // removed there before the local folder is deleted.
                if (!String.IsNullOrEmpty(item.TranscriptionItem.TaskID))
                {
                    Logger.Debug(TAG, "DeleteTranscription delete task id");
                    new HistoryTranscription().DeleteTranscription(item);
                }

                DeleteDirectory(item);
                return true;
            });
        }

        private void RenameFiles(HistoryProperty item, String name)
        {
            try
            {
                // Each path is replaced only after its own rename succeeds. An exception stops the
                // remaining renames, so paths already renamed keep their new values and the rest
                // keep their old ones.
                item.VideoPath = RenameFile(item.VideoPath, name);
                if (item.TranscriptionItem != null)
                {
                    item.TranscriptionItem.AudioPath = RenameFile(item.TranscriptionItem.AudioPath, name);
                    item.TranscriptionItem.TextPath = RenameFile(item.TranscriptionItem.TextPath, name);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
        }

        private String RenameFile(String path, String name)
        {
            // A blank name leaves the path unchanged.
            if (String.IsNullOrWhiteSpace(name))
            {
                return path;
            }

            // Keeps the folder and the extension and changes only the file name. For example,
            // "C:\Store\rec\a.mp4" with the name "b" gives "C:\Store\rec\b.mp4".
            String newPath = Path.Combine(Path.GetDirectoryName(path), name) + Path.GetExtension(path);
            // If the source file is missing, nothing is moved but the new path is still returned.
            if (File.Exists(path) && !string.Equals(path, newPath))
            {
                Directory.Move(path, newPath);
            }

            return newPath;
        }

        private bool CheckItemAvailable(HistoryProperty item)
        {
            // When the video is missing, its folder is searched for an .mp4 whose creation time
            // equals the stored CreateTime, since a file renamed in place keeps that time. A match
            // updates the item's name and path in memory only. No match, a missing folder or any
            // exception gives false.
            if (!File.Exists(item.VideoPath))
            {
                try
                {
                    String dir = Path.GetDirectoryName(item.VideoPath);
                    if (Directory.Exists(dir))
                    {
                        String[] files = Directory.GetFiles(dir, "*.mp4", SearchOption.TopDirectoryOnly);
                        foreach (var file in files)
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            if (fileInfo.CreationTime == item.CreateTime)
                            {
                                Logger.Debug(TAG, "Video file " + item.Name + " was renamed to " + fileInfo.Name + ".");
                                item.Name = Path.GetFileNameWithoutExtension(fileInfo.Name);
                                item.VideoPath = file;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                return false;
            }

            return true;
        }

        private void CheckListAvailable()
        {
            int i = 0;
            // i moves on only when the item stays, because RemoveAt shifts the next item into slot
            // i.
            while (i < mHistoryList.Count)
            {
                var item = mHistoryList[i];
                if (CheckItemAvailable(item))
                {
                    i++;
                }
                else
                {
                    Logger.Debug(TAG, "Video file " + item.Name + " was removed.");
                    // No job runs yet for an item dropped at load, so it is deleted as idle
                    // instead of waiting for a job to let go of it.
                    item.TranscriptionItem.Status = TranscribeStatus.NoTranscription;
                    DeleteTranscription(item);
                    DeleteDirectory(item);
                    mHistoryList.RemoveAt(i);
                }
            }
        }

        private void LoadList()
        {
            try
            {
                // Expected layout: the first 32 bytes hold a SHA-256 hash of everything after
                // them, and the BinaryFormatter output of the list follows.
                using (FileStream stream = File.OpenRead(HistoryPath))
                {
                    byte[] checkBuf = new byte[LEN_CHECK];
                    stream.Read(checkBuf, 0, LEN_CHECK);
                    // Hashes from the current position, which the read above left at byte 32, to
                    // the end of the file.
                    byte[] shaBuf = mSHA256Managed.ComputeHash(stream);
                    if (CompareBytes(shaBuf, checkBuf))
                    {
                        BinaryFormatter deserializer = new BinaryFormatter();
                        deserializer.Binder = new HistoryBinder();
                        // Hashing read the stream to its end, so it is rewound to the start of the
                        // payload before deserializing.
                        stream.Seek(LEN_CHECK, SeekOrigin.Begin);
                        // HistoryBinder throws on an unexpected type, which lands in the catch
                        // below. A result that is not a List<HistoryProperty> becomes null; in
                        // both cases the list ends up empty.
                        mHistoryList = deserializer.Deserialize(stream) as List<HistoryProperty>;
                        CheckListAvailable();
                    }
                    else
                    {
                        // On a hash mismatch the file content is ignored. The file itself stays
                        // untouched until the next StoreList overwrites it.
                        Logger.Error(TAG, "LoadList SHA check error!");
                    }
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }

            // A missing, unreadable or rejected file ends here with an empty list, so mHistoryList
            // is never null after loading.
            if (mHistoryList == null)
            {
                mHistoryList = new List<HistoryProperty>();
            }
        }

        private void StoreList()
        {
            // Uses the same lock as Instance, so two saves cannot write the file at the same time.
            lock (TAG)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(HistoryPath));
                    using (FileStream stream = File.Create(HistoryPath))
                    {
                        // Leaves room for the 32-byte hash at the start, so the payload is written
                        // from byte 32 onward.
                        stream.Seek(LEN_CHECK, SeekOrigin.Begin);
                        BinaryFormatter serializer = new BinaryFormatter();
                        serializer.Serialize(stream, mHistoryList);
                        // Rewinds to the start of the payload so ComputeHash reads exactly the
                        // serialized bytes, the same range that LoadList hashes.
                        stream.Seek(LEN_CHECK, SeekOrigin.Begin);
                        byte[] shaBuf = mSHA256Managed.ComputeHash(stream);
                        stream.Seek(0L, SeekOrigin.Begin);
                        // The hash is written last, into the reserved header.
                        stream.Write(shaBuf, 0, LEN_CHECK);
                        stream.Close();
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(TAG, e);
                }
            }
        }

        private bool CompareBytes(byte[] a, byte[] b)
        {
            // Null arrays, or arrays of different lengths, never match.
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; ++i)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Restricts deserialization of the history file to the types it is expected to contain.
        /// </summary>
        private sealed class HistoryBinder : SerializationBinder
        {
            private static readonly HashSet<Type> AllowedTypes = new HashSet<Type>()
            {
                typeof(HistoryProperty),
                typeof(TranscriptionItem),
                typeof(SubTitleText),
                typeof(RecordingMark),
                typeof(TranscribeStatus),
                typeof(string),
                typeof(DateTime),
                typeof(TimeSpan),
            };

            /// <summary>
            /// Builds an assembly-qualified name and resolves it without throwing. A type that
            /// cannot be resolved, or is not allowed, ends deserialization with a
            /// SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in history file: " + typeName);
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, which lets through the SubTitleText[]
                // held in TranscriptionItem.Text.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    // List<> is the only generic type allowed, and only with allowed arguments.
                    // List<HistoryProperty> passes, while any Dictionary fails.
                    if (type.GetGenericTypeDefinition() != typeof(List<>))
                    {
                        return false;
                    }

                    foreach (var argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // Primitive types such as int and bool pass without being listed.
                return type.IsPrimitive || AllowedTypes.Contains(type);
            }
        }
    }
}
