// Stand-in for the scoring server's image upload, which is not to be had here. It follows the
// chunked protocol of TorteVo.Core's WebSocketHelper: the client announces a file in a text frame,
// the server asks for byte ranges in order, and answers the stored file's path when it is whole.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace ScoringServer
{
    /// <summary>
    /// One upload connection at ws://127.0.0.1:2425/websocket.
    /// </summary>
    public class UploadBehavior : WebSocketBehavior
    {
        readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        FileStream file;
        string path;
        long size;
        long blob;
        long received;

        /// <summary>
        /// Where the files are stored.
        /// </summary>
        public string Folder { get; set; }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
            {
                // {"opcode":"1","name":fileName,"size":bytes,"blob":largest chunk}
                Dictionary<string, object> announce = serializer.Deserialize<Dictionary<string, object>>(e.Data);
                CloseFile();
                size = Convert.ToInt64(announce["size"]);
                blob = Convert.ToInt64(announce["blob"]);
                received = 0;
                string directory = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(directory);
                path = Path.Combine(directory, Path.GetFileName(Convert.ToString(announce["name"])));
                file = File.Create(path);
                AskNext();
            }
            else if (e.IsBinary && file != null)
            {
                file.Write(e.RawData, 0, e.RawData.Length);
                received += e.RawData.Length;
                AskNext();
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            CloseFile();
        }

        /// <summary>
        /// Asks for the next range, or reports the stored path once every byte arrived.
        /// </summary>
        void AskNext()
        {
            if (received >= size)
            {
                CloseFile();
                Send(serializer.Serialize(new { startByte = size, stopByte = size, complete = true, path = path }));
            }
            else
            {
                long stop = blob > 0 ? Math.Min(size, received + blob) : size;
                Send(serializer.Serialize(new { startByte = received, stopByte = stop, complete = false, path = (string)null }));
            }
        }

        void CloseFile()
        {
            if (file != null)
            {
                file.Close();
                file = null;
            }
        }
    }
}
