// Stand-in replacement of AForge.NET (not to be had here): only the members TorteVo calls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Imaging
{
    public class Blob
    {
        public Rectangle Rectangle { get; private set; }

        public int Area { get; private set; }
    }

    public class BlobCounter
    {
        public bool FilterBlobs { get; set; }

        public int MinWidth { get; set; }

        public int MinHeight { get; set; }

        public int MaxWidth { get; set; }

        public int MaxHeight { get; set; }

        public void ProcessImage(Bitmap image)
        {
            throw new NotImplementedException();
        }

        public Blob[] GetObjectsInformation()
        {
            throw new NotImplementedException();
        }

        public List<IntPoint> GetBlobsEdgePoints(Blob blob)
        {
            throw new NotImplementedException();
        }
    }
}
