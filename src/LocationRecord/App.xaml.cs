/*
 * Sets up the application at startup and provides shared helpers for the other windows. OnStartup
 * sorts the command-line and jump-list arguments into a language, a marker number and paths. The
 * paths go into the static Folder, XmlFile and Photos properties, which other code reads later. It
 * also detects a store-package run to set WorkPath and the module icon, loads settings, applies
 * any marker override and then shows the main window. The remaining static methods register the
 * Send To shortcut, cut one cell out of an image strip and open the About dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ControlLibrary;

namespace LocationRecord
{
	public partial class App : Application
	{
		/// <summary>
		/// Set by CheckFile: a directory argument clears XmlFile and any existing file argument
		/// clears Folder, so the last existing path decides which of the two stays non-empty.
		/// </summary>
		public static string Folder { get; private set; } = string.Empty;
		public static string XmlFile { get; private set; } = string.Empty;
		/// <summary>
		/// Collects every existing non-.xml file argument in argument order; nothing here ever
		/// clears it.
		/// </summary>
		public static List<string> Photos { get; private set; } = new ();

		// 近道プロトコル
		public const string ArgsURL = "locationrecord-args:";

		// スタートメニューのアイコン
		public static string WorkPath { get; private set; } = string.Empty;

		// モジュールアイコンのパス
		public static string ModuleIcon => Path.Combine (WorkPath, "ModuleIcon.ico");

		// ストアアプリなら true
		public static bool StoreApp { get; private set; } = false;

		// バージョン情報の取得
		public static VersionInfo VerInfo { get; private set; } = new (Assembly.GetExecutingAssembly ());

		// 数値文字列を表示種別に変換
		public static int MarkType (string value)
		{
			// 整数への変換
			if (!int.TryParse (value, out int n))
			{
				// Non-numeric text and numbers outside 1 to 37 both give -1, e.g. "12" gives 12
				// and "40" gives -1; OnStartup only applies positive results, so the saved marker
				// is kept.
				return -1;
			}
			// 番号チェック
			return ((1 <= n && n <= 37) ? n : -1);
		}

		/// <summary>
		/// 起動時の処理
		/// </summary>
		protected override void OnStartup (StartupEventArgs e)
		{
			// ディレクトリかファイルの存在チェック
			bool CheckFile (string name)
			{
				// ディレクトリがあるかどうかのチェック
				if (Directory.Exists (name))
				{
					// イメージフォルダ
					Folder = name;
					XmlFile = string.Empty;
					return true;
				}

				// ファイルがあるかどうかのチェック
				if (File.Exists (name))
				{
					// The extension is lower-cased first, so ".XML" is also treated as an XML
					// file.
					string ext = Path.GetExtension (name).ToLower ();
					if (".xml" == ext)
					{
						// XMLファイル
						XmlFile = name;
					}
					else
					{
						// 引数の写真ファイル
						Photos.Add (name);
					}
					Folder = string.Empty;
					return true;
				}
				// A path that does not exist is reported as false; the argument loop ignores the
				// result, while the jump-list loop uses it to move on to the next entry.
				return false;
			}

			// Windows ユニバーサル アプリ表示されない問題対策
			base.OnStartup (e);

			// ストアアプリか
			StoreApp = Libs.GetStoreLocal (Environment.GetCommandLineArgs ()[0], "YOUR_PACKAGE_FAMILY_NAME", out string localDir);
			// localDir comes from the store check above, so WorkPath, and ModuleIcon built from
			// it, are only valid after this line.
			WorkPath = AssemblyData.GetFilePath (Assembly.GetExecutingAssembly (), localDir);

			// ダークテーマレジストリ導入
			ColorTheme.DllHook (false, true);

			// プログラム引数を解釈する
			string langName = string.Empty;
			int marker = 0;
			string jumpList = "";
			// The jump-list string is returned through the out parameter, replacing the empty
			// initial value.
			foreach (string arg in Libs.ArgumentSplit (e.Args, ArgsURL, out jumpList))
			{
				// Every hyphen becomes a slash and the text is lower-cased, so "-JA" and "/ja"
				// match alike; CheckFile still receives the unchanged arg, so paths are
				// unaffected.
				string key = arg.Replace ("-", "/").ToLower ();
				if ("/ja" == key)
				{
					langName = "ja-JP";
				}
				else if ("/en" == key)
				{
					langName = "en-US";
				}
				else if (key.StartsWith ("/mark"))
				{
					// The five characters of "/mark" are skipped, e.g. "-mark7" becomes "/mark7",
					// then "7", then 7; later /ja or /en options override earlier ones.
					marker = MarkType (key.Substring (5));
				}
				else
				{
					// 写真/ファイル名
					_ = CheckFile (arg);
				}
			}

			// ポップアップメニュー経由
			if (0 < jumpList.IndexOf ('*'))
			{
				// アスタリスクで区切る
				foreach (string file in jumpList.Split (new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries))
				{
					// The string is only split when its first asterisk is past index 0; the first
					// piece that exists is applied and the rest are skipped.
					if (CheckFile (file))
					{
						// ひとつのみ
						break;
					}
				}
			}

			// 日本語と英語対応
			LocationRecord.Properties.Resources.Culture = Lang.SetCultureInfo (langName);

			// モジュールアイコンの作成
			if (StoreApp)
			{
				// Only store runs copy the icon to ModuleIcon under WorkPath, where SendToFile
				// refers to it.
				Libs.CopyModuleIcon (ModuleIcon, @"pack://application:,,,/Resources/LocationRecord.ico", false);
			}

			// 設定ファイル読み込み
			LocationRecord.Properties.Settings.Default.LoadSetting ();

			// マーカー種別変更
			if (0 < marker)
			{
				// This runs after LoadSetting so that a command-line marker overrides the loaded
				// value.
				LocationRecord.Properties.Settings.Default.Marker = marker;
			}

			// メインウィンドウ生成
			MainWindow main = new ();

			// メインウィンドウを表示する
			main.Show ();
		}

		/// <summary>
		/// アプリ終了時
		/// </summary>
		protected override void OnExit (ExitEventArgs e)
		{
			// ダークテーマレジストリ開放
			ColorTheme.DllFree ();

			// The theme hook is released before the base exit handling runs.
			base.OnExit (e);
		}

		/// <summary>
		/// 送るメニュー登録
		/// </summary>
		public static void SendToFile (bool del, Window win)
		{
			// 短縮リンクデータ
			Libs.ShortData shData = new ()
			{
				appName = LocationRecord.Properties.Resources.T_APPNAME,
				linkFile = LocationRecord.Properties.Resources.T_APPNAME + ".lnk",
				batchFile = Path.Combine (WorkPath, "LocationRecord.cmd"),
				description = "Send To Mode",
				argment = "",
				japan = (LocationRecord.Properties.Resources.Culture.LCID == 1041),
				iconNo = 0,
			};

			// ストアアプリの起動データ
			Libs.StoreData stData = null;
			// For non-store runs stData stays null and is passed to Libs.SendToFile as null.
			if (StoreApp)
			{
				stData = new ()
				{
					// url プロトコル
					protocol = ArgsURL,
					// モジュールアイコンファイルの位置
					moduleIcon = ModuleIcon,
					// 引数のファイル
					files = "%PRM%",
					// 送るメニューのコマンド
					cmd = Libs.SendToCmd,
				};
			}

			// japan is true only when the resource culture LCID is 1041, Japanese.
			Libs.SendToFile (shData, stData, del, win);
		}
		
		/// <summary>
		/// 画像の中から指定されたインデックス番のビットマップソースを取得する
		/// </summary>
		public static BitmapSource GetImage (BitmapImage original, int no, int width = 48, int height = 48)
		{
			// イメージの範囲チェック
			if (((int)original.Width < (width * (no + 1))) ||
				((int)original.Height < height))
			{
				// Cells are laid out left to right, so index 2 of 48-pixel cells needs a width of
				// at least 144; a narrower or shorter image gives null.
				return null;
			}

			// 取り出すイメージの切り抜く領域を計算する
			Rect rect = new (width * no, 0, width, height);

			// イメージを取り出す
			return GetImage (original, rect);
		}

		public static BitmapSource GetImage (BitmapImage original, Rect rect)
		{
			// 画像を切出してBitmapSourceで返す処理
			static Int32Rect RectToIntRect (Rect re)
			{
				// Fractional coordinates are truncated toward zero.
				return new Int32Rect ((int)re.X, (int)re.Y, (int)re.Width, (int)re.Height);
			}

			// Any failure while cropping or rendering also returns null, so callers must check for
			// null just as for the range check.
			try
			{
				//ビジュアルを改めて作成
				DrawingVisual drawingVisual = new ();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen ())
				{
					// 描画
					drawingContext.DrawImage (new CroppedBitmap (original, RectToIntRect (rect)), rect);
				}

				// 座標修正
				drawingVisual.Offset = new Vector (-drawingVisual.ContentBounds.X, -drawingVisual.ContentBounds.Y);

				//レンダリング
				RenderTargetBitmap rtb
					= new ((int)Math.Ceiling (drawingVisual.ContentBounds.Width),
							(int)Math.Ceiling (drawingVisual.ContentBounds.Height),
							96d,
							96d,
							PixelFormats.Pbgra32);
				// The crop is drawn at rect's own position, e.g. x=96 for index 2, and the offset
				// moves its bounds to the origin, so the 96 DPI target, sized by rounding those
				// bounds up, holds exactly the crop.
				rtb.Render (drawingVisual);

				return rtb;
			}
			catch
			{
				// 取得エラー
				return null;
			}
		}

		/// <summary>
		/// アバウトダイアログ
		/// </summary>
		public static void AboutDlg (IntPtr hwnd)
		{
			// パッケージインストール
			string vect = StoreApp
				? "https://blog.example/article/LocationRecord.html"
				: "https://www.vector.co.jp/soft/winnt/art/se523308.html";
			// The shared VerInfo instance is overwritten each time before the dialog is shown.
			VerInfo.Title = LocationRecord.Properties.Resources.T_APPNAME + " Version " + VerInfo.VersionStr;
			VerInfo.VectorUrl = vect;
			VerInfo.Copyright = "Copyright 2021-2025.";
			VerInfo.IconImage = new BitmapImage (new Uri (@"pack://application:,,,/Resources/LocationRecord.ico"));
			// The dialog is shown for the given window handle.
			new AboutDialog (VerInfo).Show3 (hwnd, null);
		}
	}
}
