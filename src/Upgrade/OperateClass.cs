using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;

namespace PowerMonitor.Upgrade
{
    /// <summary>
    /// 升级操作类：读升级配置(INI)、从升级服务器下载文件、读版本列表(Update.xml)
    /// </summary>
    public class OperateClass
    {
        /// <summary>
        /// 读INI文件中某节某键的值(节名、键名不分大小写)，文件或键不存在时返回默认值
        /// </summary>
        public string ReadString(string section, string key, string strDefault, string iniPath)
        {
            if (!File.Exists(iniPath))
            {
                return strDefault;
            }
            string strSection = "";
            foreach (string strLine in File.ReadAllLines(iniPath))
            {
                string strText = strLine.Trim();
                if (strText.StartsWith("[") && strText.EndsWith("]"))
                {
                    strSection = strText.Substring(1, strText.Length - 2).Trim();
                    continue;
                }
                int iPos = strText.IndexOf('=');
                if (iPos > 0
                    && string.Equals(strSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(strText.Substring(0, iPos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return strText.Substring(iPos + 1).Trim();
                }
            }
            return strDefault;
        }

        /// <summary>
        /// 用给定的用户名、密码下载 server + remoteDir + fileName 到本地目录 localDir(不存在则创建)，
        /// 返回是否下载成功；服务器不通或文件不存在时返回false，本地文件不变
        /// </summary>
        public bool Download(string localDir, string fileName, string server, string user, string pwd, string remoteDir)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(user, pwd);
                    byte[] data = client.DownloadData(server + remoteDir + fileName);
                    Directory.CreateDirectory(localDir);
                    File.WriteAllBytes(Path.Combine(localDir, fileName), data);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 读版本列表：&lt;Update&gt;&lt;Version No="版本号"&gt;要下载的文件名&lt;/Version&gt;...&lt;/Update&gt;，
        /// 返回 版本号→文件名；文件不存在或格式不对时抛出异常
        /// </summary>
        public Hashtable SelectXML(string xmlPath)
        {
            Hashtable htVersion = new Hashtable();
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            foreach (XmlElement node in doc.SelectNodes("/Update/Version"))
            {
                htVersion[node.GetAttribute("No")] = node.InnerText.Trim();
            }
            return htVersion;
        }
    }
}
