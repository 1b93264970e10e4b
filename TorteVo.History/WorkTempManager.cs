/*
 * Stores and reads back the scan records of one exam paper on disk, under a cache folder that the
 * constructor fixes from the exam and paper IDs. Each record is a folder. Normal records are named
 * by admission number, and error records sit under an Error subfolder with unique names built from
 * the current OLE Automation date plus a numeric suffix. A record folder holds ScanResult.xml,
 * written through XmlSerializerHelper, and image files such as src\<n>.jpg,
 * ExamImage\<i>_Face.jpg, ExamImage\<i>_Back.jpg and Admission.jpg. Save methods create folders as
 * needed, the Change methods move record folders between the admission-number layout and the Error
 * layout, and the Get and Read methods deserialize records or load images. Most failures are
 * caught, logged and turned into a false return rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Windows;
using TorteVo.Core;
using TorteVo.Core.Data;
using TorteVo.Core.Common;

using TorteVo.Core.Helper;

namespace TorteVo.History
{
    /// <summary>
    /// Every path here is joined with backslashes, so the layout assumes Windows path syntax. One
    /// instance serves a single exam paper's cache root.
    /// </summary>
    public class WorkTempManager
    {
        /// <summary>
        /// 工作缓存目录
        /// </summary>
        public string strWorkTempFilePath;
        public WorkTempManager(string examID, string paperID)
        {
            // For example, exam "E1" and paper "P2" give <cache>\E1\P2. No folder is created here;
            // the save methods create it when they first write.
            strWorkTempFilePath = ApplicationDataCacheDir.AppDataCacheDir + "\\" + examID + "\\" + paperID;
        }

        /// <summary>
        /// 清除临时文件
        /// </summary>
        public void ClearTempFile()
        {
            // Deletes the whole paper folder recursively: normal records, the Error area and
            // UploadData.xml. A missing folder is simply skipped.
            if (System.IO.Directory.Exists(strWorkTempFilePath))
            {
                try
                {
                    // The true argument makes the delete recursive; without it, Directory.Delete
                    // throws on a non-empty folder.
                    System.IO.Directory.Delete(strWorkTempFilePath, true);
                }
                catch (Exception exp)
                {
                    // A failed delete is only logged, and the void method gives the caller no
                    // signal. Part of the tree may already have been removed before the exception.
                    Log.WriteLog("History_Log", "清理工作目录失败, 原因如下：" + exp.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// 清理图片
        /// </summary>
        /// <param name="savePath">文件目录</param>
        /// <returns></returns>
        public bool ClearImage(string savePath)
        {
            try
            {
                // Removes only the src subfolder that SaveImage fills, and leaves ScanResult.xml
                // and the other files in savePath in place. Returns true when there was nothing to
                // delete as well.
                if (System.IO.Directory.Exists(savePath + "\\src\\"))
                {
                    System.IO.Directory.Delete(savePath + "\\src\\", true);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "保存图片失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存图片（JPG)
        /// </summary>
        /// <param name="savePath">文件目录</param>
        /// <param name="bm">图片</param>
        /// <param name="imageCount">第几张</param>
        /// <returns></returns>
        public bool SaveImage(string savePath, System.Drawing.Bitmap bm, int imageCount)
        {
            // A null bitmap or a blank path returns false without writing to the log.
            if (bm == null || string.IsNullOrWhiteSpace(savePath))
                return false;
            try
            {
                // The folder is created first because Bitmap.Save does not create missing
                // directories.
                if (!System.IO.Directory.Exists(savePath + "\\src\\"))
                {
                    System.IO.Directory.CreateDirectory(savePath + "\\src\\");
                }
                // The file name is the image count, so imageCount 3 writes savePath\src\3.jpg.
                // Calling again with the same count targets the same file name.
                CompressImage(bm, savePath + "\\src\\" + imageCount.ToString() + ".jpg");
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "保存图片失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存扫描结果
        /// </summary>
        /// <param name="admissionNum">考号</param>
        /// <param name="psiData">试卷结果</param>
        /// <returns></returns>
        public bool SaveResult(string admissionNum, PaperScanInfoData psiData, out string savePath)
        {
            // A normal record lives at <root>\<admissionNum>\ScanResult.xml. With admission number
            // "1001", the folder is <root>\1001, and that folder path is also returned through
            // savePath.
            string configFile = strWorkTempFilePath + "\\" + admissionNum + "\\ScanResult.xml";
            savePath = strWorkTempFilePath + "\\" + admissionNum;
            // SourcePath is set before serialization so the written XML carries its own folder.
            // This change to the caller's object stays even if the write below fails.
            psiData.SourcePath = savePath;

            try
            {
                // The folder has to exist first, because File.Delete and File.Create throw when
                // the directory is missing.
                if (!System.IO.Directory.Exists(strWorkTempFilePath + "\\" + admissionNum))
                {
                    System.IO.Directory.CreateDirectory(strWorkTempFilePath + "\\" + admissionNum);
                }

                // File.Delete does nothing when the file is absent, so a first save and a re-save
                // take the same route. Create followed by Close leaves an empty file at the path
                // before the helper writes the record.
                System.IO.File.Delete(configFile);
                System.IO.FileStream fs = System.IO.File.Create(configFile);
                if (fs != null)
                    fs.Close();
                // The same type is read back from this file name by ReadResult, GetCorrectData and
                // GetAllErrorData.
                XmlSerializerHelper<PaperScanInfoData>.Serialize(configFile, psiData);
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "保存扫描结果失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存扫描结果
        /// </summary>
        public bool SaveResultToPath(string savePath, PaperScanInfoData psiData)
        {
            // Uses the same delete, create and serialize sequence as SaveResult, but into a
            // caller-given folder, and it leaves psiData.SourcePath untouched.
            try
            {
                if (!System.IO.Directory.Exists(savePath))
                {
                    System.IO.Directory.CreateDirectory(savePath);
                }

                System.IO.File.Delete(savePath + "\\ScanResult.xml");
                System.IO.FileStream fs = System.IO.File.Create(savePath + "\\ScanResult.xml");
                if (fs != null)
                    fs.Close();
                XmlSerializerHelper<PaperScanInfoData>.Serialize(savePath + "\\ScanResult.xml", psiData);
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "保存扫描结果失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存综合数据扫描结果
        /// </summary>
        public bool SaveUpLoadData(PaperScanInfoDataAll psiaData)
        {
            try
            {
                // Writes the whole paper's upload data to <root>\UploadData.xml, next to the
                // admission-number folders rather than inside one of them.
                if (!System.IO.Directory.Exists(strWorkTempFilePath))
                {
                    System.IO.Directory.CreateDirectory(strWorkTempFilePath);
                }

                System.IO.File.Delete(strWorkTempFilePath + "\\UploadData.xml");
                System.IO.FileStream fs = System.IO.File.Create(strWorkTempFilePath + "\\UploadData.xml");
                if (fs != null)
                    fs.Close();
                PaperScanInfoUpLoadDataAll psilaData;
                // The conversion runs after the empty file has been created. An exception in it is
                // caught below, and that empty file stays in place.
                CreateUpLoadData(psiaData, out psilaData);
                XmlSerializerHelper<PaperScanInfoUpLoadDataAll>.Serialize(strWorkTempFilePath + "\\UploadData.xml", psilaData);
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "保存上传数据失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        //保存试卷图片
        public bool SaveImageDataToPath(string savePath, PaperImageDateAll paperImageDateAll)
        {
            try
            {
                // Stores the image description in savePath\ImageDataAll.xml, the same file name
                // that ReadImageData reads back.
                if (!System.IO.Directory.Exists(savePath))
                {
                    System.IO.Directory.CreateDirectory(savePath);
                }

                System.IO.File.Delete(savePath + "\\ImageDataAll.xml");
                System.IO.FileStream fs = System.IO.File.Create(savePath + "\\ImageDataAll.xml");
                if (fs != null)
                    fs.Close();
                XmlSerializerHelper<PaperImageDateAll>.Serialize(savePath + "\\ImageDataAll.xml", paperImageDateAll);
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "保存扫描结果失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 构造上传类
        /// </summary>
        /// <param name="psiaData"></param>
        /// <param name="psilaData"></param>
        private void CreateUpLoadData(PaperScanInfoDataAll psiaData, out PaperScanInfoUpLoadDataAll psilaData)
        {
            // Builds a flattened upload copy of psiaData. Each student keeps admission number,
            // absence, violation, card type and SubjectRecs, while each objective answer is turned
            // into strings.
            psilaData = new PaperScanInfoUpLoadDataAll();

            psilaData.ExamId = psiaData.ExamId;
            psilaData.PaperId = psiaData.PaperId;
            // Students starts empty, so a psiaData with no students yields an upload object with
            // an empty list rather than null.
            psilaData.Students = new List<PaperScanInfoUpLoadData>();

            PaperScanInfoUpLoadData tempData;

            ObjectResultUpload tempUploadData;

            foreach (PaperScanInfoData data in psiaData.Students)
            {
                tempData = new PaperScanInfoUpLoadData();
                // Scalar fields are copied one by one, so any PaperScanInfoData member not listed
                // here is left out of the upload.
                tempData.AdmissionNumber = data.AdmissionNumber;
                tempData.LackTest = data.LackTest;
                tempData.Violation = data.Violation;
                tempData.CardType = data.CardType;
                foreach (ObjectResult objData in data.ObjectResultList)    //遍历每个客观题的结果
                {
                    tempUploadData = new ObjectResultUpload();
                    // A question with a sub-question gets a combined number joined by an
                    // underscore. For example, question 12 with sub-question 3 becomes "12_3".
                    if (objData.IsHasSmallQuestion)
                    {
                        tempUploadData.QuestionNum = objData.QuestionNum + "_" + objData.SmallQuestionNum;
                    }
                    else
                    {
                        tempUploadData.QuestionNum = objData.QuestionNum;
                    }
                    tempUploadData.ChoiceCount = objData.ChoiceCount;
                    // A question with an empty result list is still added, with QuestionResult
                    // left at its default. Every objective question therefore appears in the
                    // upload, answered or not.
                    if (objData.QuestionResult.Count == 0)
                    {
                        tempData.ObjectResultList.Add(tempUploadData);
                        continue;
                    }
                    string strReturn = "";
                    // The answers are joined with "|" and no trailing separator: results A, C and
                    // D give "A|C|D", and a single B gives "B".
                    for (int i = 0; i < objData.QuestionResult.Count; i++)
                    {
                        if (i != 0)
                        {
                            strReturn += "|";
                        }
                        strReturn += objData.QuestionResult[i];
                    }
                    tempUploadData.QuestionResult = strReturn;
                    tempData.ObjectResultList.Add(tempUploadData);
                }
                // SubjectRecs is assigned as is, with no conversion like the objective results
                // get.
                tempData.SubjectRecs = data.SubjectRecs;
                psilaData.Students.Add(tempData);
            }
        }



        /// <summary>
        /// 保存错误扫描结果
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <param name="psiData">试卷结果</param>
        /// <param name="sn">序列号</param>
        /// <returns></returns>
        public bool SaveErrorResult(out string fileName, PaperScanInfoData psiData, int sn)
        {
            // The stem is "Error\" plus the current time as an OLE Automation date number plus sn.
            // Two calls at the same instant with different sn values get different stems, and the
            // suffix loop below resolves any clash that remains.
            string basePath = "Error\\" + (DateTime.Now.ToOADate().ToString()) + sn.ToString();
            fileName = basePath + "_0";
            string configFile = strWorkTempFilePath + "\\" + fileName + "\\ScanResult.xml";
            try
            {
                int i = 0;
                // Counts up from "_0" until the folder name is free. If "_0" and "_1" already
                // exist, "_2" is used.
                while (System.IO.Directory.Exists(strWorkTempFilePath + "\\" + fileName))
                {
                    i++;
                    fileName = basePath + "_" + i;
                }

                // CreateDirectory also creates the Error parent folder when it is missing.
                System.IO.Directory.CreateDirectory(strWorkTempFilePath + "\\" + fileName);
                // From here on, fileName is the full folder path, which the out value returns on
                // success. If an exception occurs before this line, fileName still holds the
                // relative name.
                fileName = strWorkTempFilePath + "\\" + fileName;

                psiData.SourcePath = fileName;
                configFile = fileName + "\\ScanResult.xml";

                // No delete is needed here, because the folder was just created and is empty.
                System.IO.FileStream fs = System.IO.File.Create(configFile);
                if (fs != null)
                    fs.Close();
                XmlSerializerHelper<PaperScanInfoData>.Serialize(configFile, psiData);
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "保存扫描结果失败, 原因如下：" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 读取扫描结果
        /// </summary>
        public bool ReadResult(string admissionNum, out PaperScanInfoData psiData)
        {
            // psiData is null on every false return except one where deserialization itself threw
            // after setting it.
            psiData = null;
            try
            {
                // Reads only the normal-record location <root>\<admissionNum>\ScanResult.xml.
                // Error records under Error can't be reached through an admission number.
                string configFile = strWorkTempFilePath + "\\" + admissionNum + "\\ScanResult.xml";
                if (!System.IO.File.Exists(configFile))
                {
                    return false;
                }

                XmlSerializerHelper<PaperScanInfoData>.DeSerialize(configFile, out psiData);
                // A null result from the helper counts as failure and is not logged.
                if (psiData == null)
                    return false;
            }
            catch (Exception exp)
            {
                Log.WriteLog("Scan_Log", "读取试卷结果失败, 原因如下：" + exp.ToString());
                // Besides logging to Scan_Log, the exception text is shown in a message box, which
                // blocks the calling thread until it is closed.
                MessageBox.Show(exp.ToString());
                return false;
            }
            return true;
        }

        //读取图片数据
        public bool ReadImageData(string savePath, out PaperImageDateAll paperImageDateAll)
        {
            paperImageDateAll = null;
            try
            {
                // A missing ImageDataAll.xml returns false with a null result and writes no log
                // entry.
                string ImageFile = savePath + "\\ImageDataAll.xml";
                if (!System.IO.File.Exists(ImageFile))
                {
                    return false;
                }

                XmlSerializerHelper<PaperImageDateAll>.DeSerialize(ImageFile, out paperImageDateAll);
                if (paperImageDateAll == null)
                    return false;
            }
            catch (Exception exp)
            {
                Log.WriteLog("Scan_Log", "读取试卷结果失败, 原因如下：" + exp.ToString());
                // As in ReadResult, the failure is logged and also shown in a blocking message
                // box.
                MessageBox.Show(exp.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 移动备份
        /// </summary>
        /// <param name="admissionNum">文件名</param>
        /// <param name="pathName">新文件名</param>
        /// <returns></returns>
        public bool ChangeAdmissionToPath(string admissionNum, out string pathName)
        {
            // Moves a normal record folder into the Error area under a fresh name. This stem has
            // no serial number, so uniqueness rests entirely on the suffix loop.
            string basePath = "Error\\" + (DateTime.Now.ToOADate().ToString());
            pathName = basePath + "_0";

            try
            {
                int i = 0;
                while (System.IO.Directory.Exists(strWorkTempFilePath + "\\" + pathName))
                {
                    i++;
                    pathName = basePath + "_" + i;
                }

                // When the source folder is missing, an empty Error record folder is still created
                // and true is returned, so the caller receives a usable path either way. The
                // missing source is only logged.
                if (!System.IO.Directory.Exists(strWorkTempFilePath + "\\" + admissionNum))
                {
                    Log.WriteLog("History_Log", "未找到文件：" + strWorkTempFilePath + "\\" + admissionNum);
                    System.IO.Directory.CreateDirectory(strWorkTempFilePath + "\\" + pathName);
                    pathName = strWorkTempFilePath + "\\" + pathName;
                    return true;
                }

                // Directory.Move needs the destination's parent folder to exist, which is why the
                // Error folder is created here. Move also fails when the target exists, and the
                // suffix loop rules that out.
                if(!System.IO.Directory.Exists(strWorkTempFilePath + "\\Error"))
                {
                    System.IO.Directory.CreateDirectory(strWorkTempFilePath + "\\Error");
                }
                System.IO.Directory.Move(strWorkTempFilePath + "\\" + admissionNum, strWorkTempFilePath + "\\" + pathName);
                // pathName switches from the relative name to the full path only on success. On an
                // exception it still holds the relative "Error\..." name.
                pathName = strWorkTempFilePath + "\\" + pathName;
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "移动文件失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 移动备份
        /// </summary>
        /// <param name="sourcePath">源文件</param>
        /// <param name="pathName">新文件名</param>
        /// <returns></returns>
        public bool ChangePathToPath(string sourcePath, out string pathName)
        {
            // Works like ChangeAdmissionToPath, but the source is any folder path instead of an
            // admission number under the root.
            string basePath = "Error\\" + (DateTime.Now.ToOADate().ToString());
            pathName = basePath + "_0";

            try
            {
                int i = 0;
                while (System.IO.Directory.Exists(strWorkTempFilePath + "\\" + pathName))
                {
                    i++;
                    pathName = basePath + "_" + i;
                }

                // A missing source is handled as in ChangeAdmissionToPath: an empty target folder
                // is made, and true is returned with its full path.
                if (!System.IO.Directory.Exists(sourcePath))
                {
                    Log.WriteLog("History_Log", "未找到文件：" + sourcePath);
                    System.IO.Directory.CreateDirectory(strWorkTempFilePath + "\\" + pathName);
                    pathName = strWorkTempFilePath + "\\" + pathName;
                    return true;
                }

                if (!System.IO.Directory.Exists(strWorkTempFilePath + "\\Error"))
                {
                    System.IO.Directory.CreateDirectory(strWorkTempFilePath + "\\Error");
                }
                // Directory.Move can't cross volumes, so sourcePath has to be on the same drive as
                // the cache root.
                System.IO.Directory.Move(sourcePath, strWorkTempFilePath + "\\" + pathName);
                pathName = strWorkTempFilePath + "\\" + pathName;
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "移动文件失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 移动文件
        /// </summary>
        /// <param name="sourcePath">源文件</param>
        /// <param name="admissionNum">新文件名</param>
        /// <param name="savePath">新文件路径</param>
        /// <returns></returns>
        public bool ChangePathToAdmission(string sourcePath, string admissionNum, out string savePath)
        {

            // The target is the normal-record folder for admissionNum. It is returned through
            // savePath even when the method fails.
            savePath = strWorkTempFilePath + "\\" + admissionNum;

            try
            {
                // Any existing record for this admission number is deleted first, because
                // Directory.Move refuses an existing destination. That old record is gone even if
                // the move then fails.
                if (System.IO.Directory.Exists(savePath))
                {
                    System.IO.Directory.Delete(savePath, true);
                }

                // If the source is missing, the admission number's folder is created empty and
                // nothing is moved.
                if (!System.IO.Directory.Exists(sourcePath))
                {
                    System.IO.Directory.CreateDirectory(savePath);
                }
                else
                {
                    // After the move, sourcePath no longer exists, and its contents, including
                    // ScanResult.xml and ExamImage, sit under the admission number.
                    System.IO.Directory.Move(sourcePath, savePath);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "移动文件失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取扫描正确结果
        /// </summary>
        /// <param name="paperDataList"></param>
        /// <returns></returns>
        public bool GetCorrectData(out List<PaperScanInfoData> paperDataList)
        {
            // Returns an empty list and true when the root folder is missing, so an absent folder
            // and a folder with no records look the same to the caller.
            paperDataList = new List<PaperScanInfoData>();
            try
            {
                if (!System.IO.Directory.Exists(strWorkTempFilePath))
                {
                    return true;
                }

                // Looks only one level deep: <root>\<name>\ScanResult.xml. The Error folder is
                // itself a subfolder, but its records sit a level lower, so error records are not
                // picked up here.
                System.IO.DirectoryInfo TheFolder = new System.IO.DirectoryInfo(strWorkTempFilePath);
                //遍历文件夹
                foreach (System.IO.DirectoryInfo dirInfo in TheFolder.GetDirectories())
                    foreach (System.IO.FileInfo nextFile in dirInfo.GetFiles())
                    {
                        // The name comparison is exact and case-sensitive, so only files named
                        // exactly ScanResult.xml are counted.
                        if (nextFile.Name == "ScanResult.xml")
                        {
                            // This new instance is replaced by the out argument. A null result is
                            // skipped silently.
                            PaperScanInfoData psiData = new PaperScanInfoData();
                            XmlSerializerHelper<PaperScanInfoData>.DeSerialize(nextFile.FullName, out psiData);
                            if (psiData != null)
                            {
                                paperDataList.Add(psiData);
                            }
                        }
                    }
            }
            catch (Exception e)
            {
                // One unreadable file ends the whole scan with false. Records read before it stay
                // in the list the caller receives.
                Log.WriteLog("History_Log", "获得正确数据失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取扫描错误结果
        /// </summary>
        /// <param name="paperDataList"></param>
        /// <returns></returns>
        public bool GetAllErrorData(out List<PaperScanInfoData> paperDataList)
        {
            // Mirrors GetCorrectData on <root>\Error, reading each
            // <root>\Error\<name>\ScanResult.xml written by SaveErrorResult or moved there by the
            // Change methods.
            paperDataList = new List<PaperScanInfoData>();
            try
            {
                if (!System.IO.Directory.Exists(strWorkTempFilePath + "\\Error"))
                {
                    return true;
                }

                System.IO.DirectoryInfo TheFolder = new System.IO.DirectoryInfo(strWorkTempFilePath + "\\Error");
                //遍历文件夹
                foreach (System.IO.DirectoryInfo dirInfo in TheFolder.GetDirectories())
                    foreach (System.IO.FileInfo nextFile in dirInfo.GetFiles())
                    {
                        if (nextFile.Name == "ScanResult.xml")
                        {
                            PaperScanInfoData psiData = new PaperScanInfoData();
                            XmlSerializerHelper<PaperScanInfoData>.DeSerialize(nextFile.FullName, out psiData);
                            if (psiData != null)
                            {
                                paperDataList.Add(psiData);
                            }
                        }
                    }
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "获得错误数据失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取准考证号图片
        /// </summary>
        /// <param name="savePath">路径</param>
        /// <param name="bmAdmission">图片</param>
        /// <returns></returns>
        public bool GetAdmissionImage(string savePath, out System.Drawing.Bitmap bmAdmission)
        {
            // The out bitmap starts as a 1x1 placeholder, so it is not null when the file is
            // missing.
            bmAdmission = new System.Drawing.Bitmap(1, 1);
            try
            {
                if (!System.IO.File.Exists(savePath + "\\Admission.jpg"))
                {
                    return false;
                }
                // Once the file is known to exist, the placeholder is disposed, and bmAdmission is
                // reassigned below.
                bmAdmission.Dispose();


                string filepath = savePath + "\\Admission.jpg";


                System.Drawing.Bitmap imageRead = null;
                // Loading is tried up to five times with a 500 ms sleep after each failure, so
                // about 2.5 s at most. DoEvents keeps the Windows Forms message queue processed
                // during each wait.
                for (int attempt = 0; attempt < 5 && imageRead == null; attempt++)
                {
                    try
                    {
                        imageRead = new System.Drawing.Bitmap(filepath);
                    }
                    catch
                    {
                        imageRead = null;
                        System.Threading.Thread.Sleep(500);
                        System.Windows.Forms.Application.DoEvents();
                        continue;
                    }
                    
                }

                if (imageRead == null)
                {
                    return false;
                }
                // Bitmap(string) keeps the file locked until it is disposed. The pixels are
                // therefore copied into a fresh bitmap and the loaded one is disposed, which
                // leaves Admission.jpg free to be moved or deleted later.
                bmAdmission = this.GetNewBitmap(imageRead);
                if (bmAdmission == null)
                {
                    imageRead.Dispose();
                    return false;
                }
                imageRead.Dispose();
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "读取准考证号图片失败, 原因如下：" + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 克隆图片
        /// </summary>
        /// <param name="imageRead">要克隆的图片</param>
        /// <returns></returns>
        private System.Drawing.Bitmap GetNewBitmap(System.Drawing.Bitmap imageRead)
        {
            // Makes a same-size, same-format copy by drawing the source onto a new bitmap at 0,0.
            // It tries up to five times with a 500 ms pause after each failure and returns null
            // when all attempts fail.
            System.Drawing.Bitmap bitmap = null;
            for (int i = 0; i < 5 && bitmap == null; i++)
            {
                try
                {
                    bitmap = new System.Drawing.Bitmap(imageRead.Width, imageRead.Height, imageRead.PixelFormat);
                    System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(imageRead, 0, 0);
                    // Disposing the Graphics releases the drawing surface. The new bitmap itself
                    // is handed back to the caller, who owns it.
                    g.Dispose();
            }
            catch (Exception)
            {
                // Setting bitmap back to null is what keeps the loop condition true for another
                // attempt.
                bitmap = null;
                System.Threading.Thread.Sleep(500);
                System.Windows.Forms.Application.DoEvents();
            }
            }
            return bitmap;
        }

        /// <summary>
        /// 获得试卷正面图片
        /// </summary>
        /// <param name="savePath">路径</param>
        /// <param name="bmFace">图片</param>
        /// <returns></returns>
        public bool GetFaceImage(string savePath, out System.Drawing.Bitmap bmFace)
        {
            // Reads the front of the first sheet, ExamImage\0_Face.jpg, using the same
            // placeholder, retry and copy steps as GetAdmissionImage.
            bmFace = new System.Drawing.Bitmap(1, 1);
            try
            {
                if (!System.IO.File.Exists(savePath + "\\ExamImage\\0_Face.jpg"))
                {
                    return false;
                }
                bmFace.Dispose();


                string filepath = savePath + "\\ExamImage\\0_Face.jpg";


                System.Drawing.Bitmap imageRead = null;
                for (int attempt = 0; attempt < 5 && imageRead == null; attempt++)
                {
                    try
                    {
                        imageRead = new System.Drawing.Bitmap(filepath);
                    }
                    catch
                    {
                        imageRead = null;
                        System.Threading.Thread.Sleep(500);
                        System.Windows.Forms.Application.DoEvents();
                        continue;
                    }

                }

                if (imageRead == null)
                {
                    return false;
                }
                // The copy is returned, so the source file is no longer held once imageRead is
                // disposed.
                bmFace = this.GetNewBitmap(imageRead);
                if (bmFace == null)
                {
                    return false;
                }
                imageRead.Dispose();
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "读取试卷正面图片失败, 原因如下：" + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获得试卷正面图片(指定序号)
        /// </summary>
        /// <param name="savePath">路径</param>
        /// <param name="bmFace">图片</param>
        /// <returns></returns>
        public bool GetFaceImageWithIndex(string savePath, int sheetIndex, out System.Drawing.Bitmap bmFace)
        {
            // Reads "<sheetIndex>_Face.jpg" under ExamImage. Here the index counts sheets, not the
            // pages counted in GetManualAnchorImageWithIndex.
            bmFace = new System.Drawing.Bitmap(1, 1);
            try
            {
                if (!System.IO.File.Exists(savePath + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg"))
                {
                    return false;
                }
                bmFace.Dispose();


                string filepath = savePath + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg";


                // Uses the same five-try, 500 ms load loop as the other image readers.
                System.Drawing.Bitmap imageRead = null;
                for (int attempt = 0; attempt < 5 && imageRead == null; attempt++)
                {
                    try
                    {
                        imageRead = new System.Drawing.Bitmap(filepath);
                    }
                    catch
                    {
                        imageRead = null;
                        System.Threading.Thread.Sleep(500);
                        System.Windows.Forms.Application.DoEvents();
                        continue;
                    }

                }

                if (imageRead == null)
                {
                    return false;
                }
                bmFace = this.GetNewBitmap(imageRead);
                if (bmFace == null)
                {
                    return false;
                }
                imageRead.Dispose();
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "读取试卷正面图片失败, 原因如下：" + e.ToString());
                return false;
            }

            return true;
        }


        /// <summary>
        /// 获得试卷背面图片(指定序号)
        /// </summary>
        /// <param name="savePath">路径</param>
        /// <param name="bmBack">图片</param>
        /// <returns></returns>
        public bool GetBackImageWithIndex(string savePath, int sheetIndex, out System.Drawing.Bitmap bmBack)
        {
            // Back-side counterpart of GetFaceImageWithIndex: sheet 2 reads ExamImage\2_Back.jpg.
            bmBack = new System.Drawing.Bitmap(1, 1);
            try
            {
                if (!System.IO.File.Exists(savePath + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg"))
                {
                    return false;
                }
                bmBack.Dispose();


                string filepath = savePath + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg";


                System.Drawing.Bitmap imageRead = null;
                for (int attempt = 0; attempt < 5 && imageRead == null; attempt++)
                {
                    try
                    {
                        imageRead = new System.Drawing.Bitmap(filepath);
                    }
                    catch
                    {
                        imageRead = null;
                        System.Threading.Thread.Sleep(500);
                        System.Windows.Forms.Application.DoEvents();
                        continue;
                    }

                }
                if (imageRead == null)
                {
                    return false;
                }
                // The copy is returned, so the back image file can be moved afterwards, as
                // ExchangeImagesWithIndex does.
                bmBack = this.GetNewBitmap(imageRead);
                if (bmBack == null)
                {
                    return false;
                }

                imageRead.Dispose();
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "读取试卷背面图片失败, 原因如下：" + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获得人工定位副本序号(指定序号)
        /// </summary>
        /// <param name="savePath">路径</param>
        /// <param name="bm">图片</param>
        /// <returns></returns>
        public bool GetManualAnchorImageWithIndex(string savePath, int pageIndex, out System.Drawing.Bitmap bm, out string imagePath)
        {
            bm = new System.Drawing.Bitmap(1, 1);
            imagePath = null;
            try
            {
                // pageIndex counts pages across both sides: even values map to the face and odd
                // values to the back of sheet pageIndex/2. For example, 5 maps to "2_Back.jpg" and
                // 4 to "2_Face.jpg".
                int index = pageIndex / 2;
                string sideSuffix = pageIndex % 2 == 0 ? "_Face.jpg" : "_Back.jpg";
                if (!System.IO.File.Exists(savePath + "\\ExamImage\\" + index.ToString() + sideSuffix))
                {
                    return false;
                }
                bm.Dispose();

                string filepath = savePath + "\\ExamImage\\" + index.ToString() + sideSuffix;
                // imagePath is set before loading, so it is filled even when the load or the copy
                // fails later. It stays null only when the file does not exist.
                imagePath = filepath;
                
                
                System.Drawing.Bitmap imageRead = null;
                for (int attempt = 0; attempt < 5 && imageRead == null; attempt++)
                {
                    try
                    {
                        imageRead = new System.Drawing.Bitmap(filepath);
                    }
                    catch
                    {
                        imageRead = null;
                        System.Threading.Thread.Sleep(500);
                        System.Windows.Forms.Application.DoEvents();
                        continue;
                    }

                }
                if (imageRead == null)
                {
                    return false;
                }
                bm = this.GetNewBitmap(imageRead);
                if (bm == null)
                {
                    return false;
                }
                imageRead.Dispose();
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "读取用于人工定位图片失败, 原因如下：" + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// 交换图片
        /// </summary>
        /// <param name="sheetIndex"></param>
        /// <param name="isDoublePage"></param>
        /// <returns></returns>
        public bool ExchangeImagesWithIndex(string path1, string path2, int sheetIndex, Boolean isDoublePage = true)
        {
            try
            {
                // Swaps one sheet's images between two record folders. All needed files are
                // checked first, because File.Move throws on a missing source, and nothing is
                // moved unless every one of them exists.
                if (isDoublePage)
                {
                    if (!System.IO.File.Exists(path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg") || !System.IO.File.Exists(path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg")
                            || !System.IO.File.Exists(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg") || !System.IO.File.Exists(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg"))
                    {
                        return false;
                    }
                    // A three-move swap through a temporary name in path2. For sheet 0,
                    // path1\0_Face.jpg becomes path2\0_FaceTemp.jpg, path2's face moves into
                    // path1, and then the temporary file takes path2's face name. This is needed
                    // because File.Move does not overwrite an existing file.
                    System.IO.File.Move(path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg", path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_FaceTemp.jpg");
                    System.IO.File.Move(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg", path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg");
                    System.IO.File.Move(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_FaceTemp.jpg", path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg");

                    // The back images are swapped the same way. A failure partway through is
                    // logged and returns false, and moves already made are not undone.
                    System.IO.File.Move(path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg", path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_BackTemp.jpg");
                    System.IO.File.Move(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg", path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg");
                    System.IO.File.Move(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_BackTemp.jpg", path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Back.jpg");
                }
                else
                {
                    // A single-sided sheet has only a face image, so only that pair is checked and
                    // swapped.
                    if (!System.IO.File.Exists(path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg") || !System.IO.File.Exists(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg"))
                    {
                        return false;
                    }
                    System.IO.File.Move(path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg", path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_FaceTemp.jpg");
                    System.IO.File.Move(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg", path1 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg");
                    System.IO.File.Move(path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_FaceTemp.jpg", path2 + "\\ExamImage\\" + sheetIndex.ToString() + "_Face.jpg");
                }

            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "交换试卷图片失败, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除指定扫描记录
        /// </summary>
        /// <param name="path">路劲</param>
        /// <returns></returns>
        public bool DeletePath(string path)
        {
            try
            {
                // A folder that is already gone counts as success, so deleting the same record
                // twice returns true both times.
                if (!System.IO.Directory.Exists(path))
                {
                    return true;
                }
                System.IO.Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                Log.WriteLog("History_Log", "删除扫描记录错误, 原因如下：" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据指定参数进行压缩
        /// </summary>
        /// <param name="bm">原始的Bitmap图像</param>
        /// <param name="outputFile">压缩后的图片</param>
        private void CompressImage(System.Drawing.Bitmap bm, string outputFile)
        {
            // Saves as JPEG at encoder quality 50 on the 0 to 100 scale of the quality parameter.
            long quality = 50L;
            System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
            System.Drawing.Imaging.Encoder myEncoder;
            System.Drawing.Imaging.EncoderParameter myEncoderParameter;
            System.Drawing.Imaging.EncoderParameters myEncoderParameters;

            // The JPEG encoder is looked up by MIME type among the installed GDI+ encoders.
            myImageCodecInfo = GetEncoderInfo("image/jpeg");
            myEncoder = System.Drawing.Imaging.Encoder.Quality;
            myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
            myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, quality);
            myEncoderParameters.Param[0] = myEncoderParameter;
            // Save overwrites outputFile when it exists. Exceptions are not caught here but in
            // SaveImage, which logs them and returns false.
            bm.Save(outputFile, myImageCodecInfo, myEncoderParameters);
        }

        /// <summary>
        /// Linear search over the installed encoders. It returns the first one whose MIME type
        /// matches exactly, or null when none matches.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            System.Drawing.Imaging.ImageCodecInfo[] encoders;
            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

    }
}
