namespace LocationRecord.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Resources() {
        }
        
        /// <summary>
        ///   このクラスによって使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LocationRecord.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   PickUpView
        ///   に貼ってあるクリップボードデータを貼り付けますか？
        /// </summary>
        public static string E_ClipData {
            get {
                return ResourceManager.GetString("E_ClipData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルの変換に失敗しました。
        /// </summary>
        public static string E_CONVERT {
            get {
                return ResourceManager.GetString("E_CONVERT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   空行
        /// </summary>
        public static string E_Empty {
            get {
                return ResourceManager.GetString("E_Empty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   対応していないファイルが含まれています。
        /// </summary>
        public static string E_IMAGE {
            get {
                return ResourceManager.GetString("E_IMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   JEPG に再保存しますか？
        /// </summary>
        public static string E_JEPGCONV {
            get {
                return ResourceManager.GetString("E_JEPGCONV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   指定したフォルダがありません。
        /// </summary>
        public static string E_NoFolder {
            get {
                return ResourceManager.GetString("E_NoFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0}
        ///   が開けません。
        /// </summary>
        public static string E_NOTFOUND {
            get {
                return ResourceManager.GetString("E_NOTFOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コピー先に同じファイルがあります。
        /// </summary>
        public static string E_OVERWRITE {
            get {
                return ResourceManager.GetString("E_OVERWRITE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   位置情報がなくリストに表示されていないデータは出力されません。
        /// </summary>
        public static string E_POSITION {
            get {
                return ResourceManager.GetString("E_POSITION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0}
        ///   とファイル名が重複しています。
        /// </summary>
        public static string E_SAMEFILE {
            get {
                return ResourceManager.GetString("E_SAMEFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   緯度：
        /// </summary>
        public static string L_LATITUDE {
            get {
                return ResourceManager.GetString("L_LATITUDE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   経度：
        /// </summary>
        public static string L_LONGITUDE {
            get {
                return ResourceManager.GetString("L_LONGITUDE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   追加
        /// </summary>
        public static string M_ADDIMAGE {
            get {
                return ResourceManager.GetString("M_ADDIMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   閲覧
        /// </summary>
        public static string M_BROWS {
            get {
                return ResourceManager.GetString("M_BROWS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   変更
        /// </summary>
        public static string M_CHANGE {
            get {
                return ResourceManager.GetString("M_CHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   クリップボード
        /// </summary>
        public static string M_CLIP {
            get {
                return ResourceManager.GetString("M_CLIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   閉じる
        /// </summary>
        public static string M_CLOSE {
            get {
                return ResourceManager.GetString("M_CLOSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コンバート
        /// </summary>
        public static string M_CONVERT {
            get {
                return ResourceManager.GetString("M_CONVERT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コピー
        /// </summary>
        public static string M_COPY {
            get {
                return ResourceManager.GetString("M_COPY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コピー
        /// </summary>
        public static string M_COPYFILE {
            get {
                return ResourceManager.GetString("M_COPYFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   カット
        /// </summary>
        public static string M_CUTT {
            get {
                return ResourceManager.GetString("M_CUTT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   削除
        /// </summary>
        public static string M_Del {
            get {
                return ResourceManager.GetString("M_Del", resourceCulture);
            }
        }
        
        /// <summary>
        ///   表示
        /// </summary>
        public static string M_DOCUMENT {
            get {
                return ResourceManager.GetString("M_DOCUMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   編集
        /// </summary>
        public static string M_EDIT {
            get {
                return ResourceManager.GetString("M_EDIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   フォルダ
        /// </summary>
        public static string M_FOLDER {
            get {
                return ResourceManager.GetString("M_FOLDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   地図
        /// </summary>
        public static string M_GMAP {
            get {
                return ResourceManager.GetString("M_GMAP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Image
        /// </summary>
        public static string M_IMAGE {
            get {
                return ResourceManager.GetString("M_IMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開く
        /// </summary>
        public static string M_LOAD {
            get {
                return ResourceManager.GetString("M_LOAD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開く
        /// </summary>
        public static string M_LOADFILE {
            get {
                return ResourceManager.GetString("M_LOADFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   最大
        /// </summary>
        public static string M_MAX {
            get {
                return ResourceManager.GetString("M_MAX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   メモ
        /// </summary>
        public static string M_MEMO {
            get {
                return ResourceManager.GetString("M_MEMO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   最小
        /// </summary>
        public static string M_MINI {
            get {
                return ResourceManager.GetString("M_MINI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   移動
        /// </summary>
        public static string M_MOVE {
            get {
                return ResourceManager.GetString("M_MOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   最近使用したファイル
        /// </summary>
        public static string M_MRU {
            get {
                return ResourceManager.GetString("M_MRU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   メッセージ
        /// </summary>
        public static string M_MSGBOX {
            get {
                return ResourceManager.GetString("M_MSGBOX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   位置情報なし
        /// </summary>
        public static string M_NO_LOCATION {
            get {
                return ResourceManager.GetString("M_NO_LOCATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   出力先フォルダ
        /// </summary>
        public static string M_OUTFOLDER {
            get {
                return ResourceManager.GetString("M_OUTFOLDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   上書き
        /// </summary>
        public static string M_OVERWRITE {
            get {
                return ResourceManager.GetString("M_OVERWRITE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   元に戻す
        /// </summary>
        public static string M_RESTORE {
            get {
                return ResourceManager.GetString("M_RESTORE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   保存
        /// </summary>
        public static string M_SAVE {
            get {
                return ResourceManager.GetString("M_SAVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   保存して閉じる
        /// </summary>
        public static string M_SAVECLOSE {
            get {
                return ResourceManager.GetString("M_SAVECLOSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   保存
        /// </summary>
        public static string M_SAVEFILE {
            get {
                return ResourceManager.GetString("M_SAVEFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サイズ
        /// </summary>
        public static string M_SIZE {
            get {
                return ResourceManager.GetString("M_SIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   バージョン
        /// </summary>
        public static string M_VERSION {
            get {
                return ResourceManager.GetString("M_VERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   全てのファイル(*.*)|*.*
        /// </summary>
        public static string T_ALLFILE {
            get {
                return ResourceManager.GetString("T_ALLFILE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   LocationRecord
        /// </summary>
        public static string T_APPNAME {
            get {
                return ResourceManager.GetString("T_APPNAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   更新日
        /// </summary>
        public static string T_DATETIME {
            get {
                return ResourceManager.GetString("T_DATETIME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイル名
        /// </summary>
        public static string T_FILENAME {
            get {
                return ResourceManager.GetString("T_FILENAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルパス
        /// </summary>
        public static string T_FILEPATH {
            get {
                return ResourceManager.GetString("T_FILEPATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   フォルダ
        /// </summary>
        public static string T_FOLDER {
            get {
                return ResourceManager.GetString("T_FOLDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   衛星写真
        /// </summary>
        public static string T_HYBRID {
            get {
                return ResourceManager.GetString("T_HYBRID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   緯度
        /// </summary>
        public static string T_LATITUDE {
            get {
                return ResourceManager.GetString("T_LATITUDE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   経度
        /// </summary>
        public static string T_LONGITUDE {
            get {
                return ResourceManager.GetString("T_LONGITUDE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   マーカー
        /// </summary>
        public static string T_MARKER {
            get {
                return ResourceManager.GetString("T_MARKER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   メモ
        /// </summary>
        public static string T_MEMO {
            get {
                return ResourceManager.GetString("T_MEMO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   写真
        /// </summary>
        public static string T_PHOTO {
            get {
                return ResourceManager.GetString("T_PHOTO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   検索
        /// </summary>
        public static string T_SEARCH {
            get {
                return ResourceManager.GetString("T_SEARCH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サイズ
        /// </summary>
        public static string T_SIZE {
            get {
                return ResourceManager.GetString("T_SIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   地図表示
        /// </summary>
        public static string T_VISIBLE {
            get {
                return ResourceManager.GetString("T_VISIBLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   拡大率
        /// </summary>
        public static string T_ZOOM {
            get {
                return ResourceManager.GetString("T_ZOOM", resourceCulture);
            }
        }
    }
}
