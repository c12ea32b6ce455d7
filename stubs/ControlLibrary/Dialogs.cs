// 作者の ControlLibrary の代替: メッセージとダイアログ
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ControlLibrary
{
	public static class MsgBox
	{
		/// <summary>
		/// オーナーの上に MessageBox
		/// </summary>
		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult def = MessageBoxResult.None)
		{
			return MessageBox.Show(owner, text, caption, button, image, def);
		}

		/// <summary>
		/// 色付きのチップを ms ミリ秒だけ表示
		/// </summary>
		public static void PopupTip(Window owner, string text, Color fore, Color back, PlacementMode placement, int ms)
		{
			var popup = new Popup()
			{
				Child = new Border()
				{
					Background = new SolidColorBrush(back),
					BorderBrush = Brushes.Gray,
					BorderThickness = new Thickness(1),
					Padding = new Thickness(8, 4, 8, 4),
					Child = new TextBlock() { Text = text, Foreground = new SolidColorBrush(fore) },
				},
				PlacementTarget = owner,
				Placement = placement,
				IsOpen = true,
			};
			var timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(ms) };
			timer.Tick += (s, e) =>
			{
				timer.Stop();
				popup.IsOpen = false;
			};
			timer.Start();
		}
	}

	/// <summary>
	/// バージョン情報ダイアログ
	/// </summary>
	public class AboutDialog
	{
		private readonly VersionInfo _Info;

		public AboutDialog(VersionInfo info)
		{
			_Info = info;
		}

		// stream はこの代替では使わない
		public void Show3(IntPtr owner, Stream stream)
		{
			var link = new Hyperlink(new Run(_Info.VectorUrl)) { NavigateUri = new Uri(_Info.VectorUrl) };
			link.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);

			var panel = new StackPanel() { Margin = new Thickness(16) };
			panel.Children.Add(new Image() { Source = _Info.IconImage, Width = 48, Height = 48 });
			panel.Children.Add(new TextBlock() { Text = _Info.Title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 4) });
			panel.Children.Add(new TextBlock() { Text = _Info.Copyright });
			panel.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 4, 0, 0) });

			var dlg = new Window()
			{
				Title = _Info.Title,
				Content = panel,
				SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = ResizeMode.NoResize,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
			};
			new WindowInteropHelper(dlg).Owner = owner;
			dlg.ShowDialog();
		}
	}

	public enum FolderResult
	{
		OK,
		Cancel,
	}

	/// <summary>
	/// フォルダ選択（Windows Forms のフォルダブラウザ）
	/// </summary>
	public class FolderOpenDialog
	{
		public string Title { get; set; }
		public string SelectedPath { get; set; }

		public FolderResult ShowDialog(Window owner)
		{
			using(var dlg = new System.Windows.Forms.FolderBrowserDialog() { Description = Title, SelectedPath = SelectedPath })
			{
				if(System.Windows.Forms.DialogResult.OK != dlg.ShowDialog(new OwnerWindow(new WindowInteropHelper(owner).Handle)))
				{
					return FolderResult.Cancel;
				}
				SelectedPath = dlg.SelectedPath;
				return FolderResult.OK;
			}
		}

		private class OwnerWindow : System.Windows.Forms.IWin32Window
		{
			public OwnerWindow(IntPtr handle)
			{
				Handle = handle;
			}

			public IntPtr Handle { get; }
		}
	}
}
