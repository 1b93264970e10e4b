using GalaSoft.MvvmLight;
using System.Xml.Serialization;

namespace TorteVo.Core.ViewModel
{
}
