/*
 * Checks for a newer release by comparing version keys in the local Update.xml with a copy
 * downloaded from the server. The constructor reads the server settings from an INI file and
 * downloads the new XML once. ControlUpdate runs on form load, on the button and from
 * CheckVersion. It loads both files, collects every newer version into slUpgrade and shows the
 * highest one in txtLastVersion. If anything is newer it opens frmUpdate, asking first unless the
 * upgrade was requested directly, and the downloaded XML replaces the local one when there is
 * nothing to install or frmUpdate returns OK.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace PowerMonitor.Upgrade
{
    public partial class Upgrader : Form
    {
         #region ---- Members ----
        public static string strServer = "";
        public static string strUserID = "";
        public static string strPwd = ""; 
         /// <summary>
         /// Each ControlUpdate call clears this and refills it with key and value for every version
         /// newer than the installed one; being static, it outlives the form instance.
         /// </summary>
         public static SortedList<string, string> slUpgrade = new SortedList<string, string>();
             
        private readonly OperateClass operateclass = new OperateClass();
        private readonly String strIniName = Application.StartupPath + @"\update\UpgradeSet.ini";

        private readonly string strNewXmlName = Application.StartupPath + @"\update\NewVersion\Update.xml";
        private readonly string strOldXmlName = Application.StartupPath + @"\update\Update.xml";

        private string strOldVersion = "";
         #endregion

        public Upgrader()
        {
            InitializeComponent();
            strServer = operateclass.ReadString("UpgradeSet", "Server", "", strIniName);
            strUserID = operateclass.ReadString("UpgradeSet", "UserID", "", strIniName);
            strPwd = operateclass.ReadString("UpgradeSet", "Pwd", "", strIniName);
            txtVesion.Text = strVersion;
            txtVesionInfo.Text = strVersionInfo;
            // The download result is kept so CheckVersion can skip the comparison when the new
            // Update.xml could not be fetched; the Load and button handlers do not check it.
            _bLoad = operateclass.Download(Application.StartupPath + @"\update\NewVersion\", "Update.xml", strServer, strUserID, strPwd, "Update/TestMonitor/" ) ;
        }

        public static Hashtable HTable1 = null;
        public static Hashtable HTable2 = null;
        private string strVersion = "1.0.0.001";
        private string strVersionInfo = "Date:2014.12.29";
        private Boolean _bLoad = false;

		#region ---- Events ----
		private void Upgrade_Load(object sender, EventArgs e)
		{
            ControlUpdate(false  );
		}		

		private void btnUpgrade_Click(object sender, EventArgs e)
		{
            ControlUpdate(true );
        }

        public Boolean CheckVersion()
        {
            if (_bLoad == false)
            { 
                return false ; 
            }
            
             return     ControlUpdate  (false );
        }

        /// <summary>
        /// bDirectUpgrade is true for the button path: read failures and the up-to-date case get
        /// message boxes, and the confirmation prompt is skipped; returns true only when frmUpdate
        /// closes with OK.
        /// </summary>
        private Boolean ControlUpdate(Boolean bDirectUpgrade)
        {
            Boolean bRes = false;
            try
            {
                HTable1 = operateclass.SelectXML(strOldXmlName);
                HTable2 = operateclass.SelectXML(strNewXmlName);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (bDirectUpgrade) System.Windows.Forms.MessageBox.Show("读取版本文件失败：" + ex.Message, "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

             #region---- Original ----
            slUpgrade.Clear();
            IDictionaryEnumerator oldEnumerator = new SortedList(HTable1).GetEnumerator();  //old version, ascending: the last key is the current one
            IDictionaryEnumerator newEnumerator = HTable2.GetEnumerator();  //new version
            string keys = "";
             while (oldEnumerator.MoveNext())
            {
                if (keys == "")
                {
                    keys = oldEnumerator.Key.ToString(); 
                }
                else
                {
                    keys +="\n"+  oldEnumerator.Key ;
                }
            }
             if (keys.IndexOf("\n") != -1)
             {
                 strOldVersion = keys.Substring(keys.LastIndexOf("\n") + 1, keys.Length - keys.LastIndexOf("\n")-1);
             }
             else
             {
                 strOldVersion = keys; 
             }
             while (newEnumerator.MoveNext())
             {
                 if ( string .Compare( strOldVersion,   newEnumerator.Key.ToString()  )<0)
                 {
                     // txtLastVersion is never cleared, so it keeps the highest newer key seen by
                     // any call on this form.
                     if (string.IsNullOrEmpty(txtLastVersion.Text) || string.Compare(txtLastVersion.Text, newEnumerator.Key.ToString()) < 0)
                     {
                         txtLastVersion.Text = newEnumerator.Key.ToString(); 
                     }
                     slUpgrade[newEnumerator.Key.ToString()] = newEnumerator.Value.ToString();
                 }
             }
          

             #endregion
            // With nothing newer found in this or an earlier call, the box shows the built-in
            // version string.
            if (string.IsNullOrEmpty(txtLastVersion.Text))
            {
                txtLastVersion.Text = strVersion ;
             }

            if (slUpgrade.Count > 0)
            {
               
                if (bDirectUpgrade == false && System.Windows.Forms.DialogResult.Yes != System.Windows.Forms.MessageBox.Show(
                    "软件有新版本，是否要升级?", "提示", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk))
                {
                    bRes = false;
                }
                else
				{
					frmUpdate FS = new frmUpdate();
					if (FS.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						bRes= true;
					}
					else
					{
						bRes = false; 
					}
                }
            }
            else
            {
                if (bDirectUpgrade  )
                {
                    System.Windows.Forms.MessageBox.Show("当前版本已经是最新版本，不需要升级！", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
                // With nothing to install, the downloaded file becomes the local baseline for the
                // next check.
                System.IO.File.Copy(this.strNewXmlName, this.strOldXmlName, true);
                bRes = false ; 
            }
            // A declined or cancelled upgrade leaves the old file in place, so the same versions
            // are offered again on the next check.
            if (bRes==true  )  System.IO.File.Copy(this.strNewXmlName, this.strOldXmlName, true);
             return bRes ; 
         }
		   #endregion

    }
}
