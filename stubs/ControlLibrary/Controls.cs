// 作者の ControlLibrary の代替: コントロールと画像、最近使ったファイル
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ControlLibrary
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}

	/// <summary>
	/// 列ヘッダーのソート方向の矢印
	/// </summary>
	public class SortAdorner : Adorner
	{
		private static readonly Geometry Up = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
		private static readonly Geometry Down = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

		public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
		{
			Direction = dir;
		}

		public ListSortDirection Direction { get; }

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			Size size = AdornedElement.RenderSize;
			drawingContext.PushTransform(new TranslateTransform(size.Width - 12, (size.Height - 4) / 2));
			drawingContext.DrawGeometry(Brushes.Gray, null, ListSortDirection.Ascending == Direction ? Up : Down);
			drawingContext.Pop();
		}
	}

	/// <summary>
	/// ×印の小さなボタン
	/// </summary>
	public class CrossButton : Button
	{
		public CrossButton()
		{
			Padding = new Thickness(2);
			Content = new System.Windows.Shapes.Path()
			{
				Data = Geometry.Parse("M 0 0 L 8 8 M 8 0 L 0 8"),
				Stroke = Brushes.Gray,
				StrokeThickness = 1.5,
				Stretch = Stretch.Uniform,
			};
		}
	}

	public static class ImageConv
	{
		public static BitmapImage FileToBitmapImage(string path)
		{
			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.UriSource = new Uri(path);
			bitmap.CacheOption = BitmapCacheOption.OnLoad;
			bitmap.EndInit();
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>
		/// 拡張子のエンコーダーでファイルに保存
		/// </summary>
		public static bool BitmapSourceToFile(string path, BitmapSource image)
		{
			BitmapEncoder encoder;
			switch(Path.GetExtension(path).ToLower())
			{
				case ".jpg":
				case ".jpeg":
				case ".jfif":
					encoder = new JpegBitmapEncoder();
					break;
				case ".png":
					encoder = new PngBitmapEncoder();
					break;
				case ".bmp":
					encoder = new BmpBitmapEncoder();
					break;
				case ".gif":
					encoder = new GifBitmapEncoder();
					break;
				case ".tif":
					encoder = new TiffBitmapEncoder();
					break;
				default:
					return false;
			}
			try
			{
				encoder.Frames.Add(BitmapFrame.Create(image));
				using(var stream = File.Create(path))
				{
					encoder.Save(stream);
				}
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// コントロールの見た目をビットマップに
		/// </summary>
		public static BitmapSource CaptureControl(FrameworkElement element)
		{
			var rect = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
			var visual = new DrawingVisual();
			using(DrawingContext dc = visual.RenderOpen())
			{
				dc.DrawRectangle(new VisualBrush(element), null, rect);
			}
			var rtb = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Pbgra32);
			rtb.Render(visual);
			return rtb;
		}
	}

	/// <summary>
	/// 最近使ったファイル
	/// </summary>
	public class MruManage
	{
		public class MruData
		{
			public string file;
		}

		// 拡張子ごとのアイコン
		private readonly Dictionary<string, string> _Icons = new Dictionary<string, string>();
		private ItemCollection _Menu;
		private int _Max = 16;

		public List<MruData> List { get; } = new List<MruData>();

		public int Count
		{
			get { return List.Count; }
		}

		// 選ばれたファイルのパスを sender にして通知
		public event RoutedEventHandler ClickEvent;

		// folder はこの代替では使わない
		public void Initialize(string folder, int max)
		{
			_Max = max;
		}

		public void AddIcon(string ext, string packUri)
		{
			_Icons[ext.ToLower()] = packUri;
		}

		// 設定ファイルの順に追加
		public void Add(string file)
		{
			List.Add(new MruData() { file = file });
		}

		/// <summary>
		/// 先頭に移してメニューを更新
		/// </summary>
		public void Update(string file)
		{
			List.RemoveAll(x => x.file.Equals(file, StringComparison.OrdinalIgnoreCase));
			List.Insert(0, new MruData() { file = file });
			if(_Max < List.Count)
			{
				List.RemoveRange(_Max, List.Count - _Max);
			}
			if(_Menu != null)
			{
				_Menu.Clear();
				Update(_Menu);
			}
		}

		public void SetMenu(ItemCollection items)
		{
			_Menu = items;
			Update(items);
		}

		/// <summary>
		/// ファイルごとのメニュー項目を追加
		/// </summary>
		public void Update(ItemCollection items)
		{
			foreach(var mru in List)
			{
				var file = mru.file;
				var item = new MenuItem() { Header = file.Replace("_", "__") };
				if(_Icons.TryGetValue(Path.GetExtension(file).ToLower(), out string uri))
				{
					item.Icon = new Image() { Source = new BitmapImage(new Uri(uri)), Width = 16, Height = 16 };
				}
				item.Click += (s, e) => ClickEvent?.Invoke(file, e);
				items.Add(item);
			}
		}
	}
}
