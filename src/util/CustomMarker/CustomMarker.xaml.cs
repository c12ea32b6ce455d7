/*
 * Shows one GMap.NET map marker for one Location record as a WPF control with an icon, a hover
 * popup holding the memo and a picture, and drag-to-move. The constructor links the marker, the
 * Location and this control to each other through Tag, Shape and data.marker, then picks the icon
 * by cropping a sprite sheet with an entry from _vImageRect. Pressing the left button selects the
 * record, captures the mouse and hands map panning to the right button. Moves while captured set
 * the marker's position, write the new latitude and longitude back into the Location and ask the
 * main window to refresh. Releasing the button restores panning, and unloading detaches every
 * handler and reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using GMap.NET.WindowsPresentation;

namespace LocationRecord
{
	public partial class CustomMarker : UserControl
	{
		// ドラッグ開始地点
		private Point FirstPos = new Point(0, 0);

		/// <summary>
		/// Each entry crops one icon from the sprite sheet and gives the marker offset for it, and
		/// the index is the Location type minus one. For example, (11, 12, 46, 46, 22, 45) gives a
		/// 35 x 34 rect at (11, 12) and an offset of (11 - 22, -34) = (-11, -34).
		/// </summary>
		private static ImageData[] _vImageRect = new ImageData[]{
			new ImageData(  11, 12,  46, 46, 22, 45),   // 無し
			new ImageData(  58, 14,  91, 46, 68, 45),       // 学校
			new ImageData( 112, 26, 132, 46,118, 45),       // 銀行
			new ImageData( 154, 14, 187, 46,164, 45),       // 公共施設
			new ImageData( 203, 14, 237, 46,208, 45),       // 図書館
			new ImageData( 257, 26, 277, 46,263, 45),       // 病院
			new ImageData( 305, 26, 325, 46,311, 45),       // ＫＦＣ
			new ImageData( 348, 14, 381, 46,357, 45),       // コンビニ
			new ImageData( 401, 26, 421, 46,407, 45),       // ファストフード
			new ImageData( 443, 14, 476, 46,452, 45),       // ATM
			new ImageData( 489, 14, 523, 46,493, 45),       // カー用品
			new ImageData( 540,  2, 564, 46,552, 45),       // ガソリンスタンド
			new ImageData( 587, 14, 620, 46,597, 45),       // レストラン
			new ImageData( 641, 16, 661, 46,647, 45),       // とっくりさん
			new ImageData( 683, 14, 716, 46,693, 45),       // ベーカリー
			new ImageData( 732,  3, 756, 46,744, 45),       // 郵便ポスト
			new ImageData( 778, 14, 812, 46,783, 45),       // 温泉
			new ImageData( 828, 14, 861, 46,838, 45),       // 駐車場
			new ImageData( 875, 14, 908, 46,884, 45),       // トイレ
			new ImageData( 921, 14, 955, 46,926, 45),       // デパート
			new ImageData( 971, 14,1004, 46,981, 45),       // 遊園地
			new ImageData(1025, 26,1045, 46,1031, 45),      // 喫茶店
			new ImageData(1068, 14,1101, 46,1078, 45),      // ビール
			new ImageData(1115, 14,1148, 46,1124, 45),      // カクテル
			new ImageData(1163, 14,1196, 46,1173, 45),      // ワイン
			new ImageData(1211, 14,1245, 46,1215, 45),      // コーヒー
			new ImageData(1259, 14,1292, 46,1268, 45),      // オーダー
			new ImageData(1313, 26,1333, 46,1319, 45),      // レストラン
			new ImageData(1356, 14,1389, 46,1365, 45),      // レジャー系
			new ImageData(1401, 14,1435, 46,1406, 45),      // 美容床屋
			new ImageData(1451, 14,1484, 46,1461, 45),      // ショッピング
			new ImageData(1505, 26,1525, 46,1511, 45),      // クリーニング
			new ImageData(1548, 14,1581, 46,1557, 45),      // ハンドバック
			new ImageData(1594, 14,1628, 46,1599, 45),      // カジノ
			new ImageData(1644,  2,1668, 46,1656, 45),      // チャペル
			new ImageData(1697, 26,1717, 46,1703, 45),      // 観光
			new ImageData(1745, 26,1765, 46,1751, 45)       // エアポケット
		};

		/// <summary>
		/// オフセットから位置を計算
		/// </summary>
		private struct ImageData
		{
			/// <summary>
			/// Stored as x, y, width and height, converted in the constructor from the left, top,
			/// right and bottom arguments.
			/// </summary>
			private readonly Rect rect;
			private Point pos;

			public Rect area
			{
				get { return rect; }
			}
			public Point offset
			{
				// The X part is area.Left minus pos.X, and the Y part moves the image up by its
				// full height so that its bottom edge sits on the map position.
				get { return new Point(area.Left - pos.X, -area.Height); }
			}
			public ImageData(int left, int top, int right, int bottom, int x, int y)
			{
				// Width and height are the differences of the edges, for example 46 - 11 = 35 and
				// 46 - 12 = 34.
				rect = new Rect(left, top, right - left, bottom - top);
				pos = new Point(x, y);
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CustomMarker(MainWindow window, GMapMarker marker, Location data)
		{
			InitializeComponent();

			this.MainWindow = window;

			// Marker must be set before GetImage is called further down, because GetImage writes
			// Marker.Offset.
			this.Marker = marker;
			// Every other method here gets the Location back by casting Marker.Tag, so the Tag is
			// the single link from this control to its record.
			marker.Tag = data;				// tag
			marker.Shape = this;
			marker.Shape.Visibility = data.visible ? Visibility.Visible : Visibility.Collapsed;
			// This is the base stacking value, and the hover handlers add and subtract 10000 on
			// top of it.
			marker.ZIndex = 1000;
			// The back-reference lets code that holds only the Location reach its map marker.
			data.marker = marker;

			// Type 1 maps to entry 0, and any type past the end of the table falls back to entry 0
			// inside GetImage.
			icon.Source = GetImage(data.type - 1);		// アイコンイメージ

			memo.Text = data.memo;

			////////////////////////////////////////////////////////////

			// ウィンドウが閉じる時のイベントハンドラ追加
			Unloaded += CustomMarker_Unloaded;
			// ウインドウが読みこまれる時のイベントハンドラ追加
			Loaded += CustomMarker_Loaded;

			////////////////////////////////////////////////////////////

			// マウスカーソルが領域内に入った時
			MouseEnter += MarkerControl_MouseEnter;
			// マウスカーソルが領域内から出た時
			MouseLeave += MarkerControl_MouseLeave;

			// マウスカーソル移動
			MouseMove += CustomMarker_MouseMove;
			// 左クリックが離された時
			MouseLeftButtonUp += CustomMarker_MouseLeftButtonUp;
			// 左クリックした時
			MouseLeftButtonDown += CustomMarker_MouseLeftButtonDown;

			// ポップアップ表示位置
			popup.Placement = PlacementMode.Mouse;

			// 写真情報の貼り付け
			picture.Source = MainWindow.ImageBox(data.path);
		}

		/// <summary>
		/// マーカー更新
		/// </summary>
		public void UpdateMarker()
		{
			// 新しい種別のマーカー
			Location data = Marker.Tag as Location;
			// If Tag is not a Location, the first table entry is used.
			icon.Source = GetImage(data == null ? 0 : data.type - 1);
		}

		/// <summary>
		/// 写真更新
		/// </summary>
		public void UpdatePhoto()
		{
			// ポップアップ
			Location data = Marker.Tag as Location;
			picture.Source = MainWindow.ImageBox(data.path);
		}

		/// <summary>
		/// メモ更新
		/// </summary>
		public void UpdateMemo()
		{
			// ポップアップ
			Location data = Marker.Tag as Location;
			memo.Text = data.memo;
		}

		// メインウィンドウの変数を保管
		private MainWindow MainWindow;
		// GMapMarkerの変数を保管
		private GMapMarker Marker;

		/// <summary>
		/// 種別からマーカー画像
		/// </summary>
		public BitmapSource GetImage(int no)
		{
			// An index at or past the table length is replaced with 0, so with 37 entries, no = 37
			// shows entry 0.
			if(_vImageRect.Length <= no) no = 0;

			// Besides returning the image, this call has the side effect of moving the marker's
			// anchor to suit the chosen icon.
			Marker.Offset = _vImageRect[no].offset;
			// A new BitmapImage of the whole sheet is created on every call, and App.GetImage is
			// given the rect to cut out.
			return App.GetImage(new BitmapImage(new Uri("pack://application:,,,/Resources/mark48x1776.png")), _vImageRect[no].area);
		}

		/// <summary>
		/// ウィンドウが読みこまれる時
		/// </summary>
		private void CustomMarker_Loaded(object sender, RoutedEventArgs e)
		{
			// The icon source is frozen only when the image allows it.
			if(icon.Source.CanFreeze)
			{
				icon.Source.Freeze();
			}
		}

		/// <summary>
		/// ウィンドウが閉じる時
		/// </summary>
		private void CustomMarker_Unloaded(object sender, RoutedEventArgs e)
		{
			// ウィンドウが閉じる時のイベントハンドラ削除
			Unloaded -= CustomMarker_Unloaded;
			Loaded -= CustomMarker_Loaded;

			MouseEnter -= MarkerControl_MouseEnter;
			MouseLeave -= MarkerControl_MouseLeave;
			MouseMove -= CustomMarker_MouseMove;
			MouseLeftButtonUp -= CustomMarker_MouseLeftButtonUp;
			MouseLeftButtonDown -= CustomMarker_MouseLeftButtonDown;

			// 参照を断ち切る
			Marker.Shape = null;
			// Once the control is unloaded, the marker no longer points to it, and the icon image
			// is released.
			icon.Source = null;
			icon = null;
		}

		/// <summary>
		/// マウスカーソル移動
		/// </summary>
		private void CustomMarker_MouseMove(object sender, MouseEventArgs e)
		{
			// Nothing moves unless the left button is down and the capture taken in
			// CustomMarker_MouseLeftButtonDown is still held.
			if(e.LeftButton == MouseButtonState.Pressed && this.IsMouseCaptured == true)
			{
				Point click = e.GetPosition(MainWindow.gMap);
				// ドラッグ距離ゼロを除外
				if(FirstPos.Equals(click))
				{
					// A move event at exactly the press point is ignored, so a plain click does
					// not mark the record as updated.
					return;
				}

				// Pointer coordinates relative to the map are truncated to whole pixels before
				// they are converted to latitude and longitude.
				Marker.Position = MainWindow.gMap.FromLocalToLatLng((int)click.X, (int)click.Y);

				Location data = Marker.Tag as Location;
				data.latitude = Marker.Position.Lat;
				data.longitude = Marker.Position.Lng;
				// The flag marks the record as changed, and UpdateDocument is then called on every
				// pointer move during a drag.
				data.update = true;

				// データ更新
				MainWindow.UpdateDocument();
			}
		}

		/// <summary>
		/// 左クリックした時
		/// </summary>
		private void CustomMarker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// If the mouse is already captured, a second press does nothing.
			if(this.IsMouseCaptured == false)
			{
				// マップ操作を右ドラッグに変更
				MainWindow.gMap.DragButton = MouseButton.Right;

				// 左クリックされたマーカーを選択状態にする
				MainWindow.SelectionChanged(Marker.Tag as Location);

				// ドラッグ開始地点を記録
				FirstPos = e.GetPosition(MainWindow.gMap);

				// Capturing the mouse lets move and release events arrive even when the pointer
				// leaves the small icon during a drag.
				this.CaptureMouse();
			}
		}

		/// <summary>
		/// 左クリックが離された時
		/// </summary>
		private void CustomMarker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Panning and FirstPos are restored only if this control still holds the capture.
			if(this.IsMouseCaptured == true)
			{
				// マップ操作を左ドラッグに戻す
				MainWindow.gMap.DragButton = MouseButton.Left;

				this.ReleaseMouseCapture();
				// Resetting FirstPos to (0, 0) matches its starting value.
				FirstPos = new Point(0, 0);
			}
		}

		/// <summary>
		/// カーソルが領域内から出た時
		/// </summary>
		private void MarkerControl_MouseLeave(object sender, MouseEventArgs e)
		{
			// This undoes the increase made on MouseEnter, taking the marker from 11000 back to
			// 1000.
			Marker.ZIndex -= 10000;
			popup.IsOpen = false;
		}

		/// <summary>
		/// カーソルが領域内に入った時
		/// </summary>
		private void MarkerControl_MouseEnter(object sender, MouseEventArgs e)
		{
			// Raising the marker by 10000 puts the hovered marker and its popup above markers at
			// the base value of 1000.
			Marker.ZIndex += 10000;
			popup.IsOpen = true;
		}
	}
}
