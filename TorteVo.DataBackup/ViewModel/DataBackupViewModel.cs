/*
 * Wraps one BackupExamData record as a bindable row holding serial number, exam id, backup time,
 * description, save folder and paper id list, with most setters raising change notification. Both
 * the constructor and GetSize total the bytes stored under savePath\paperId for each paper id,
 * recursing into subfolders through the single-path overload, and format the result as megabytes
 * with two decimals. The constructor writes backing fields directly, so no change events fire
 * while it runs, whereas GetSize goes through Datasize so bound views refresh.
 */
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight;
using TorteVo.Core.Data;

namespace TorteVo.DataBackup.ViewModel
{
    public class DataBackupViewModel : ViewModelBase
    {
        public DataBackupViewModel(int sn, BackupExamData backupExamData)
        {
            this.SN = sn;
            this.ExamId = backupExamData.ExamId;
            this.backupTime = backupExamData.BackupTime;
            this.discription = backupExamData.Discription;
            this.savePath = backupExamData.SavePath;
            this.paperIDList = backupExamData.PaperIDList;
            // The size is read from disk as soon as the view model is built, once per paper
            // folder.
            long length = GetDirectoryLength(this.savePath, this.paperIDList);
            // Dividing by a double keeps fractions: 5,242,880 bytes / 1,048,576 gives "5.00MB".
            this.datasize = (length / (1024.0 * 1024.0)).ToString("0.00") + "MB";
        }

        /// <summary>
        /// 获取指定目录下指定文件夹下面的所有内容大小
        /// </summary>
        /// <param name="dirPath">目录路径</param>
        /// <param name="paperIDList">试卷编码列表</param>
        public static long GetDirectoryLength(string dirPath, List<string> paperIDList)
        {
            long len = 0;
            // Folders that don't exist add nothing, so an empty list gives 0, and a paper id
            // listed twice is counted twice.
            foreach (var paperId in paperIDList)
            {
                // The folder path is joined with a backslash, giving savePath\paperId.
                if (Directory.Exists(dirPath + "\\" + paperId))
                {
                    //定义一个DirectoryInfo对象
                    DirectoryInfo di = new DirectoryInfo(dirPath + "\\" + paperId);
                    // Only the files directly inside the paper folder are counted here; deeper
                    // levels go through the recursive overload.
                    foreach (FileInfo fi in di.GetFiles())
                    {
                        len += fi.Length;
                    }
                    DirectoryInfo[] dis = di.GetDirectories();
                    if (dis.Length > 0)
                    {
                        for (int i = 0; i < dis.Length; i++)
                        {
                            len += GetDirectoryLength(dis[i].FullName);
                        }
                    }
                }
            }


            return len;
        }

        /// <summary>
        /// 获取指定目录下所有文件的大小
        /// </summary>
        /// <param name="dirPath">指定文件路径</param>
        public static long GetDirectoryLength(string dirPath)
        {
            //判断给定的路径是否存在,如果不存在则退出
            if (Directory.Exists(dirPath))
            {
                //定义一个DirectoryInfo对象
                DirectoryInfo di = new DirectoryInfo(dirPath);
                long len = 0;

                // Files at this level are summed first, then each subfolder adds its own total by
                // recursion.
                foreach (FileInfo fi in di.GetFiles())
                {
                    len += fi.Length;
                }
                //定义一个DirectoryInfo对象数组
                DirectoryInfo[] dis = di.GetDirectories();
                //如果dis的length大于0则证明里面存在有文件夹
                if (dis.Length > 0)
                {
                    for (int i = 0; i < dis.Length; i++)
                    {
                        len += GetDirectoryLength(dis[i].FullName);
                    }
                }
                return len;
            }
            else
            {
                // A path that doesn't exist counts as zero bytes instead of failing.
                return 0;
            }
        }

        #region 公共属性

        private int sn;
        public int SN
        {
            get { return sn; }
            set
            {
                sn = value;
                RaisePropertyChanged("SN");
            }
        }

        private string examId;
        public string ExamId
        {
            get { return examId; }
            set
            {
                examId = value;
                RaisePropertyChanged("ExamId");
            }
        }

        private string backupTime;
        public string BackupTime
        {
            get { return backupTime; }
            set
            {
                backupTime = value;
                RaisePropertyChanged("BackupTime");
            }
        }

        private string discription;
        public string Discription
        {
            get { return discription; }
            set
            {
                discription = value;
                RaisePropertyChanged("Discription");
            }
        }

        private string savePath;
        public string SavePath
        {
            get { return savePath; }
            set
            {
                savePath = value;
                RaisePropertyChanged("SavePath");
            }
        }

        private string datasize = "0";
        public string Datasize
        {
            get { return datasize; }
            set
            {
                datasize = value;
                RaisePropertyChanged("Datasize");
            }
        }

        private List<string> paperIDList = new List<string>();
        public List<string> PaperIDList
        {
            get { return paperIDList; }
            // Setting the list neither raises a change event nor updates Datasize; GetSize must be
            // called to refresh the size.
            set { paperIDList = value; }
        }

        #endregion

        public void GetSize()
        {
            long length = GetDirectoryLength(this.savePath, this.paperIDList);
            // Assigning through the property raises PropertyChanged, so a bound view shows the
            // recomputed size.
            Datasize = (length / (1024.0 * 1024.0)).ToString("0.00") + "MB";
        }
    }
}
