/*
 * Reads, writes and removes the GPS latitude and longitude property items (ids 1 to 4) of images
 * through System.Drawing, and formats coordinates as text. Reading opens only the first 20000
 * bytes of a file through BuffOpen, walks the property items, turns each 24-byte rational triple
 * into degrees, minutes and seconds, and combines them into signed decimal degrees. Writing splits
 * a decimal coordinate into whole degrees, whole minutes and seconds, and a search finds a
 * fraction for the seconds. It then stores a reference item and a value item on a Bitmap before
 * saving it. The update and delete methods that take a Bitmap dispose it, so callers must not use
 * it afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;

namespace LocationRecord
{
    /// <summary>
    /// 画像情報（EXIF形式）
    /// </summary>
    public class ImageExif
    {
        /// <summary>
        /// 先頭20kバイトのみ読む
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        static public System.Drawing.Image BuffOpen(string file)
        {
            // Only the first 20000 bytes are copied, so Geometory and Dump see just the property
            // items inside that prefix. A shorter file leaves the rest of the buffer zeroed.
            int size = 20000;
            try
            {
                byte[] buffer = new byte[size];
                using (System.IO.FileStream stream = System.IO.File.OpenRead(file))
                {
                    stream.Read(buffer, 0, size);
                    var ms = new System.IO.MemoryStream(buffer);
                    ms.Position = 0;
                    // Image data validation is turned off, which lets the truncated copy open so
                    // that its property items can be read. System.Drawing needs the source stream
                    // to stay open for the Image's lifetime, so ms is left open.
                    return System.Drawing.Image.FromStream(ms, false, false);
                }
            }
            catch (Exception) { }
            // Any failure to open or parse gives null. The Geometory and Dump overloads treat a
            // null Image as having no data.
            return null;
        }

        /// <summary>
        /// 度分秒（4byte＋4byte)×3形式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="deg"></param>
        /// <param name="min"></param>
        /// <param name="sec"></param>
        static private void Convert(byte[] value, out double deg, out double min, out double sec)
        {
            {
                // value holds three rationals, each a numerator and then a denominator stored as
                // unsigned 32-bit integers and read in the machine's byte order. For example 35/1,
                // 30/1 and 1234/100 give deg 35, min 30 and sec 12.34.
                var deg1 = BitConverter.ToUInt32(value, 0);
                var deg2 = BitConverter.ToUInt32(value, 4);
                deg = (double)deg1 / deg2;
            }
            {
                var min1 = BitConverter.ToUInt32(value, 8);
                var min2 = BitConverter.ToUInt32(value, 12);
                min = (double)min1 / min2;
            }
            {
                var sec1 = BitConverter.ToUInt32(value, 16);
                var sec2 = BitConverter.ToUInt32(value, 20);
                // A zero seconds denominator is read as 0 seconds instead of being divided by.
                if (sec2 == 0)
                {
                    sec = 0;
                }
                else
                {
                    sec = (double)sec1 / sec2;
                }
            }
        }
        /// <summary>
        /// Finds a numerator and denominator within 0.000001 of value by trying each denominator i
        /// from 1 to 999999 with the two integers around value*i. For 30.5, i=1 gives 30 and 31,
        /// both 0.5 away, and i=2 gives 61/2 exactly. The result must fit in int.
        /// </summary>
        static private void Convert(double value, out int numerator, out int denominator)
        {
            // This is the fallback when no denominator matches: the truncated whole part over 1.
            double decimalNum = value % 1;
            numerator = (int)(value - decimalNum);
            denominator = 1;

            for (int i = 1; i < 1000000; i++)
            {
                var target1 = (int)(value * i);
                var target2 = target1 + 1;
                var rat1 = (double)target1 / i;
                var rat2 = (double)target2 / i;

                // The lower candidate is tested first, so when both are within tolerance the lower
                // one wins.
                if (Math.Abs(rat1 - value) < 0.000001)
                {
                    numerator = target1;
                    denominator = i;
                    break;
                }
                else if (Math.Abs(rat2 - value) < 0.000001)
                {
                    numerator = target2;
                    denominator = i;
                    break;
                }
            }
        }
        /// <summary>
        /// For example 35°30'36" gives 35 + 0.5 + 0.01 = 35.51.
        /// </summary>
        public static double ConvertDegreeAngleToDouble(double degrees, double minutes, double seconds)
        {
            //Decimal degrees = 
            //   whole number of degrees, 
            //   plus minutes divided by 60, 
            //   plus seconds divided by 3600

            return degrees + (minutes / 60) + (seconds / 3600);
        }
        /// <summary>
        /// 度分秒文字列に変換する
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        /// <returns></returns>
        public static string[] ConvertDegreeAngle(double lat, double lon, bool decimalDegrees = false)
        {
            // Splits the magnitude into whole degrees, whole minutes and seconds, which f0 rounds
            // to a whole number. For example 35.51 gives "35° 30' 36". The sign is carried only by
            // the caller's N/S or E/W prefix.
            string DoubleToDegree(double value)
            {
                double decimalNum = Math.Abs(value) % 1;
                double v1 = Math.Abs(value) - decimalNum;
                decimalNum *= 60;

                double decimalNum2 = decimalNum % 1;
                double v2 = decimalNum - decimalNum2;
                decimalNum2 *= 60;

                return string.Format("{0}° {1}' {2:f0}", v1, v2, decimalNum2);
            }

            var ret = new string[2];
            // Decimal mode writes the magnitude with six decimals behind a hemisphere prefix, so
            // lat -35.5 gives "S:35.500000". Zero counts as N or E.
            if (decimalDegrees)
            {
                ret[0] = lat < 0 ? string.Format("S:{0:f6}", -lat) : string.Format("N:{0:f6}", lat);
                ret[1] = lon < 0 ? string.Format("W:{0:f6}", -lon) : string.Format("E:{0:f6}", lon);
                return ret;
            }

            string dg1 = DoubleToDegree(lat);
            string dg2 = DoubleToDegree(lon);
            ret[0] = lat < 0 ? "S:" + dg1 : "N:" + dg1;
            ret[1] = lon < 0 ? "W:" + dg2 : "E:" + dg2;
            return ret;
        }

        /// <summary>
        /// 位置情報を更新
        /// </summary>
        /// <param name="dis">保存先</param>
        /// <param name="img">Image</param>
        /// <param name="lat">緯度</param>
        /// <param name="lon">経度</param>
        /// <param name="err">エラー</param>
        /// <returns></returns>
        public static bool GeoUpdate(System.Drawing.Bitmap bmp, string dis, double lat, double lon, out string err)
        {
            err = string.Empty;
            bool bRet = true;
            try
            {
                // Latitude uses ids 1 and 2 and longitude uses ids 3 and 4. Coordinate writes the
                // reference item at the given id and the value item at id+1. Each reference array
                // holds the byte for negative coordinates first and the byte for non-negative ones
                // second.
                var latRef = new byte[] { 83, 78 };
                Coordinate(bmp, 1, lat, latRef);
                var lonRef = new byte[] { 87, 69 };
                Coordinate(bmp, 3, lon, lonRef);

                // Saving with RawFormat keeps the image format the bitmap was loaded in.
                bmp.Save(dis, bmp.RawFormat);
            }
            catch (Exception e)
            {
                err = e.Message;
                bRet = false;
            }
            // The bitmap is disposed on success and on failure alike, so this method owns it once
            // it is passed in.
            bmp.Dispose();
            return bRet;
        }
        /// <summary>
        /// 位置情報を更新
        /// </summary>
        /// <param name="src">元ファイル</param>
        /// <param name="dis">保存先</param>
        /// <param name="lat">緯度</param>
        /// <param name="lon">経度</param>
        /// <param name="err">エラー</param>
        /// <returns></returns>
        public static bool GeoUpdate(string src, string dis, double lat, double lon, out string err)
        {
            // A failure in the Bitmap constructor, such as an unreadable src, lands in the catch
            // with its message. Otherwise the other overload disposes the new bitmap.
            try
            {
                //1 GPSLatitudeRef ASCII 2 "N" または "S"
                //2 GPSLatitude RATIONAL 3 24-25
                //3 GPSLongitudeRef ASCII 2 "W" または "E"
                //4 GPSLongitude RATIONAL 3 24-25
                return GeoUpdate(new System.Drawing.Bitmap(src), dis, lat, lon, out err);

            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }
        /// <summary>
        /// 座標情報
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="id"></param>
        /// <param name="cod"></param>
        /// <param name="v"></param>
        private static void Coordinate(System.Drawing.Bitmap bmp, int id, double cod, byte[] v)
        {
            // A null bitmap writes nothing.
            if (null == bmp)
            {
                return;
            }
            // PropertyItem has no public constructor, so GetProperty hands back an existing item
            // to use as a container. Every field of it is overwritten below.
            var item = GetProperty(bmp, id);
            item.Id = id;
            // Type 2 is ASCII: one reference byte plus a terminating zero, so Len is 2.
            item.Type = 2;
            item.Value = new byte[2] { (cod < 0 ? v[0] : v[1]), (byte)0 };
            item.Len = item.Value.Length;
            bmp.SetPropertyItem(item);

            // For example 35.51 gives 35 degrees and 30 minutes, and floating-point error leaves
            // the seconds at about 35.9999999. Convert turns that into 36/1 because of its
            // 0.000001 tolerance.
            double decimalNum = Math.Abs(cod) % 1;
            double v1 = Math.Abs(cod) - decimalNum;
            decimalNum *= 60;

            double decimalNum2 = decimalNum % 1;
            double v2 = decimalNum - decimalNum2;
            decimalNum2 *= 60;

            var a = (uint)v1;
            var b = (uint)v2;
            int c;
            int d;
            Convert(decimalNum2, out c, out d);

            id++;
            item = GetProperty(bmp, id);
            item.Id = id;
            // Type 5 is RATIONAL: three 8-byte numerator/denominator pairs, 24 bytes in all.
            item.Type = 5;
            var v3 = new byte[24];
            // Each long holds the numerator in its low 32 bits and the denominator in its high 32
            // bits. On a little-endian machine the bytes therefore come out numerator first, which
            // is the layout Convert(byte[]) reads back. Degrees and minutes are always whole
            // numbers over 1.
            var a1 = BitConverter.GetBytes(((long)1 << 32) | a);
            var b1 = BitConverter.GetBytes(((long)1 << 32) | b);
            var c1 = BitConverter.GetBytes(((long)d << 32) | (uint)c);
            // The outer loop runs once, because the inner loops advance i to 24. It fills three
            // consecutive 8-byte slots with degrees, minutes and seconds.
            for (int i = 0; i < 24; i += 24)
            {
                for (int k = 0; k < 8; k++, i++)
                {
                    v3[i] = a1[k];
                }
                for (int k = 0; k < 8; k++, i++)
                {
                    v3[i] = b1[k];
                }
                for (int k = 0; k < 8; k++, i++)
                {
                    v3[i] = c1[k];
                }
            }
            item.Value = v3;
            item.Len = item.Value.Length;
            bmp.SetPropertyItem(item);
        }

        /// <summary>
        /// 位置情報を獲得
        /// </summary>
        /// <param name="file"></param>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        public static bool Geometory(System.Drawing.Image img, out double lat, out double lon)
        {
            // Both outputs start at 0, so a null image returns false with 0,0. A value item that
            // is found sets its output even when the other value item is missing.
            lat = lon = 0;
            if (null == img)
            {
                return false;
            }
            // Hemisphere signs default to positive, and a reference text of "S" or "W" flips them.
            int ns = 1;
            int ew = 1;

            bool b1 = false;
            bool b2 = false;
            try
            {
                foreach (PropertyItem prop in img.PropertyItems)
                {
                    double deg, min, sec;
                    switch (prop.Id)
                    {
                        case 1:
                            {
                                var value = System.Text.Encoding.ASCII.GetString(prop.Value).Trim(new char[] { '\0' });
                                if ("S" == value)
                                {
                                    ns = -1;
                                }
                            }
                            break;
                        case 2:
                            {
                                Convert(prop.Value, out deg, out min, out sec);

                                // The sign is applied when the value item is reached, so a
                                // reference item takes effect only if it comes earlier in
                                // PropertyItems.
                                lat = ConvertDegreeAngleToDouble(deg, min, sec) * ns;
                                b1 = true;
                            }
                            break;
                        case 3:
                            {
                                var value = System.Text.Encoding.ASCII.GetString(prop.Value).Trim(new char[] { '\0' });
                                if ("W" == value)
                                {
                                    ew = -1;
                                }
                            }
                            break;
                        case 4:
                            {
                                Convert(prop.Value, out deg, out min, out sec);

                                lon = ConvertDegreeAngleToDouble(deg, min, sec) * ew;
                                b2 = true;
                            }
                            break;
                    }
                }
                // Returns true only when both the latitude and the longitude value items were
                // seen. An exception while reading gives false.
                return b1 & b2;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// 位置情報を獲得
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool Geometory(string file)
        {
            return Geometory(file, out _, out _);
        }
        /// <summary>
        /// 位置情報を獲得
        /// </summary>
        /// <param name="file"></param>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        /// <returns></returns>
        public static bool Geometory(string file, out double lat, out double lon)
        {
            // BuffOpen may return null, which the using statement accepts and the Image overload
            // turns into false with 0,0.
            using (var img = BuffOpen(file))
            {
                return Geometory(img, out lat, out lon);
            }
        }

        /// <summary>
        /// 位置情報を獲得
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private static PropertyItem GetProperty(System.Drawing.Bitmap bmp, int id)
        {
            // GetPropertyItem throws when the id is absent. The bitmap's first existing item is
            // then handed back as a blank for Coordinate to overwrite. If the bitmap has no items
            // at all, the first item of the embedded Dummy.jpg resource is used instead.
            PropertyItem item = null;
            try
            {
                item = bmp.GetPropertyItem(id);
            }
            catch (Exception)
            {
                if (bmp.PropertyItems.Length > 0)
                {
                    return bmp.PropertyItems[0];
                }
                //GPS情報がないときはresourseからGPS情報を借用する
                using (var dm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LocationRecord.Resources.Dummy.jpg"))
                using (var dmy = new Bitmap(dm))
                {
                    return dmy.PropertyItems[0];
                }
            }
            return item;
        }

        /// <summary>
        /// 位置情報を削除
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="dis"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool DeleteGeo(Bitmap bmp, string dis, out string err)
        {
            err = string.Empty;
            bool bRet = true;

            try
            {
                // Ids 1 to 4 are the latitude and longitude reference and value items. Each one is
                // probed first because GetPropertyItem throws when it is absent, and only the ones
                // present are removed.
                for (int id = 1; id <= 4; id++)
                {
                    bool b1 = true;
                    try
                    {
                        bmp.GetPropertyItem(id);
                    }
                    catch (Exception) { b1 = false; }

                    if (b1)
                    {
                        bmp.RemovePropertyItem(id);
                    }
                }
                bmp.Save(dis, bmp.RawFormat);
            }
            catch (Exception e)
            {
                err = e.Message;
                bRet = false;
            }
            // As in GeoUpdate, the bitmap is disposed whatever the outcome.
            bmp.Dispose();
            return bRet;
        }
        /// <summary>
        /// 位置情報を削除
        /// </summary>
        /// <param name="src">元ファイル</param>
        /// <param name="dis">保存先</param>
        /// <param name="err">エラー</param>
        public static bool DeleteGeo(string src, string dis, out string err)
        {
            try
            {
                // A Bitmap constructor failure is reported through err, just like a save failure.
                return DeleteGeo(new System.Drawing.Bitmap(src), dis, out err);
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes one line per property item: the hex id, the type, and then the trimmed ASCII text
        /// for type 2 or the byte length otherwise. For example the latitude value item gives
        /// "2:5:24". Each latitude and longitude value item adds a degree/minute/second line and a
        /// signed decimal line, using the sign of a reference item seen earlier.
        /// </summary>
        public static string Dump(System.Drawing.Image img)
        {
            if (null == img)
            {
                return string.Empty;
            }
            StringBuilder str = new StringBuilder();
            // Any exception throws away the partial text and returns an empty string.
            try
            {
                int ns = 1;
                int ew = 1;
                foreach (PropertyItem prop in img.PropertyItems)
                {
                    if (2 == prop.Type)
                    {
                        var value = System.Text.Encoding.ASCII.GetString(prop.Value).Trim(new char[] { '\0' });
                        str.Append(string.Format("{0:X}:{1:d}:{2}\r\n", prop.Id, prop.Type, value));
                    }
                    else
                    {
                        str.Append(string.Format("{0:X}:{1:d}:{2:d}\r\n", prop.Id, prop.Type, prop.Len));
                    }
                    double deg, min, sec;
                    switch (prop.Id)
                    {
                        case 1:
                            {
                                var value = System.Text.Encoding.ASCII.GetString(prop.Value).Trim(new char[] { '\0' });
                                if ("S" == value)
                                {
                                    ns = -1;
                                }
                            }
                            break;
                        case 2:
                            {
                                Convert(prop.Value, out deg, out min, out sec);
                                if (ns < 0)
                                {
                                    str.Append(string.Format("南緯{0:f0}度{1:f0}分{2:f2}秒\r\n", deg, min, sec));
                                }
                                else
                                {
                                    str.Append(string.Format("北緯{0:f0}度{1:f0}分{2:f2}秒\r\n", deg, min, sec));
                                }
                                var value = (deg + (min / 60) + (sec / 3600)) * ns;
                                str.Append(string.Format("{0}\r\n", value));
                            }
                            break;
                        case 3:
                            {
                                var value = System.Text.Encoding.ASCII.GetString(prop.Value).Trim(new char[] { '\0' });
                                if ("W" == value)
                                {
                                    ew = -1;
                                }
                            }
                            break;
                        case 4:
                            {
                                Convert(prop.Value, out deg, out min, out sec);
                                if (ew < 0)
                                {
                                    str.Append(string.Format("西経{0:f0}度{1:f0}分{2:f2}秒\r\n", deg, min, sec));
                                }
                                else
                                {
                                    str.Append(string.Format("東経{0:f0}度{1:f0}分{2:f2}秒\r\n", deg, min, sec));
                                }
                                var value = (deg + (min / 60) + (sec / 3600)) * ew;
                                str.Append(string.Format("{0}\r\n", value));
                            }
                            break;
                    }
                }
            }
            catch (Exception) { return string.Empty; }
            return str.ToString();
        }
        public static string Dump(string file)
        {
            // A null result from BuffOpen makes Dump return an empty string.
            using (var img = BuffOpen(file))
            {
                return Dump(img);
            }
        }
    }
}
