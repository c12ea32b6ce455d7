// 作者の ControlLibrary の代替: このプログラムから呼ばれる部分だけを呼び出し側から書き起こしたもの
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ControlLibrary
{
	public static class Libs
	{
		/// <summary>
		/// 短縮リンクデータ
		/// </summary>
		public class ShortData
		{
			public string appName;
			public string linkFile;
			public string batchFile;
			public string description;
			public string argment;
			public bool japan;
			public int iconNo;
		}

		/// <summary>
		/// ストアアプリの起動データ
		/// </summary>
		public class StoreData
		{
			public string protocol;
			public string moduleIcon;
			public string files;
			public string cmd;
		}

		// 送るメニューのバッチでプロトコルを起動する行 {0}:プロトコル {1}:ファイル
		public const string SendToCmd = "start \"\" \"{0}{1}\"";

		// 引数のファイルを * で区切って PRM に集めるバッチ
		private const string BatchHead = "@echo off\r\nset PRM=\r\n:loop\r\nif \"%~1\"==\"\" goto run\r\nset PRM=%PRM%%~1*\r\nshift\r\ngoto loop\r\n:run\r\n";

		/// <summary>
		/// ストアアプリ（WindowsApps 内）なら true と LocalState フォルダ
		/// </summary>
		public static bool GetStoreLocal(string exePath, string familyName, out string localDir)
		{
			localDir = string.Empty;
			if(exePath.IndexOf(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase) < 0)
			{
				return false;
			}
			localDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", familyName, "LocalState");
			return true;
		}

		/// <summary>
		/// プロトコル付きの引数を除いて返す（その残りは jumpList）
		/// </summary>
		public static List<string> ArgumentSplit(string[] args, string protocol, out string jumpList)
		{
			jumpList = string.Empty;
			var list = new List<string>();
			foreach(var arg in args)
			{
				if(arg.StartsWith(protocol, StringComparison.OrdinalIgnoreCase))
				{
					jumpList = Uri.UnescapeDataString(arg.Substring(protocol.Length));
				}
				else
				{
					list.Add(arg);
				}
			}
			return list;
		}

		// 文字列を値に変換（変換できなければ既定値）
		public static int CheckValue(string text, int def)
		{
			return int.TryParse(text, out int value) ? value : def;
		}

		public static double CheckValue(string text, double def)
		{
			return double.TryParse(text, out double value) ? value : def;
		}

		public static bool CheckValue(string text, bool def)
		{
			return bool.TryParse(text, out bool value) ? value : def;
		}

		public static string CheckValue(string text, string def)
		{
			return text ?? def;
		}

		/// <summary>
		/// リストの ScrollViewer をホイール量だけスクロール
		/// </summary>
		public static bool LVWheel(ListView listView, MouseWheelEventArgs e)
		{
			ScrollViewer Find(DependencyObject obj)
			{
				if(obj is ScrollViewer viewer)
				{
					return viewer;
				}
				for(int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
				{
					var found = Find(VisualTreeHelper.GetChild(obj, i));
					if(found != null)
					{
						return found;
					}
				}
				return null;
			}

			var sv = (listView == null) ? null : Find(listView);
			if(sv == null)
			{
				return false;
			}
			// 項目単位のスクロールなら 1 ノッチ 3 項目
			sv.ScrollToVerticalOffset(sv.VerticalOffset - (sv.CanContentScroll ? e.Delta / 40.0 : e.Delta));
			return true;
		}

		/// <summary>
		/// 送るメニューへの登録（del なら削除）
		/// </summary>
		public static void SendToFile(ShortData sh, StoreData st, bool del, Window owner)
		{
			string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), sh.linkFile);
			string msg;
			try
			{
				if(del)
				{
					File.Delete(link);
					if(st != null)
					{
						File.Delete(sh.batchFile);
					}
					msg = sh.japan ? "送るメニューから削除しました。" : "Removed from the Send To menu.";
				}
				else
				{
					string exe = Assembly.GetEntryAssembly().Location;
					dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
					dynamic shortcut = shell.CreateShortcut(link);
					if(st == null)
					{
						shortcut.TargetPath = exe;
						shortcut.Arguments = sh.argment;
						shortcut.IconLocation = exe + "," + sh.iconNo;
					}
					else
					{
						// ストアアプリはプロトコルで起動するバッチ経由
						File.WriteAllText(sh.batchFile, BatchHead + string.Format(st.cmd, st.protocol, st.files) + "\r\n");
						shortcut.TargetPath = sh.batchFile;
						shortcut.IconLocation = st.moduleIcon + ",0";
						shortcut.WindowStyle = 7;
					}
					shortcut.Description = sh.description;
					shortcut.Save();
					msg = sh.japan ? "送るメニューに登録しました。" : "Added to the Send To menu.";
				}
			}
			catch(Exception e)
			{
				msg = e.Message;
			}
			MsgBox.Show(owner, msg, sh.appName, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// アイコンのリソースをファイルに書き出す
		/// </summary>
		public static void CopyModuleIcon(string path, string packUri, bool overwrite)
		{
			if(!overwrite && File.Exists(path))
			{
				return;
			}
			using(var src = Application.GetResourceStream(new Uri(packUri)).Stream)
			using(var dst = File.Create(path))
			{
				src.CopyTo(dst);
			}
		}
	}

	public static class AssemblyData
	{
		/// <summary>
		/// 設定ファイルのフォルダ（ストアアプリは LocalState）
		/// </summary>
		public static string GetFilePath(Assembly assembly, string localDir)
		{
			return string.IsNullOrEmpty(localDir) ? Path.GetDirectoryName(assembly.Location) : localDir;
		}
	}

	public static class Lang
	{
		// UI の言語が日本語か
		public static bool isJapan
		{
			get { return "ja" == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
		}

		/// <summary>
		/// UI のカルチャを設定（空なら今のまま）
		/// </summary>
		public static CultureInfo SetCultureInfo(string name)
		{
			if(!string.IsNullOrEmpty(name))
			{
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);
			}
			return Thread.CurrentThread.CurrentUICulture;
		}
	}

	/// <summary>
	/// バージョン情報
	/// </summary>
	public class VersionInfo
	{
		public VersionInfo(Assembly assembly)
		{
			var ver = assembly.GetName().Version;
			VersionStr = string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
			VersionNum = ver.Major * 10 + ver.Minor;
		}

		public string VersionStr { get; }
		public int VersionNum { get; }
		public string Title { get; set; }
		public string VectorUrl { get; set; }
		public string Copyright { get; set; }
		public ImageSource IconImage { get; set; }
	}
}
