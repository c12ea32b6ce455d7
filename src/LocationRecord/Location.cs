using GMap.NET.WindowsPresentation;
using System;
using System.Windows.Controls;

namespace LocationRecord
{
    /// <summary>
    /// 位置情報
    /// </summary>
    public class Location
    {
        /// <summary>
        /// 位置情報
        /// </summary>
        /// <param name="file">フアイルパス</param>
        /// <param name="lat">緯度</param>
        /// <param name="lon">経度</param>
        public Location(string file, double lat, double lon)
        {
            path = file;
            latitude = lat;
            longitude = lon;

            memo = string.Empty;

            // The default marker comes from settings. LoadSetting keeps a loaded Marker within 1
            // to 37, so the byte cast keeps its value.
            type = (byte)Properties.Settings.Default.Marker;
            // New records start visible and unchanged, and a hidden record reports mark 0.
            visible = true;
            update = false;
        }

        /// <summary>
        /// フアイルパス
        /// </summary>
        public string path { get; set; }
        /// <summary>
        /// フォルダ名
        /// </summary>
        public string folder { get { return System.IO.Path.GetDirectoryName(path); } }
        /// <summary>
        /// フアイル名
        /// </summary>
        public string name { get { return System.IO.Path.GetFileName(path); } }
        /// <summary>
        /// メモ
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 緯度
        /// </summary>
        public double latitude { get; set; }
        /// <summary>
        /// 経度
        /// </summary>
        public double longitude { get; set; }
        /// <summary>
        /// フアイルサイズ
        /// </summary>
        public long size { get; set; }
        /// <summary>
        /// 時刻
        /// </summary>
        public DateTime date { get; set; }
        /// <summary>
        /// マーカ
        /// </summary>
        public GMapMarker marker { get; set; }
        /// <summary>
        /// 形状
        /// </summary>
        public byte type { get; set; }
        /// <summary>
        /// 表示フラグ
        /// </summary>
        public bool visible { get; set; }
        /// <summary>
        /// 変更フラグ
        /// </summary>
        public bool update { get; set; }

        /// <summary>
        /// 地図表示Mark
        /// </summary>
        public int mark { get { return visible == false ? 0 : type; } }
        /// <summary>
        /// グリッド表示形状ID
        /// </summary>
        public static int gridType { get { return 2; } }

        /// <summary>
        /// フアイルのサイズ・時刻を獲得
        /// </summary>
        /// <returns></returns>
        public bool FileInfo()
        {
            // Any failure returns false, and size is then left unchanged.
            try
            {
                var file = new System.IO.FileInfo(path);
                date = file.LastWriteTime;
                size = file.Length;
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// マーカ情報を更新
        /// </summary>
        public void UpdateMarker()
        {
            (marker.Shape as CustomMarker).UpdateMarker();
        }
        /// <summary>
        /// マーカ情報を更新
        /// </summary>
        public void UpdatePhoto()
        {
            (marker.Shape as CustomMarker).UpdatePhoto();
        }
        /// <summary>
        /// マーカ情報を更新
        /// </summary>
        public void UpdateMemo()
        {
            (marker.Shape as CustomMarker).UpdateMemo();
        }
    }
}
