// Stand-in replacement of Emgu CV (not to be had here): only the members TorteVo calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV
{
    public class MemStorage
    {
    }

    public class Contour<T> : IEnumerable<T> where T : struct
    {
        public Contour(MemStorage storage)
        {
            throw new NotImplementedException();
        }

        public Contour<T> HNext { get; private set; }

        public double Area { get { throw new NotImplementedException(); } }

        public double Perimeter { get { throw new NotImplementedException(); } }

        public Rectangle BoundingRectangle { get { throw new NotImplementedException(); } }

        public void PushMulti(T[] data, BACK_OR_FRONT backOrFront)
        {
            throw new NotImplementedException();
        }

        public IEnumerator<T> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
