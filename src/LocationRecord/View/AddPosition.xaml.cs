/*
 * Provides a dialog, owned by MainWindow, that collects one image file plus a latitude and
 * longitude. The image comes from a context-menu pick or a single dropped file, and MainWindow's
 * helpers validate and preview it. Coordinates can be typed or taken from the clipboard. A
 * clipboard listener registered on Loaded and removed on Closing passes each text change to
 * Convert, which fills the two boxes. The OK button checks the file and the coordinate ranges and
 * sets DialogResult true, after which the caller reads Latitude, Longitude and ImageFile.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Windows.Controls.Primitives;
using ControlLibrary;

namespace LocationRecord
{
	/// <summary>
	/// AddPosition.xaml
	/// </summary>
	public partial class AddPosition : Window
	{
		/// <summary>
		/// Supplies image selection, preview and the file checks used below.
		/// </summary>
		private MainWindow _Main;

		/// <summary>
		/// Recomputed on each access; it is only meaningful once the native window exists, i.e.
		/// from SourceInitialized on.
		/// </summary>
		private IntPtr Handle => new WindowInteropHelper(this).Handle;

		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		/// <summary>
		/// Stays null until an image is chosen; File.Exists returns false for null, so OK then
		/// reports E_IMAGE.
		/// </summary>
		public string ImageFile { get; private set; }

		// カラーテーマ指定
		private ColorTheme _Theme = new ();

		// クリップボードのデータ
		private string PreviousData = string.Empty;

		// ウィンドウスタイル
		private const int GWL_STYLE = -16;
		/// <summary>
		/// Clearing these style bits removes the maximize and minimize buttons.
		/// </summary>
		private const uint WS_MAXIMIZEBOX = 0x00010000;
		private const uint WS_MINIMIZEBOX = 0x00020000;

		// コンストラクタ
		public AddPosition (MainWindow main)
		{
			_Main = main;
			// The owner is set before InitializeComponent so the dialog belongs to the main
			// window.
			Owner = main;

			InitializeComponent ();

			// ロードイベントのハンドラーを追加
			Loaded += AddPosition_Loaded;

			// Title初期化
			Title = Properties.Resources.M_ADDIMAGE;

			// UIのローカライズ初期化
			if (Lang.isJapan)
			{
				// ラベル中央揃え
				lblLat.HorizontalContentAlignment = HorizontalAlignment.Center;
				// The two labels are centred only for the Japanese UI.
				lblLng.HorizontalContentAlignment = HorizontalAlignment.Center;
			}

			// ウィンドウハンドルが作られた直後
			SourceInitialized += (s, e) =>
			{
				// 最大化ボタンと最小化ボタンを無効にする
				uint style = (uint)Win32API.GetWindowLongPtr (Handle, GWL_STYLE);
				style &= ~WS_MAXIMIZEBOX;
				style &= ~WS_MINIMIZEBOX;
				// The saved placement is restored here, and Closing writes the current one back to
				// the same setting.
				Win32API.SetWindowLongPtr (Handle, GWL_STYLE, style);

				// ウィンドウ位置
				Win32API.SetWindowPosition (Properties.Settings.Default.AddPosDlg, this, true, true);
			};

			// ウィンドウが閉じる直前 
			Closing += (s, e) =>
			{
				// クリップボード モニタ終了
				Win32API.RemoveClipboardFormatListener (Handle);

				// ウィンドウ位置
				Properties.Settings.Default.AddPosDlg = Win32API.GetWindowPosition (this);
			};
		}

		/// <summary>
		/// The hook and the clipboard listener need the window handle, so both are set up here
		/// rather than in the constructor.
		/// </summary>
		private void AddPosition_Loaded (object sender, RoutedEventArgs e)
		{
			// Colorテーマ初期化
			_Theme.Setup (this, false, true);

			// フックプロージャ追加(wndprocの前に処理)
			HwndSource.FromHwnd (Handle).AddHook (WndProc);

			// クリップボード モニタ開始
			_ = Win32API.AddClipboardFormatListener (Handle);
		}

		// メッセージを監視するフックプロージャ
		private IntPtr WndProc (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// システムメニューの言語切替
			Win32API.SystemMenu (null, msg, wParam, ref handled);

			// 通知エリア領域のダークモードメニューを表示
			if (_Theme.CheckTheme (this, msg, lParam, winType: true))
			{
				// Theme messages that CheckTheme consumes are marked handled.
				handled = true;
			}

			// クリップボードの内容が変わったとき
			if (Win32API.WM.CLIPBOARDUPDATE == msg)
			{
				OnClipboardUpdate ();
				// Clipboard updates are consumed here and not passed on.
				handled = true;
			}

			// この戻り値はハンドルされない
			return IntPtr.Zero;
		}

		// クリップボードの内容が変わったとき
		private void OnClipboardUpdate ()
		{
			// 文字列以外は除外
			try
			{
				// 文字列以外をチェック
				if (!Clipboard.ContainsText ())
				{
					// Non-text clipboard content is ignored silently.
					return;
				}

				// Any exception while reading the clipboard is shown as a red tip for two seconds.
				Convert (Clipboard.GetText ().Trim ());
			}
			catch
			{
				// クリップボード取得エラー
				MsgBox.PopupTip (this, Properties.Resources.E_ClipData
								, Colors.Red, Colors.AntiqueWhite
								, PlacementMode.Center, 2000);
			}
		}

		// クリップボードのテキストを緯度と経度に分解変換
		public void Convert (string data)
		{
			// クリップボードが空の時
			if (0 == data.Length)
			{
				// クリップボードは要求された形式のデータを含んでいません。
				MsgBox.PopupTip (this, Properties.Resources.E_Empty
									, Colors.Red, Colors.AntiqueWhite
									, PlacementMode.Center, 2000);
				// Empty or whitespace-only text shows a tip and does not update PreviousData.
				return;
			}

			// 前回と同じ
			if (PreviousData == data)
			{
				// Identical text is skipped, so copying the same text again does not overwrite
				// edited boxes; PreviousData is stored before parsing, so unparsable text is
				// remembered too.
				return;
			}

			// 今回のデータ
			PreviousData = data;

			// コンマ区切りのデータかどうか
			string[] parts = data.Split (',');

			// 緯度, 経度
			if ((2 == parts.Length) &&
				double.TryParse (parts[0], out double lat) &&
				double.TryParse (parts[1], out double lon))
			{
				// チェックなし
				latitude.Text = $"{lat:F6}";
				// For example, "35.681236,139.767125" splits into two parts, giving 35.681236 and
				// 139.767125 with six decimals; no range check is done until OK.
				longitude.Text = $"{lon:F6}";
			}

			// 地理院タイル ,z,x,y,lat,lon
			if ((5 == parts.Length) &&
				double.TryParse (parts[3], out lat) &&
				double.TryParse (parts[4], out lon))
			{
				// チェックなし
				latitude.Text = $"{lat:F6}";
				// A five-part string takes its fourth and fifth fields, e.g.
				// "15,29105,12903,35.68,139.76" gives 35.680000 and 139.760000; any other shape
				// leaves both boxes unchanged.
				longitude.Text = $"{lon:F6}";
			}
		}

		/// <summary>
		/// 画像の取り扱い
		/// </summary>
		// マウス右ボタンの「画像を選択」メニュー
		private void ImageRep_Click (object sender, RoutedEventArgs e)
		{
			string file = _Main.ImageSelect ();
			if (string.Empty == file)
			{
				// An empty result from ImageSelect leaves the current image and preview unchanged.
				return;
			}

			msgBox.Visibility = Visibility.Collapsed;
			ImageFile = file;
			picBox.Source = _Main.ImageBox (file);
			picBox.Visibility = Visibility.Visible;
		}

		// ファイルがドロップされた
		private void ImageBox_Drop (object sender, DragEventArgs e)
		{
			string[] files = (string[])e.Data.GetData (DataFormats.FileDrop);

			// 複数のファイルと対応外のファイルは除く
			if (null == files || 1 != files.Length || !_Main.DragImage (files[0]))
			{
				// Drops of no files, several files, or a file DragImage rejects are ignored.
				return;
			}

			msgBox.Visibility = Visibility.Collapsed;
			ImageFile = files[0];
			picBox.Source = _Main.ImageBox (files[0]);
			picBox.Visibility = Visibility.Visible;
		}

		// ファイルがドラッグされた
		private void ImageBox_DragEnter (object sender, DragEventArgs e)
		{
			// ドロップされたデータの形式をチェック
			if (e.Data.GetDataPresent (DataFormats.FileDrop))
			{
				// ファイル名の配列を取得
				string[] files = (string[])e.Data.GetData (DataFormats.FileDrop);
				// 複数のファイルは除く
				if (1 < files.Length)
				{
					// More than one file, or a file DragImage rejects, returns before the Copy
					// effect is set.
					return;
				}
				// 要対応拡張子データかどうかのチェック
				if (!_Main.DragImage (files[0]))
				{
					return;
				}

				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}

		// ボタンの処理
		private void button_Ok (object sender, RoutedEventArgs e)
		{
			// 画像ファイル
			if (!File.Exists (ImageFile))
			{
				_ = MsgBox.Show (this, Properties.Resources.E_IMAGE
					, Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 画像ファイルのチェック
			if (!_Main.CheckImage (ImageFile))
			{
				// CheckImage returning false is reported with E_SAMEFILE.
				_ = MsgBox.Show (this, Properties.Resources.E_SAMEFILE
					, Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 緯度と経度
			if (double.TryParse (latitude.Text, out double lat) &&
				double.TryParse (longitude.Text, out double lon))
			{
				double la = Math.Abs (lat);
				double lo = Math.Abs (lon);
				// Absolute values are checked, so latitude must lie within ±90 and longitude
				// within ±180; e.g. -33.86, 151.21 passes and 95, 10 fails.
				if ((0d <= la && la <= 90d) &&
					(0d <= lo && lo <= 180d))
				{
					Latitude = lat;
					Longitude = lon;

					// Setting DialogResult closes the dialog with success.
					DialogResult = true;
					return;
				}
			}
			_ = MsgBox.Show (this, Properties.Resources.E_POSITION
				, Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
			// Any parse or range failure keeps the dialog open and returns focus to the latitude
			// box.
			latitude.Focus ();
		}
	}
}
