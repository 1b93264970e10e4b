/*
 * Copies per-exam paper folders between the application's cache directory and other folders, and
 * keeps the list of backups in BackupData.xml under the roaming application data folder. Every
 * copy goes through the private CopyFolder pair. The three-argument overload picks only the
 * top-level subfolders whose names appear in the paper ID list, and the two-argument overload
 * copies each of those recursively, overwriting files. Each public method other than the
 * constructor catches all exceptions, logs them (most also show a message box) and returns false,
 * so callers learn of failure only from the bool.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;

using TorteVo.Core;
using TorteVo.Core.Common;
using TorteVo.Core.Helper;
using TorteVo.Core.Data;

namespace TorteVo.History
{
    public class BackupManager
    {
        /// <summary>
        /// 备份数据的根目录
        /// </summary>
        private string strBackupFilePath;

        /// <summary>
        /// Folder under the roaming ApplicationData path that holds BackupData.xml; ReadBackupList
        /// reads it and SaveBackupList writes it, creating the folder when it is absent.
        /// </summary>
        private string strBackupRecordPath;

        public BackupManager()
        {
            // Both paths are fixed once here, so every method of an instance works against the
            // same cache root.
            strBackupFilePath  = ApplicationDataCacheDir.AppDataCacheDir;
            strBackupRecordPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                           + "\\TorteVo";
        }

        /// <summary>
        /// 删除所有的文件
        /// </summary>
        public bool DeleteAllFile(List<BackupExamData> backupList)
        {
            // A null or empty list counts as success and also leaves AutoBackup in place, because
            // the removal of that folder is only reached past this check.
            if (null == backupList || backupList.Count == 0)
            {
                return true;
            }

            try
            {
                foreach (BackupExamData backup in backupList)
                {
                    // DeleteBackupData catches its own exceptions and returns false, which is not
                    // checked here, so a failed entry doesn't stop the loop or the AutoBackup
                    // removal.
                    DeleteBackupData(backup.SavePath,backup.PaperIDList);
                }

                // The whole AutoBackup tree is removed recursively, including every snapshot
                // AutoSaveBackupData made.
                if (Directory.Exists(strBackupFilePath + "\\AutoBackup"))
                {
                    Directory.Delete(strBackupFilePath + "\\AutoBackup", true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Backup_Log", "清理备份目录失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 读取备份数据的列表
        /// </summary>
        public bool ReadBackupList(out BackupData backupDataList)
        {
            // Assigned before the try so the out parameter is set on every return path; callers
            // get null whenever false comes back.
            backupDataList = null;

            try
            {
                string strItemPath = strBackupRecordPath + @"\BackupData.xml";
                if (!File.Exists(strItemPath))
                {
                    return false;
                }

                // The helper hands back its result through an out parameter, and a file that
                // deserializes to null is treated as having no list.
                XmlSerializerHelper<BackupData>.DeSerialize(strItemPath, out backupDataList);

                if (null == backupDataList)
                {
                   return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Backup_Log", "读取备份列表失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存备份数据到sourceDirect
        /// </summary>
        public bool SaveBackupData(string examID, string sourceDirect, List<string> paperIDList)
        {
            try
            {
                // Nothing is copied when the exam has no folder in the cache; here sourceDirect is
                // the destination of the copy.
                if (!Directory.Exists(strBackupFilePath + "\\" + examID))
                {
                    return false;
                }

                // Only subfolders of the exam folder that are named in paperIDList are copied, and
                // files lying directly in the exam folder are not; existing files in the
                // destination are overwritten.
                CopyFolder(strBackupFilePath + "\\" + examID, sourceDirect, paperIDList);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Backup_Log", "保存考试号" + examID + "的备份数据失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }

        public bool IsExistFile(string examID, string PaperID)
        {
            try
            {
                // True means only that the paper's folder exists under the exam folder; its
                // contents aren't checked.
                if (!Directory.Exists(strBackupFilePath + "\\" + examID + "\\" + PaperID))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Backup_Log", "保存考试号" + examID + "的备份数据失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates to, then copies whole into to, under the same name, each top-level subfolder of
        /// from whose name equals an entry of paperIDList. For example, from holding A, B and C
        /// with paperIDList [A, C] gives to\A and to\C. Matching uses string equality, so it is
        /// exact and case-sensitive, and a null paperIDList throws once a subfolder exists.
        /// </summary>
        private static void CopyFolder(string from, string to, List<string> paperIDList)
        {
            if (!Directory.Exists(to))
                Directory.CreateDirectory(to);

            // 子文件夹
            if (Directory.GetDirectories(from) != null)
            {
                foreach (string sub in Directory.GetDirectories(from))
                {
                    foreach (string paperId in paperIDList)
                    {
                        if (Path.GetFileName(sub) == paperId)
                        {
                            CopyFolder(sub, to +  "\\" + Path.GetFileName(sub));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive copy that handles subfolders first, each through a call to itself with the
        /// same leaf name appended, and then the files of this level with overwrite set. Copying
        /// into a folder that already has data therefore replaces clashing files and keeps the
        /// others.
        /// </summary>
        private static void CopyFolder(string from, string to)
        {
            if (!Directory.Exists(to))
                Directory.CreateDirectory(to);

            // 子文件夹
            if (Directory.GetDirectories(from) != null)
            {
                foreach (string sub in Directory.GetDirectories(from))
                {
                    CopyFolder(sub, to + "\\" + Path.GetFileName(sub));
                }
            }

            // 文件
            if (Directory.GetFiles(from) != null)
            {
                foreach (string file in Directory.GetFiles(from))
                {
                    File.Copy(file, to + "\\" + Path.GetFileName(file), true);
                }
            }


        }

        /// <summary>
        ///  保存备份列表
        /// </summary>
        public bool SaveBackupList(BackupData backupDataList)
        {
            string strItemPath = strBackupRecordPath + @"\BackupData.xml";
            try
            {
                // The folder that holds BackupData.xml is missing on the first run.
                if (!Directory.Exists(strBackupRecordPath))
                {
                    Directory.CreateDirectory(strBackupRecordPath);
                }

                // The new list is written beside the old one first, so if serialization fails the
                // old list stays.
                FileStream fileStream = File.Create(strItemPath + ".tmp");
                if (null != fileStream)
                {
                    fileStream.Close();
                }
                // When the helper reports failure, BackupData.xml is untouched and the .tmp file
                // stays behind; the next save recreates it with File.Create.
                if (!XmlSerializerHelper<BackupData>.Serialize(strItemPath + ".tmp", backupDataList))
                {
                    return false;
                }
                // File.Delete doesn't throw when BackupData.xml is absent, as on the first save.
                // The delete must come first because File.Move fails when the target already
                // exists.
                File.Delete(strItemPath);
                File.Move(strItemPath + ".tmp", strItemPath);
            }
            catch (Exception ex)
            {
                Log.WriteLog("History_Log", "保存扫描结果失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 恢复备份数据
        /// </summary>
        public bool RestoreBackupData(string examID, string sourceDirect,List<string> paperIDList)
        {
            try
            {
                // A missing source returns false before anything is deleted, so the cached exam
                // folder survives a bad path.
                if (!Directory.Exists(sourceDirect))
                {
                    return false;
                }

                // The cached exam folder is removed whole before copying. Afterwards it holds only
                // the listed papers, and if the copy fails partway only what was copied by then.
                if (Directory.Exists(strBackupFilePath + "\\" + examID))
                {
                    Directory.Delete(strBackupFilePath + "\\" + examID,true);
                }

                CopyFolder(sourceDirect, strBackupFilePath + "\\" + examID, paperIDList);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Backup_Log", "恢复考试号" + examID + "的备份数据失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        ///  另存备份数据
        /// </summary>
        public bool SaveBackupdataPathToPath(string sourceDirect, string DestinationDirect, List<string> paperIDList)
        {
            try
            {
                if (!Directory.Exists(sourceDirect))
                {
                    return false;
                }

                // DestinationDirect is created if needed; folders already in it that are not in
                // paperIDList are left as they are.
                CopyFolder(sourceDirect, DestinationDirect, paperIDList);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Backup_Log", "另存备份数据失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除备份数据
        /// </summary>
        public bool DeleteBackupData(string DataDirect, List<string> paperIDList)
        {
            try
            {
                // A missing folder counts as already deleted and returns true, whereas the copy
                // methods return false for a missing source.
                if (!Directory.Exists(DataDirect))
                {
                    return true;
                }

                if (Directory.GetDirectories(DataDirect) != null)
                {
                    // Only top-level subfolders whose names match a paper ID are deleted,
                    // recursively. Files at this level and other subfolders stay, and DataDirect
                    // itself is kept even when it is left empty.
                    foreach (string sub in Directory.GetDirectories(DataDirect))
                    {
                        foreach (string paperId in paperIDList)
                        {
                            if (Path.GetFileName(sub) == paperId)
                            {
                                Directory.Delete(sub, true);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Backup_Log", "删除备份数据失败, 原因如下：" + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 自动备份数据
        /// </summary>
        public bool AutoSaveBackupData(string examID, out string sourceDirect, List<string> paperIDList)
        {
            // The folder name is the current time as an OLE Automation date number, so snapshots
            // taken at different moments get different base names.
            string strPathAutoSaveBackupData = strBackupFilePath + "\\AutoBackup\\" + DateTime.Now.ToOADate().ToString();
            // Assigned before the try, so the out parameter holds a path even when false is
            // returned, and that path may not exist then.
            sourceDirect = strPathAutoSaveBackupData + "_0";

            try
            {
                if (!Directory.Exists(strBackupFilePath + "\\" + examID))
                {
                    return false;
                }

                // Suffixes are tried from _0 upward until a free name is found: if _0 and _1
                // already exist, the snapshot goes to _2.
                int index = 0;
                while (Directory.Exists(sourceDirect))
                {
                    index++;
                    sourceDirect = strPathAutoSaveBackupData + "_" + index.ToString();
                }

                // CopyFolder creates sourceDirect, so the snapshot folder exists after this even
                // when no paper folder matches.
                CopyFolder(strBackupFilePath + "\\" + examID, sourceDirect, paperIDList);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.WriteLog("Backup_Log", "自动保存考试号" + examID + "的备份数据失败, 原因如下：" + ex.ToString());
                return false;
            }
            return true;
        }
    }
}
