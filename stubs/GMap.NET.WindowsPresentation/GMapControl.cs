// GMap.NET.WindowsPresentation の代替（スタブ）
// 地図タイルは Google のサーバーから取るため描かない（EmptytileBrush で塗るだけ）。
// マーカーは Web メルカトルの位置に置き、Position・Zoom・ドラッグ・ホイールに追従する。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsPresentation
{
	public enum HelperLineOptions
	{
		DontShowHelperLines
	}

	public enum ScaleModes
	{
		Integer
	}

	/// <summary>
	/// 地図コントロール
	/// </summary>
	public class GMapControl : ContentControl
	{
		private readonly Canvas _Canvas = new Canvas() { ClipToBounds = true, Background = Brushes.Transparent };
		// 地図に載っているマーカー
		private readonly List<GMapMarker> _Attached = new List<GMapMarker>();
		private PointLatLng _Position;
		private double _Zoom;
		// ドラッグ中のマウス位置
		private Point? _DragPos;

		public GMapProvider MapProvider { get; set; }
		public int MinZoom { get; set; }
		public int MaxZoom { get; set; }
		/// <summary>
		/// ShowCenter, Bearing, HelperLineOption, ShowTileGridLines and the tile-loading settings
		/// are only stored and change nothing in this stub, whereas the library draws a centre
		/// cross, rotates the map by Bearing and uses the other settings when it loads and draws
		/// tiles.
		/// </summary>
		public bool ShowCenter { get; set; }
		public MouseButton DragButton { get; set; } = MouseButton.Left;
		public float Bearing { get; set; }
		public bool CanDragMap { get; set; } = true;
		public HelperLineOptions HelperLineOption { get; set; }
		public int LevelsKeepInMemmory { get; set; }
		public bool MouseWheelZoomEnabled { get; set; } = true;
		public MouseWheelZoomType MouseWheelZoomType { get; set; }
		public int RetryLoadTile { get; set; }
		public ScaleModes ScaleMode { get; set; }
		public bool ShowTileGridLines { get; set; }
		public bool IgnoreMarkerOnMouseWheel { get; set; }
		public Brush EmptytileBrush
		{
			get { return _Canvas.Background; }
			set { _Canvas.Background = value; }
		}

		public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

		public event MapZoomChanged OnMapZoomChanged;

		public GMapControl()
		{
			// 地図はコントロール全体に広げる
			HorizontalContentAlignment = HorizontalAlignment.Stretch;
			VerticalContentAlignment = VerticalAlignment.Stretch;
			Content = _Canvas;
			Markers.CollectionChanged += Markers_CollectionChanged;
			SizeChanged += (s, e) => UpdateMarkers();
		}

		/// <summary>
		/// 地図の中心
		/// </summary>
		public PointLatLng Position
		{
			get { return _Position; }
			set
			{
				_Position = value;
				UpdateMarkers();
			}
		}

		/// <summary>
		/// 拡大率
		/// </summary>
		public double Zoom
		{
			get { return _Zoom; }
			set
			{
				// The value is taken as given, with no clamping to MinZoom or MaxZoom, unlike the
				// library, whose Zoom property is held within that range.
				if(_Zoom == value)
				{
					return;
				}
				_Zoom = value;
				UpdateMarkers();
				OnMapZoomChanged?.Invoke();
			}
		}

		/// <summary>
		/// コントロール上の点から緯度経度
		/// </summary>
		public PointLatLng FromLocalToLatLng(int x, int y)
		{
			Point center = ToPixel(Position);
			return FromPixel(new Point(center.X + x - ActualWidth / 2, center.Y + y - ActualHeight / 2));
		}

		// 緯度経度から世界全体のピクセル座標（Web メルカトル、256px タイル）
		private Point ToPixel(PointLatLng pos)
		{
			double size = 256 * Math.Pow(2, Zoom);
			double lat = Math.Max(-85.05112878, Math.Min(85.05112878, pos.Lat));
			double sin = Math.Sin(lat * Math.PI / 180);
			return new Point((pos.Lng + 180) / 360 * size,
				(0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size);
		}

		// ピクセル座標から緯度経度
		private PointLatLng FromPixel(Point pt)
		{
			double size = 256 * Math.Pow(2, Zoom);
			double y = 0.5 - pt.Y / size;
			return new PointLatLng(90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI, pt.X / size * 360 - 180);
		}

		// マーカーの表示位置と重なり順
		internal void UpdateMarker(GMapMarker marker)
		{
			if(marker.Shape == null)
			{
				return;
			}
			Point center = ToPixel(Position);
			Point pos = ToPixel(marker.Position);
			Canvas.SetLeft(marker.Shape, pos.X - center.X + ActualWidth / 2 + marker.Offset.X);
			Canvas.SetTop(marker.Shape, pos.Y - center.Y + ActualHeight / 2 + marker.Offset.Y);
			Panel.SetZIndex(marker.Shape, marker.ZIndex);
		}

		private void UpdateMarkers()
		{
			foreach(var marker in _Attached)
			{
				UpdateMarker(marker);
			}
		}

		// マーカーの形状を差し替える
		internal void ReplaceShape(UIElement oldShape, UIElement newShape)
		{
			if(oldShape != null)
			{
				_Canvas.Children.Remove(oldShape);
			}
			if(newShape != null)
			{
				_Canvas.Children.Add(newShape);
			}
		}

		private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Clear は外れたマーカーを知らせないので載っているもの全部を外す
			var removed = (e.Action == NotifyCollectionChangedAction.Reset) ? _Attached.ToArray() : (System.Collections.IList)e.OldItems;
			if(removed != null)
			{
				foreach(GMapMarker marker in removed)
				{
					_Attached.Remove(marker);
					marker.Map = null;
					ReplaceShape(marker.Shape, null);
				}
			}
			if(e.NewItems != null)
			{
				foreach(GMapMarker marker in e.NewItems)
				{
					_Attached.Add(marker);
					marker.Map = this;
					ReplaceShape(null, marker.Shape);
					UpdateMarker(marker);
				}
			}
		}

		// 地図のドラッグ開始
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			if(CanDragMap && e.ChangedButton == DragButton)
			{
				_DragPos = e.GetPosition(this);
				CaptureMouse();
			}
		}

		// ドラッグした分だけ中心を動かす
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if(_DragPos == null)
			{
				return;
			}
			Point pos = e.GetPosition(this);
			Point center = ToPixel(Position);
			Position = FromPixel(new Point(center.X - (pos.X - _DragPos.Value.X), center.Y - (pos.Y - _DragPos.Value.Y)));
			_DragPos = pos;
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			if(_DragPos != null && e.ChangedButton == DragButton)
			{
				ReleaseMouseCapture();
			}
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			_DragPos = null;
		}

		// マウス位置を中心にして拡大縮小
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			if(!MouseWheelZoomEnabled)
			{
				return;
			}
			// MouseWheelZoomType and IgnoreMarkerOnMouseWheel are ignored, so the wheel always
			// re-centres on the mouse point, unlike the library, which picks the zoom anchor by
			// MouseWheelZoomType.
			Point pos = e.GetPosition(this);
			Position = FromLocalToLatLng((int)pos.X, (int)pos.Y);
			Zoom = Math.Max(MinZoom, Math.Min(MaxZoom, Math.Round(Zoom) + Math.Sign(e.Delta)));
			e.Handled = true;
		}
	}

	/// <summary>
	/// 地図上のマーカー
	/// </summary>
	public class GMapMarker
	{
		private PointLatLng _Position;
		private UIElement _Shape;
		private Point _Offset;
		private int _ZIndex;

		// 載っている地図
		internal GMapControl Map;

		public GMapMarker(PointLatLng pos)
		{
			_Position = pos;
		}

		public object Tag { get; set; }

		public PointLatLng Position
		{
			get { return _Position; }
			set
			{
				_Position = value;
				Map?.UpdateMarker(this);
			}
		}

		public UIElement Shape
		{
			get { return _Shape; }
			set
			{
				Map?.ReplaceShape(_Shape, value);
				_Shape = value;
				Map?.UpdateMarker(this);
			}
		}

		public Point Offset
		{
			get { return _Offset; }
			set
			{
				_Offset = value;
				Map?.UpdateMarker(this);
			}
		}

		public int ZIndex
		{
			get { return _ZIndex; }
			set
			{
				_ZIndex = value;
				Map?.UpdateMarker(this);
			}
		}
	}
}
