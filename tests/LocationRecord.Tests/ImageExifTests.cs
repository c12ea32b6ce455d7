using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Xunit;

namespace LocationRecord.Tests
{
	// data/*.jpg: convert -size 8x8 xc:gray で作り、exiftool -ExifByteOrder=II -GPSLatitude="35 40 30" -GPSLatitudeRef=N ... で GPS を書いたもの
	public class ImageExifTests
	{
		private static string Data(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		// 度分秒から十進の度、南と西は負
		[Theory]
		[InlineData("north_east.jpg", 35.675, 139.75)]
		[InlineData("south_west.jpg", -33.875, -70.65)]
		public void Geometory_ReadsDegreesMinutesSeconds(string file, double lat, double lon)
		{
			using(var img = new Bitmap(Data(file)))
			{
				Assert.True(ImageExif.Geometory(img, out double la, out double lo));
				Assert.Equal(lat, la, 6);
				Assert.Equal(lon, lo, 6);
			}
		}

		[Fact]
		public void Geometory_FalseWithoutGps()
		{
			using(var img = new Bitmap(Data("no_gps.jpg")))
			{
				Assert.False(ImageExif.Geometory(img, out _, out _));
			}
		}

		// クリップボードへのコピーの形式
		[Fact]
		public void ConvertDegreeAngle_DecimalWithHemisphere()
		{
			Assert.Equal(new[] { "N:35.675000", "E:139.750000" }, ImageExif.ConvertDegreeAngle(35.675, 139.75, true));
			Assert.Equal(new[] { "S:33.875000", "W:70.650000" }, ImageExif.ConvertDegreeAngle(-33.875, -70.65, true));
		}

		// 位置情報を書いたコピーと消したコピー
		[Fact]
		public void GeoUpdateAndDeleteGeo_WriteCopies()
		{
			var dis = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
			try
			{
				Assert.True(ImageExif.GeoUpdate(Data("no_gps.jpg"), dis, -33.875, -70.65, out string err), err);
				Assert.True(File.Exists(dis));
				File.Delete(dis);
				Assert.True(ImageExif.DeleteGeo(Data("north_east.jpg"), dis, out err), err);
				Assert.True(File.Exists(dis));
			}
			finally
			{
				File.Delete(dis);
			}
		}

		// 書き込む秒は小数部まで残す（GeoUpdate は保存の前に Coordinate で GPS タグを作る。libgdiplus は保存に EXIF を書かないので、作ったタグを読む）
		[Fact]
		public void Coordinate_KeepsFractionOfSeconds()
		{
			var coordinate = typeof(ImageExif).GetMethod("Coordinate", BindingFlags.NonPublic | BindingFlags.Static);
			using(var bmp = new Bitmap(Data("north_east.jpg")))
			{
				coordinate.Invoke(null, new object[] { bmp, 1, 35.6812345, new byte[] { 83, 78 } });
				coordinate.Invoke(null, new object[] { bmp, 3, -139.7654321, new byte[] { 87, 69 } });
				Assert.True(ImageExif.Geometory(bmp, out double lat, out double lon));
				Assert.Equal(35.6812345, lat, 6);
				Assert.Equal(-139.7654321, lon, 6);
			}
		}

		// 元ファイルが無いコピーは失敗してエラー文を返す
		[Fact]
		public void GeoUpdate_MissingSourceReportsError()
		{
			var dis = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
			Assert.False(ImageExif.GeoUpdate(Data("missing.jpg"), dis, 35.675, 139.75, out string err));
			Assert.False(string.IsNullOrEmpty(err));
			Assert.False(File.Exists(dis));
		}
	}
}
