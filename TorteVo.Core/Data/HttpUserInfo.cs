/*
 * User record read from XML whose root element is "result". XmlSerializer matches the lower-case
 * property names, including busRepaire and usernumber, as element names, so their spelling must
 * stay exact.
 */
using System;
using System.Xml.Serialization;

namespace TorteVo.Core.Data
{
    [Serializable]
    [XmlRoot(ElementName = "result")]
    public class HttpUserInfo
    {
        public string accountId { get; set; }
        public Boolean smsFlag { get; set; }
        public Boolean busRepaire { get; set; }
        public String userId { get; set; }
        public Boolean newsFlag { get; set; }
        public String userName { get; set; }

        public Boolean login { get; set; }
        public String usernumber { get; set; }
        public String password { get; set; }
        public String userSign { get; set; }
        public String ownId { get; set; }

        public String roleId { get; set; }
    }
}
