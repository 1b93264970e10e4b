/*
 * A MarkPointNoLabelViewModel variant whose MarkPointType override returns the fixed text for an
 * absence mark; it adds no other behavior.
 */
using GalaSoft.MvvmLight;
using System.Xml.Serialization;
using System.Security.Cryptography;
using TorteVo.Core.Common;
using TorteVo.Core.Data;

namespace TorteVo.Core.ViewModel
{
    /// <summary>
    /// 缺考标记
    /// 无关联标签
    /// </summary>
    public class SignAreaNoLabelViewModel : MarkPointNoLabelViewModel
    {
        public override string MarkPointType
        {
            get
            {
                return markPointType;
            }
        }
        private string markPointType = "缺考标记";
    }
}
