/*
 * Packs a folder tree into a zip archive and unpacks an archive into a folder with SharpZipLib
 * streams. ZipFolder names the archive after the folder and calls the public CompressDirectory.
 * That method opens one output stream and one copy buffer and hands both to a recursive overload,
 * which writes each file and subfolder as an entry with a forward-slash path relative to the start
 * folder. Extract walks the entries, skips any whose path would leave the target folder, creates
 * folders and copies file bytes. Errors are logged under CusZip_Log.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace TorteVo.Core.Common
{
    /// <summary>
    /// Zip类, 基于SharpZipLib.DLL
    /// </summary>
    public class CusZip
    {
        /// <summary>
        /// 压缩文件夹
        /// </summary>
        /// <param name="strFolderPath">文件夹路径</param>
        /// <param name="strZipFileName">压缩文件名称</param>
        public void ZipFolder(string strFolderPath, out string strZipFileName)
        {
            // A null name on return means the archive was not made: it is set here and again in
            // the catch below.
            strZipFileName = null;
            try
            {
                //设置压缩文件名称
                strZipFileName = strFolderPath + ".zip";
                //如果存在相同名称文件删除
                if (File.Exists(strZipFileName))
                {
                    // Any existing archive with this name is removed before the new one is
                    // written; for folder C:\data\report that is C:\data\report.zip.
                    File.Delete(strZipFileName);
                }
                // Level 9 is SharpZipLib's strongest compression; the copy buffer is 1 MB.
                // Failures inside are logged there and thrown back here, where the name is cleared.
                this.CompressDirectory(strFolderPath, strZipFileName, 9, 1024*1024);
            }
            catch (Exception ex)
            {
                Log.WriteLog("CusZip_Log", "压缩文件夹出错, 原因如下: " + ex.ToString());
                strZipFileName = null;
            }
        }
        /// <summary>
        /// 把文件夹打包为ZIP文件
        /// </summary>
        /// <param name="dirPath">文件夹路径</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="level">压缩比例</param>
        public void CompressDirectory(string dirPath, string fileName, int level, int bufferSize)
        {
            try
            {
                // One buffer is allocated here and reused for every file in the tree, so its size
                // limits each read, not the file size.
                byte[] buffer = new byte[bufferSize];
                using (ZipOutputStream s = new ZipOutputStream(File.Create(fileName)))
                {
                    s.SetLevel(level);//压缩比例
                    // The folder is passed as both root and current path, so entry names are
                    // relative to it and the folder's own name does not appear in the archive.
                    CompressDirectory(dirPath, dirPath, s, buffer);
                    s.Finish();//结束
                    s.Close();//关闭
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("CusZip_Log", "压缩文件夹出错, 原因如下: " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 把文件夹打包为ZIP文件
        /// </summary>
        private void CompressDirectory(string root, string path, ZipOutputStream s, byte[] buffer)
        {
            string[] files = Directory.GetFiles(path);
            string[] directories = Directory.GetDirectories(path);
            // Removing the root text gives the subfolder's path: root C:\data and path
            // C:\data\img\a give \img\a, which the next step turns into img/a/. For the root
            // itself the result is empty and its files sit at the archive top.
            string relativePath = path.Replace(root, "");
            if (relativePath != "")
            {
                relativePath = relativePath.Replace(("\\"), "/").TrimStart('/') + "/";
            }
            foreach (string file in files)
            {
                ZipEntry fileEntry = new ZipEntry(relativePath + Path.GetFileName(file));
                fileEntry.DateTime = DateTime.Now;
                s.PutNextEntry(fileEntry);
                //剩余的就是读写操作了   
                using (FileStream stream = File.OpenRead(file))
                {
                    int sourceBytes;
                    do
                    {
                        // Copies in buffer-sized chunks until Read returns 0; that last pass
                        // writes zero bytes.
                        sourceBytes = stream.Read(buffer, 0, buffer.Length);
                        s.Write(buffer, 0, sourceBytes);
                    } while (sourceBytes > 0);
                }
            }
            foreach (string dir in directories)
            {
                string relativeDir = dir.Replace(root, "");
                // A directory entry ending in / is written before recursing, so empty subfolders
                // also appear in the archive.
                ZipEntry dirEntry = new ZipEntry(relativeDir.Replace(("\\"), "/").TrimStart('/') + "/");
                s.PutNextEntry(dirEntry);
                CompressDirectory(root, dir, s, buffer);
            }
        }
      
        /// <summary>
        /// 解压缩文件到指定的目录
        /// </summary>
        /// <param name="zipFilePath">压缩文件路径</param>
        /// <param name="extractPath">解压文件夹路径</param>
        /// <param name="bufferSize">缓冲区大小</param>
        public void Extract(string zipFilePath, string extractPath, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            int size;
            // As in compression, errors here reach the caller.
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Entries that fail the path check are skipped without notice, and the rest of
                    // the archive is still extracted.
                    if (!IsWithinExtractPath(extractPath, theEntry.Name))
                    {
                        continue;
                    }
                    string directoryName = Path.GetDirectoryName(theEntry.Name);
                    string fileName = Path.GetFileName(theEntry.Name);
                   
                    if (directoryName.Length > 0)
                    {
                        // extractPath is joined by plain concatenation, so it should end with a
                        // separator: C:\out\ and entry img/a.png give folder C:\out\img.
                        Directory.CreateDirectory(extractPath + directoryName);
                    }
                    if (fileName != String.Empty)
                    {
                        using (FileStream streamWriter = File.Create(extractPath + theEntry.Name.Replace(("/"), "//")))
                        {
                            
                            while (true)
                            {
                                size = s.Read(buffer, 0, buffer.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(buffer, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 判断压缩项的路径是否位于解压文件夹之内
        /// </summary>
        private static bool IsWithinExtractPath(string extractPath, string entryName)
        {
            foreach (string part in entryName.Split('/', '\\'))
            {
                if (part == "..")
                {
                    return false;
                }
            }
            string root = Path.GetFullPath(string.IsNullOrEmpty(extractPath) ? "." : extractPath);
            string target = Path.GetFullPath(extractPath + entryName);
            // The resolved entry path must begin with the resolved root, ignoring case; C:\out\
            // with a/b.txt gives C:\out\a\b.txt, which passes.
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

    }
}
