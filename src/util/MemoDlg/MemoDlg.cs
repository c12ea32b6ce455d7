/*
 * Edits the memo text of a Location in an emoji-capable text box, and an emoji picker inserts its
 * choice at the caret. The window setup matches MarkerDlg: the minimize and maximize boxes are
 * removed, the position is saved in and restored from settings, a theme is applied, and a custom
 * system menu opens from Alt+Space or through the hook. OK only sets DialogResult to true and does
 * not write the text back into the Location.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Input;
using Emoji.Wpf;
using ControlLibrary;

namespace LocationRecord
{
	public partial class MemoDlg : Window
	{
		////////////////////////////////////////////////////////////
		// プロパティ
		////////////////////////////////////////////////////////////

		private IntPtr Handle
		{
			get { return new WindowInteropHelper(this).Handle; }
		}

		// ContextMenuのSystemMenu取得
		private ContextMenu SystemMenu
		{
			get { return Resources["systemMenu"] as ContextMenu; }
		}
		////////////////////////////////////////////////////////////

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MemoDlg(Location data)
		{
			InitializeComponent();
			Title = Properties.Resources.T_MEMO;

			// The box starts with the record's current memo.
			memo.Text = data.memo;

			// The emoji is inserted into the text run at the caret rather than added to the end of
			// the text.
			emojiPicker.Picked += delegate (object o, EmojiPickedEventArgs e)
			{
				// カーソル部分にemoji挿入
				memo.CaretPosition.InsertTextInRun(e.Emoji);
			};

			// hWndを得ることが可能になった時に発生するイベントプロシージャ
			SourceInitialized += (s, e) =>
			{
				// 最大化、最小化ボタンを消す
				uint ws = (uint)Win32API.GetWindowLongPtr(Handle, Win32API.GWL_STYLE);
				// Both caption boxes are removed, in the same way as in MarkerDlg.
				ws &= ~(uint)Win32API.WindowStyles.WS_MINIMIZEBOX;
				ws &= ~(uint)Win32API.WindowStyles.WS_MAXIMIZEBOX;
				Win32API.SetWindowLongPtr(Handle, Win32API.GWL_STYLE, ws);

				// ウィンドウ位置
				Win32API.SetWindowPosition(Properties.Settings.Default.MemoDlg, this, true, false);
			};

			// ウィンドウが閉じる時に発生するイベントプロシージャ
			Closing += (s, e) =>
			{
				// 位置、サイズを記憶する
				Properties.Settings.Default.MemoDlg = Win32API.GetWindowPosition(this);
			};

			// ウィンドウが読みこまれる時に発生するイベントにハンドラを追加
			Loaded += MemoDlg_Loaded;
		}

		/// <summary>
		/// ウィンドウが読みこまれた時
		/// </summary>
		private void MemoDlg_Loaded(object sender, RoutedEventArgs e)
		{
			// 非クライアント領域を黒で塗りつぶす
			_Theme.Setup(this, false, true);

			// システムメニューのカスタマイズ
			HwndSource source = HwndSource.FromHwnd(Handle);
			// The hook is attached once the handle exists, which is the same reason as in
			// MarkerDlg_Loaded.
			source.AddHook(WndProc);

			// メモにフォーカスをあわせる
			Keyboard.Focus(memo);
		}


		/// <summary>
		/// キャプション、ボタンのないウィンドウの移動
		/// </summary>
		private void Move_Click(object sender, RoutedEventArgs e)
		{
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
			// The menu is placed at the target's top-left corner.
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
			// The pressed key is read from SystemKey, because Alt turns the key press into a
			// system key.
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
				// Handled is set only when the theme logic consumed the message, and the return
				// value is always zero.
				handled = true;
			}
			return IntPtr.Zero;
		}

		private void button_Ok(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the dialog, and the caller sees true.
			this.DialogResult = true;
		}
	}
}
