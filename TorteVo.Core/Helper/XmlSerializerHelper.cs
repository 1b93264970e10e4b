/*
 * Generic helpers save an object of type T to an XML file with XmlSerializer and load it back the
 * same way. Both report success as a bool and write any exception to the Config_Log log instead of
 * throwing. Serialize writes obj as the file's whole content, and DeSerialize reads that content
 * back into a new T.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using TorteVo.Core.Common;


namespace TorteVo.Core.Helper
{
    public class XmlSerializerHelper<T> where T : class,new()
    {
        /// <summary>
        /// 保存实体至XML
        /// </summary>
        /// <param name="strFilePath">XML文件路径</param>
        /// <param name="obj">需要保存的实体</param>
        /// <returns></returns>
        public static bool Serialize(string strFilePath, T obj)
        {
            TextWriter writer = null;
            try
            {
                // StreamWriter creates the file or truncates an existing one before anything is
                // written.
                writer = new StreamWriter(strFilePath);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                //将整个实体添加到XML文档中去
                serializer.Serialize(writer, obj);
                writer.Close();
            }
            catch (Exception ex)
            {
                if (writer != null)
                {
                    writer.Close();
                }
                Log.WriteLog("Config_Log", strFilePath + "\r\n" + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// 反序列化XML到实体
        /// </summary>
        /// <returns></returns>
        public static bool DeSerialize(string strFilePath, out T obj)
        {
            // Stays null on every failure path, so callers must check the return value before
            // using obj.
            obj = null;
            FileStream fs = null;
            try
            {
                fs = new FileStream(strFilePath, FileMode.Open);
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));
                XmlTextReader reader = new XmlTextReader(fs);
                // With a null XmlResolver the reader does not fetch external DTDs or entities
                // referenced by the file.
                reader.XmlResolver = null;
                // Reports only significant whitespace to the serializer.
                reader.WhitespaceHandling = WhitespaceHandling.Significant;
                reader.Normalization = true;
                obj = (T)mySerializer.Deserialize(reader);
                fs.Close();
            }
            catch (Exception ex)
            {
                if (fs != null)
                {
                    fs.Close();
                }
                Log.WriteLog("Config_Log", strFilePath + "\r\n" + ex.ToString());
                return false;
            }
            return true;

        }
    }
}
