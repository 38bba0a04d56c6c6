/*
 * Holds the updater's settings (target file name, remote path and the autoRun and autoUpdate
 * flags) and stores them as one Setting element under a configuration root in an XML file in the
 * startup folder. LoadAppSettingFile fills the fields from that file. If the file is missing, it
 * writes the current values back through SaveAppSettingFile. The class also creates the backup
 * folder and marshals control updates onto the UI thread. It reads the local version from the
 * target file or version.xml, and the host version from update.txt in the backup folder. Errors
 * are shown in message boxes rather than thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ALST.Utilities;

namespace VALBELIA.Updater
{
    public class Configurations
    {
        /// <summary>
        /// Full path of the settings XML, fixed by the constructor and shared by load and save.
        /// </summary>
        private string appSettingFile;
        /// <summary>
        /// Backup folder under the startup directory, created by CreateTempFoler and searched by
        /// GetVersionFromHost for update.txt.
        /// </summary>
        public string bakPath;

        /// <summary>
        /// Name of the program file relative to the startup folder; GetVersionOfApp reads its
        /// version.
        /// </summary>
        public string fileName;
        public string remotePath;
        public bool autoUpdate;
        public bool autoRun;

        // *********************************************************
        public Configurations()
        {
            appSettingFile = Application.StartupPath + "\\updater_setting.config";
            bakPath = Application.StartupPath + "\\bak_App\\";

            // Starting values, so a first run with no config file saves these along with both
            // flags false.
            fileName = "";
            remotePath = "";
        }

        // *********************************************************
        public void LoadAppSettingFile()
        {
            if (File.Exists(appSettingFile))
            {
                XmlTextReader objXmlReader = null;

                try
                {
                    objXmlReader = new XmlTextReader(new FileStream(appSettingFile,
                                                                    FileMode.Open));

                    objXmlReader.XmlResolver = null;
                    objXmlReader.WhitespaceHandling = WhitespaceHandling.None;

                    // Skips the XML declaration and any whitespace so the reader stands on the
                    // root element.
                    objXmlReader.MoveToContent();
                    if (objXmlReader.Name != "configuration")
                        throw new ApplicationException("");

                    // Moves to the first child. If that is an end tag, one more Read is taken
                    // before Setting is required; any other layout throws into the catch below.
                    objXmlReader.Read();
                    if (objXmlReader.NodeType == XmlNodeType.EndElement)
                        objXmlReader.Read();

                    if (objXmlReader.Name != "Setting")
                        throw new ApplicationException("Setting node not found.");

                    fileName = objXmlReader.GetAttribute("fileName");
                    // The stored value is passed through Cryptor.Decrypt here, matching
                    // Cryptor.Encrypt with the same flag in SaveAppSettingFile.
                    remotePath = Cryptor.Decrypt(objXmlReader.GetAttribute("remotePath"), true);
                    // Convert.ToBoolean accepts the "True"/"False" text written by bool.ToString,
                    // and gives false for a missing attribute. Other text throws, leaving the
                    // fields after it unchanged.
                    autoRun = Convert.ToBoolean(objXmlReader.GetAttribute("autoRun"));
                    autoUpdate = Convert.ToBoolean(objXmlReader.GetAttribute("autoUpdate"));
                }
                catch (Exception ex)
                {
                    // Not rethrown: the caller continues with whatever fields were set before the
                    // failure.
                    MessageBox.Show("Error while reading config file: " + ex.ToString());
                }
                finally
                {
                    if (objXmlReader != null)
                        objXmlReader.Close();
                }
            }
            else 
            {
                MessageBox.Show("Config file not exists !", "Message", MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                SaveAppSettingFile();
            }
            
        }

        // *********************************************************
        public void SaveAppSettingFile()
        {
            XmlTextWriter xmlWriter = null;

            try
            {
                // FileMode.Create truncates any existing file, so each save rewrites the whole
                // document.
                xmlWriter = new XmlTextWriter(new FileStream(appSettingFile, FileMode.Create), System.Text.Encoding.UTF8);

                xmlWriter.Formatting = Formatting.Indented;

                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("configuration");
                    xmlWriter.WriteStartElement("Setting");
                        xmlWriter.WriteAttributeString("fileName", fileName);
                        
                        xmlWriter.WriteAttributeString("remotePath", Cryptor.Encrypt(remotePath, true));
                        xmlWriter.WriteAttributeString("autoRun", autoRun.ToString());
                        xmlWriter.WriteAttributeString("autoUpdate", autoUpdate.ToString());
                    xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();

                xmlWriter.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // After a failure above the writer is still open; closing it releases the file.
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }

        // *********************************************************
        public bool CreateDirectory(string path)
        {
            try
            {
                // Directory.CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while create data directory: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// The bool from CreateDirectory is ignored; a failure only shows its message box.
        /// </summary>
        public void CreateTempFoler()
        {
            if (!Directory.Exists(bakPath))
            {
                CreateDirectory(bakPath);
            }
        }

        //Useful methods
        /// <summary>
        /// Control change value in thread
        /// </summary>
        /// <param name="control"></param>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        public void SetControlPropertyValue(Control control, string propertyName, object propertyValue)
        {
            try
            {
                // When called from a worker thread, this runs itself again on the control's thread
                // through Invoke and waits for it.
                if (control.InvokeRequired)
                {
                    SetControlValueCallback DeleControl = new SetControlValueCallback(SetControlPropertyValue);
                    control.Invoke(DeleControl, new object[] { control, propertyName, propertyValue });
                }
                else
                {
                    foreach (var p in control.GetType().GetProperties())
                    {
                        // Names are compared upper-cased, so "text" sets Text. A wrong value type
                        // throws into the empty catch and nothing is reported.
                        if (p.Name.ToUpper() == propertyName.ToUpper())
                            p.SetValue(control, propertyValue, null);
                    }
                } 
                
            }
            catch
            {
            }
        }

        private delegate void SetControlValueCallback(Control control, string propertyName, object propertyValue);

        public void SetTextBoxSelectedAll(TextBox control)
        {
            try
            {
                if (control.InvokeRequired)
                {
                    SetTextBoxSelectedAllCallback DeleControl = new SetTextBoxSelectedAllCallback(SetTextBoxSelectedAll);
                    control.Invoke(DeleControl, new object[] { control });
                }
                else
                {
                    control.SelectAll();
                }

            }
            catch
            {
            }
        }

        private delegate void SetTextBoxSelectedAllCallback(TextBox control);

        public string GetVersionOfApp()
        {
            string version = "";

            if (File.Exists(Application.StartupPath + "\\" + fileName))
            {
                version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Application.StartupPath + "\\" + fileName).ProductVersion;
            }
            if (version == null || version=="")
            {
                // Fallback when no version was found: the whole text of version.xml is returned as
                // it stands, without parsing.
                if (File.Exists(Application.StartupPath + "\\version.xml"))
                {
                    return File.ReadAllText(Application.StartupPath + "\\version.xml");
                }
            }

            return version;
        }

        public string GetVersionFromHost()
        {
            string version = "";

            // The full text of update.txt is returned as it is; without that file the result is an
            // empty string.
            if (File.Exists(bakPath + "\\update.txt"))
            {
                return File.ReadAllText(bakPath + "\\update.txt");
            }

            return version;
        }
    }

}
