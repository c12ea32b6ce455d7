/*
 * Lets the user pick a marker type from a list of icons cut from the same sprite sheet that
 * CustomMarker uses, and stores the choice in Properties.Settings.Default.Marker as a 1-based
 * number. It also removes the minimize and maximize boxes, saves and restores its position through
 * settings, applies a color theme, and replaces the system menu with its own context menu, which
 * opens from Alt+Space or through the window hook.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using ControlLibrary;

namespace LocationRecord
{
	public partial class MarkerDlg : Window
	{
		////////////////////////////////////////////////////////////
		// プロパティ
		////////////////////////////////////////////////////////////

		private IntPtr Handle
		{
			get { return new WindowInteropHelper(this).Handle; }
		}

		/// <summary>
		/// Filled once in MarkerDlg_Loaded, and the list's selected index matches the position in
		/// this collection.
		/// </summary>
		public ObservableCollection<Marker> Markers { get; private set; } = new ObservableCollection<Marker>();

		// ContextMenuのSystemMenu取得
		private ContextMenu SystemMenu
		{
			get { return Resources["systemMenu"] as ContextMenu; }
		}
		////////////////////////////////////////////////////////////

		public class Marker
		{
			public BitmapSource PinImage { get; set; }
			public string Title { get; set; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MarkerDlg()
		{
			InitializeComponent();
			Title = Properties.Resources.T_MARKER;

			// hWndを得ることが可能になった時に発生するイベントプロシージャ
			SourceInitialized += (s, e) =>
			{
				// 最大化、最小化ボタンを消す
				uint ws = (uint)Win32API.GetWindowLongPtr(Handle, Win32API.GWL_STYLE);
				// Clearing these style bits removes the maximize and minimize boxes from the
				// caption.
				ws &= ~(uint)Win32API.WindowStyles.WS_MAXIMIZEBOX;
				ws &= ~(uint)Win32API.WindowStyles.WS_MINIMIZEBOX;
				Win32API.SetWindowLongPtr(Handle, Win32API.GWL_STYLE, ws);

				// ウィンドウ位置
				Win32API.SetWindowPosition(Properties.Settings.Default.MarkerDlg, this, true, true);
			};

			// ウィンドウが閉じる時に発生するイベントプロシージャ
			Closing += (s, e) =>
			{
				// 位置、サイズを記憶する
				Properties.Settings.Default.MarkerDlg = Win32API.GetWindowPosition(this);
			};

			// ウィンドウが読みこまれる時に発生するイベントにハンドラを追加
			Loaded += MarkerDlg_Loaded;
		}

		/// <summary>
		/// ウィンドウが読みこまれた時
		/// </summary>
		private void MarkerDlg_Loaded(object sender, RoutedEventArgs e)
		{
			// 非クライアント領域を黒で塗りつぶす
			_Theme.Setup(this, false, true);

			// システムメニューのカスタマイズ
			HwndSource source = HwndSource.FromHwnd(Handle);
			// The hook can only be added in Loaded, because the window handle exists only after
			// SourceInitialized.
			source.AddHook(WndProc);

			// マーカ画像の読み込み
			BitmapImage pngMarker = new BitmapImage(new Uri("pack://application:,,,/Resources/mark48x1776.png"));
			// The loop has no fixed count and stops at the first index for which App.GetImage
			// returns null, so the number of entries comes from that method.
			for(int i = 0; true; i++)
			{
				// Titles are numbered from 1, the same base as the stored setting.
				Marker item = new Marker() { Title = string.Format("mark{0}", i + 1) };
				item.PinImage = App.GetImage(pngMarker, i, 48, 48);
				if(item.PinImage == null)
				{
					break;
				}
				Markers.Add(item);
			}

			// 選択設定
			int sel = Properties.Settings.Default.Marker - 1;
			// The stored setting is 1-based, so setting 1 selects row 0.
			listView.SelectedIndex = sel;
			// The list is scrolled only when something is actually selected.
			if(listView.SelectedItem != null)
			{
				listView.ScrollIntoView(listView.SelectedItem);
			}
			listView.Focus();
		}


		/// <summary>
		/// キャプション、ボタンのないウィンドウの移動
		/// </summary>
		private void Move_Click(object sender, RoutedEventArgs e)
		{
			// Sending SC_MOVE starts the same keyboard and mouse move mode as the standard system
			// menu's Move command.
			Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, new IntPtr(Win32API.SC_MOVE), IntPtr.Zero);
		}

		private void Size_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, new IntPtr(Win32API.SC_SIZE), IntPtr.Zero);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// コンテキストメニューのポップアップ表示位置
		/// </summary>
		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			// The menu opens at the target's top-left corner, laid out along the vertical axis.
			CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
			return new CustomPopupPlacement[] { placement1 };
		}

		/// <summary>
		/// システム メニューを表示する。
		/// </summary>
		private void ShowContextMenu()
		{
			if(SystemMenu == null)
			{
				return;
			}

			// メニューの配置要素
			SystemMenu.PlacementTarget = this;
			// メニューを表示
			SystemMenu.IsOpen = true;
		}
		/// <summary>
		/// ALT + SPACE でシステム メニューを表示する。
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Alt+Space arrives as a system key, so the key pressed is read from SystemKey rather
			// than Key.
			if(Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
			{
				ShowContextMenu();
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		private ControlLibrary.ColorTheme _Theme = new ControlLibrary.ColorTheme();

		/// <summary>
		/// ウィンドウサイズ変更・クローズ要求
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// system menu
			Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

			// Active/InActiveしたら再構築
			if(_Theme.CheckTheme(this, msg, lParam, true))
			{
				// Handled is set only when the theme check reports that it took care of the
				// message.
				handled = true;
			}
			return IntPtr.Zero;
		}

		private void Button_Ok(object sender, RoutedEventArgs e)
		{
			int sel = listView.SelectedIndex;
			// With nothing selected, OK leaves the dialog open and the setting unchanged.
			if(sel < 0)
			{
				return;
			}

			// The index is stored as 1-based, matching the minus one in MarkerDlg_Loaded.
			Properties.Settings.Default.Marker = sel + 1;
			this.DialogResult = true;
		}

		private void Button_Cancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
