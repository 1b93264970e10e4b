/*
 * Anchor-point mark: MarkPointType is overridden to read a fixed string held in this class instead
 * of the base value.
 */
using System;
using GalaSoft.MvvmLight;
using System.Xml.Serialization;

namespace TorteVo.Core.ViewModel
{
    public class AnchorNoLabelViewModel : MarkPointNoLabelViewModel
    {
        private String markPointType = "定位点标记";

        public override string MarkPointType
        {
            get { return this.markPointType; }
        }

        public static int AddCountTemp = 1;
    }
}
