/*
 * Holds the application's settings in one shared instance and stores them as LocationRecord.xml
 * under App.WorkPath. LoadSetting prepares the MRU list, reads each known element through
 * GetSettings and its list readers, and records the file's write time. It then upgrades values
 * stored in older formats according to the saved Version. SaveSetting writes the current values
 * back, but skips writing when the file's write time no longer matches the one recorded at the
 * last load or save. SettingTime, which both methods set, ties the two together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using ControlLibrary;

namespace LocationRecord.Properties
{
    internal sealed class Settings : ViewModelBase
    {
        /// <summary>
        /// This is the single instance returned by Default. Location, for example, reads Marker
        /// from it.
        /// </summary>
        private static Settings defaultInstance = new Settings();
        private const string _strFileName = "LocationRecord.xml";

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Holds the write time of the settings file as last loaded or saved, which FileTimeCheck
        /// compares against.
        /// </summary>
        DateTime SettingTime;
        /// <summary>
        /// The format number read from the file. It stays 0 when the element is missing, which
        /// makes LoadSetting run every upgrade step.
        /// </summary>
        int Version;

        /// <summary>
        /// The MRU capacity passed to MRUManage.Initialize.
        /// </summary>
        public readonly int MRUCount = 16;

        public string MainView { get; set; } = string.Empty;
        public string MainWindow { get; set; } = string.Empty;
        public string MarkerDlg { get; set; } = string.Empty;
        public string MemoDlg { get; set; } = string.Empty;
        public string AddPosDlg { get; set; } = string.Empty;
        public string ColumInfo { get; set; } = string.Empty;
        public string DataFolder { get; set; } = string.Empty;
        public string PhotoFolder { get; set; } = string.Empty;
        public double Zoom { get; set; } = 20;
        /// <summary>
        /// Defaults to 4, and values read from the file outside 1 to 37 also fall back to 4.
        /// </summary>
        public int Marker { get; set; } = 4;

        public MruManage MRUManage { get; private set; } = new MruManage();
        public List<string> FolderList { get; private set; } = new List<string>();
        //旧バージョン（V2.1.0まで）で使っていたバッファ
        private string Folder { get; set; } = string.Empty;

        public Settings()
        {
        }
        //参照チェック
        bool FileTimeCheck(string file)
        {
            // Returns true only when the file exists and its write time differs from SettingTime,
            // meaning it changed since this instance last read or wrote it. A missing file or an
            // error gives false, so saving goes ahead.
            if (File.Exists(file))
            {
                try
                {
                    return SettingTime != File.GetLastWriteTime(file);
                }
                catch { }
            }
            return false;
        }
        public void SaveSetting()
        {
            var path = Path.Combine(App.WorkPath, _strFileName);
            if (FileTimeCheck(path))
            {
                return;
            }
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            try
            {
                using (XmlWriter xw = XmlWriter.Create(path, settings))
                {
                    xw.WriteStartElement("Settings");
                    xw.WriteElementString("Version", string.Format("{0}", App.VerInfo.VersionNum));

                    // MainView and the legacy Folder are not written, only their converted forms
                    // MainWindow and FolderList.
                    xw.WriteElementString("MainWindow", this.MainWindow);
                    xw.WriteElementString("MarkerDlg", this.MarkerDlg);
                    xw.WriteElementString("MemoDlg", this.MemoDlg);
                    xw.WriteElementString("AddPosDlg", AddPosDlg);
                    xw.WriteElementString("ColumInfo", ColumInfo);

                    xw.WriteElementString("DataFolder", DataFolder);
                    xw.WriteElementString("PhotoFolder", PhotoFolder);
                    xw.WriteElementString("Zoom", string.Format("{0}", Zoom));
                    xw.WriteElementString("Marker", string.Format("{0}", Marker));
                    xw.WriteStartElement("MRUList");
                    foreach (var mru in MRUManage.List)
                    {
                        xw.WriteElementString("File", mru.file);
                    }
                    xw.WriteEndElement();
                    xw.WriteStartElement("FolderList");
                    foreach (var folder in FolderList)
                    {
                        xw.WriteElementString("Folder", folder);
                    }
                    xw.WriteEndElement();
                    xw.WriteEndElement();
                }
                // Recording the new write time stops the next SaveSetting from treating this write
                // as an outside change.
                SettingTime = File.GetLastWriteTime(path);
            }
            catch (Exception) { }
        }
        public void LoadSetting()
        {
            // The MRU list is initialized before reading so that MRUList entries can be added to
            // it.
            MRUManage.Initialize(App.WorkPath, MRUCount);
            MRUManage.AddIcon(".xml", "pack://application:,,,/ControlLibrary;component/images/Xml.png");

            var path = Path.Combine(App.WorkPath, _strFileName);
            // On a read error, such as a missing file, the write time is still recorded and the
            // upgrade steps are skipped.
            try
            {
                // The first element, the Settings root, passes control to GetSettings, which reads
                // up to its end tag.
                using (XmlReader reader = XmlReader.Create(path))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                            GetSettings(reader);
                    }
                }
                SettingTime = File.GetLastWriteTime(path);
            }
            catch (Exception) { SettingTime = File.GetLastWriteTime(path); return; }

            // ConvertPos runs first because it also replaces ColumInfo with the "Colum:" part of
            // MainView, and the column step below then rewrites that text.
            if (Version < 19)
            {
                //フォーマット変更
                //前のフォーマットは {X=217,Y=148} {Width=1137, Height=930}
                this.MainWindow = ConvertPos(MainView);
                var colum = ColumInfo;
                ColumInfo = string.Empty;
                // Needs "Colum:" and "Width:" with at least six entries each. Each id is shifted
                // by 1, column 0 with width 40 is put first and column 7 with width 100 last. For
                // example "Colum:0,1,2,3,4,5,Width:50,60,70,80,90,100," becomes
                // "Colum:0,1,2,3,4,5,6,7,Width:40,50,60,70,80,90,100,100,". Otherwise ColumInfo
                // stays empty.
                int id1 = colum.IndexOf("Colum:");
                int id2 = colum.IndexOf("Width:");
                if (0 <= id1 && 0 < id2)
                {
                    var colum1 = colum.Substring(0, id2);
                    var colum2 = colum.Substring(id2);
                    // Substring(6) drops the six-character prefix. A trailing comma leaves an
                    // empty last entry, which is ignored because only the first six entries are
                    // used.
                    var id3 = colum1.Substring(6).Split(new char[] { ',' });
                    var id4 = colum2.Substring(6).Split(new char[] { ',' });
                    var list = new List<Tuple<int, int>>();
                    if (6 <= id3.Length && 6 <= id4.Length)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            list.Add(Tuple.Create(int.Parse(id3[i]) + 1, int.Parse(id4[i])));
                        }
                        list.Insert(0, Tuple.Create(0, 40));
                        list.Add(Tuple.Create(7, 100));

                        colum1 = "Colum:";
                        colum2 = "Width:";
                        foreach (var info in list)
                        {
                            colum1 += string.Format("{0},", info.Item1);
                            colum2 += string.Format("{0},", info.Item2);
                        }
                        ColumInfo = colum1 + colum2;
                    }
                }
            }
            // Each pipe-separated part of the old Folder string is trimmed and empty parts are
            // skipped, so "A|B|" adds A and B to FolderList.
            if (Version < 20)
            {
                //Folder:Str1|Str2|Str3|
                foreach (var str in Folder.Split(new char[] { '|' }))
                {
                    var dir = str.Trim();
                    if (!string.IsNullOrEmpty(dir))
                    {
                        FolderList.Add(dir);
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the value from Libs.CheckValue only when it lies between min and max inclusive,
        /// and returns def otherwise. For Marker, a stored 40 becomes 4.
        /// </summary>
        int CheckValue(string str, int def, int max, int min)
        {
            int t1 = Libs.CheckValue(str, def);
            return min <= t1 && max >= t1 ? t1 : def;
        }
        /// <summary>
        /// XmlReader
        /// </summary>
        /// <param name="reader"></param>
        private void GetSettings(XmlReader reader)
        {
            // An empty Settings element has no children and no end tag, so the method returns at
            // once. Otherwise child elements are read until the Settings end tag, and unknown
            // names are skipped.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "Settings")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Version":
                            Version = Libs.CheckValue(reader.ReadString(), Version);
                            break;
                        case "MainView":
                            MainView = Libs.CheckValue(reader.ReadString(), MainView);
                            break;
                        case "MainWindow":
                            this.MainWindow = Libs.CheckValue(reader.ReadString(), this.MainWindow);
                            break;
                        case "MarkerDlg":
                            this.MarkerDlg = Libs.CheckValue(reader.ReadString(), this.MarkerDlg);
                            break;
                        case "MemoDlg":
                            this.MemoDlg = Libs.CheckValue(reader.ReadString(), this.MemoDlg);
                            break;
                        case "AddPosDlg":
                            AddPosDlg = Libs.CheckValue(reader.ReadString(), AddPosDlg);
                            break;
                        case "ColumInfo":
                            ColumInfo = Libs.CheckValue(reader.ReadString(), ColumInfo);
                            break;
                        // Folder elements inside FolderList are consumed by GetFolderList, so only
                        // a Folder directly under Settings reaches this case.
                        case "Folder":
                            Folder = Libs.CheckValue(reader.ReadString(), Folder);
                            break;
                        case "DataFolder":
                            DataFolder = Libs.CheckValue(reader.ReadString(), DataFolder);
                            break;
                        case "PhotoFolder":
                            PhotoFolder = Libs.CheckValue(reader.ReadString(), PhotoFolder);
                            break;
                        case "Zoom":
                            Zoom = Libs.CheckValue(reader.ReadString(), Zoom);
                            break;
                        case "Marker":
                            Marker = CheckValue(reader.ReadString(), 4, 37, 1);
                            break;
                        case "MRUList":
                            GetMRUList(reader);
                            break;
                        case "FolderList":
                            GetFolderList(reader);
                            break;
                        default: break;
                    }
                }
            }
        }
        /// <summary>
        /// Adds each File element to the MRU list until the MRUList end tag. Other elements inside
        /// it are ignored.
        /// </summary>
        private void GetMRUList(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "MRUList")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element &&
                    "File" == reader.Name)
                {
                    MRUManage.Add(reader.ReadString());
                }
            }
        }
        /// <summary>
        /// Appends each Folder element until the FolderList end tag, keeping entries already in the
        /// list.
        /// </summary>
        private void GetFolderList(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "FolderList")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element &&
                    "Folder" == reader.Name)
                {
                    FolderList.Add(reader.ReadString());
                }
            }
        }

        /// <summary>
        /// Converts the old MainView text into the placement CSV stored in MainWindow. recode[1]
        /// holds the position and recode[2] the size. Braces, labels and spaces are stripped and
        /// the size is added to the position, so {X=217,Y=148} and {Width=1137, Height=930} give
        /// left 217, top 148, right 1354 and bottom 1078.
        /// </summary>
        public string ConvertPos(string data)
        {
            var recode = data.Split(new char[] { '\n' });
            if (recode.Length < 3)
            {
                return string.Empty;
            }

            try
            {
                var pos = new WINDOWPLACEMENT();
                pos.Init();
                pos.flags = 0;
                pos.showCmd = 1;
                var c0 = Regex.Replace(recode[1], @"{X=|Y=|}", string.Empty);
                var v0 = c0.Split(new char[] { ',' });
                pos.rcNormalPosition_left = int.Parse(v0[0]);
                pos.rcNormalPosition_top = int.Parse(v0[1]);
                var c1 = Regex.Replace(recode[2], @"{Width=|Height=| |}", string.Empty);
                var v1 = c1.Split(new char[] { ',' });
                pos.rcNormalPosition_right = pos.rcNormalPosition_left + int.Parse(v1[0]);
                pos.rcNormalPosition_bottom = pos.rcNormalPosition_top + int.Parse(v1[1]);
                // An empty placement, missing "Colum:" text or any parse failure gives an empty
                // string.
                if (pos.IsEmpty())
                {
                    return string.Empty;
                }

                //Colum情報取得
                int id = data.IndexOf("Colum:");
                if (id < 0)
                {
                    return string.Empty;
                }
                // ColumInfo receives everything from "Colum:" onward, which LoadSetting then
                // converts to the new column layout.
                ColumInfo = data.Substring(id);

                return pos.ToCsvString();
            }
            catch { }
            return string.Empty;
        }
    }
}
