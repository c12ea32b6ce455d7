// GMap.NET の代替（スタブ）: このプログラムが使う座標と種別だけを持つ
namespace GMap.NET
{
	/// <summary>
	/// 緯度経度（既定値は空）
	/// </summary>
	public struct PointLatLng
	{
		public static readonly PointLatLng Empty = new PointLatLng();

		private readonly bool _NotEmpty;

		public PointLatLng(double lat, double lng)
		{
			Lat = lat;
			Lng = lng;
			_NotEmpty = true;
		}

		public double Lat { get; }
		public double Lng { get; }
		public bool IsEmpty
		{
			get { return !_NotEmpty; }
		}
	}

	public delegate void MapZoomChanged();

	public enum MouseWheelZoomType
	{
		MousePositionAndCenter
	}
}

namespace GMap.NET.MapProviders
{
	/// <summary>
	/// 地図の種類（タイルは取得しない）
	/// </summary>
	public class GMapProvider
	{
	}

	public static class GMapProviders
	{
		public static readonly GMapProvider GoogleMap = new GMapProvider();
		public static readonly GMapProvider GoogleHybridMap = new GMapProvider();
	}
}
