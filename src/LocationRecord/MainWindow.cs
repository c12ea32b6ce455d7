/*
 * Collects photos that carry GPS positions into an observable list, shows each one as a GMap.NET
 * marker on a map with its picture beside it, and loads and saves the list as an XML document.
 * Photos arrive from folder searches, dropped files, start-up values held by App, a manual add
 * dialog or a saved document; every route ends in DataList plus AddMarker. The UpdateXml flag
 * marks unsaved edits until a load or save clears it. Window placement, zoom, folders, folder
 * history and the list's column layout and sort come from application settings and are written
 * back when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace LocationRecord
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Answer to the image-conversion prompt, shared across one copy batch. It is reset to None
		/// before each batch, so CheckJPEG asks once and reuses the answer for every later file.
		/// </summary>
		private MessageBoxResult _MsgBoxResult;
		private const string XML_Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*";
		private const string IMG_Filter = "Image files (*.png;*.bmp;*.gif;*.tif;*.jpg;*.jpeg;*.jfif)|*.png;*.bmp;*.gif;*.tif;*.jpg;*.jpeg;*.jfif";
		/// <summary>
		/// Header of the column the list is sorted by, or null when unsorted. It always pairs with
		/// _CurAdorner, which holds the direction.
		/// </summary>
		private GridViewColumnHeader _CurSortCol;
		private ControlLibrary.SortAdorner _CurAdorner;
		/// <summary>
		/// The GridView columns in their design-time order, captured in LoadColumn before any
		/// reordering. SaveColumn and LoadColumn use positions in this array as stable column
		/// identities.
		/// </summary>
		private GridViewColumn[] _vColmn;
		/// <summary>
		/// True when DataList differs from the document last loaded or saved. Closing and opening
		/// another document check it before discarding data.
		/// </summary>
		private bool UpdateXml;

		/// <summary>
		/// One entry of the folder combo box. An empty path becomes the M_BROWS text, and that text
		/// marks the "browse" entry that the save, delete and check code skip.
		/// </summary>
		public class FilePath
		{
			public BitmapImage Icon { get; set; }
			public string Path { get; set; }
			public FilePath(BitmapImage icon, string path="")
			{
				Icon = icon;
				Path = string.IsNullOrEmpty(path)? Properties.Resources.M_BROWS:path;
			}
		}

		/// <summary>
		/// Compares the lower-cased extension, so ".JPG" matches. A name without an extension
		/// yields an empty string and returns false.
		/// </summary>
		private bool isJPEG(string file)
		{
			var ext = Path.GetExtension(file).ToLower();
			return ext == ".jpg" || ext == ".jpeg" || ext == ".jfif";
		}

		/// <summary>
		/// Native window handle. It is zero until the window source exists, so callers rely on it
		/// only from SourceInitialized, Loaded or later.
		/// </summary>
		private IntPtr Handle
		{
			get
			{
				return new WindowInteropHelper(this).Handle;
			}
		}
		/// <summary>
		/// The custom system menu from the window resources. Its items are reached by fixed index
		/// in the constructor and in ShowContextMenu.
		/// </summary>
		private ContextMenu SystemMenu
		{
			get
			{
				return Resources["systemMenu"] as ContextMenu;
			}
		}

		private ControlLibrary.ColorTheme _Theme = new ControlLibrary.ColorTheme();

		public ObservableCollection<Location> DataList { get; private set; }= new ObservableCollection<Location>();
		public ObservableCollection<FilePath> FolderList { get; private set; } = new ObservableCollection<FilePath>();

		/// <summary>
		/// Start folders for the XML dialogs and the photo and folder dialogs. They are replaced by
		/// saved settings in the constructor only when those folders still exist.
		/// </summary>
		private string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		private string photoFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
		/// <summary>
		/// Path of the open XML document, or empty when none. SaveXMLData offers to overwrite it
		/// only if the file exists.
		/// </summary>
		private string myDocument = string.Empty;

		public MainWindow()
		{
			InitializeComponent();
			Loaded += new RoutedEventHandler(MainWindow_Loaded);
			KeyDown += new KeyEventHandler(MainWindow_KeyDown);

			Title = Properties.Resources.T_APPNAME;
			Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/LocationRecord.ico"));

			// A saved folder that no longer exists is ignored, and the default user folder stays
			// in place.
			if (Directory.Exists(Properties.Settings.Default.DataFolder))
			{
				dataFolder = Properties.Settings.Default.DataFolder;
			}
			if (Directory.Exists(Properties.Settings.Default.PhotoFolder))
			{
				photoFolder = Properties.Settings.Default.PhotoFolder;
			}

			// The slider is set before the map is configured. mapView_Loaded later copies this
			// value to gMap.Zoom.
			trackBar1.Value = Properties.Settings.Default.Zoom;

			// Placement needs the native handle, which exists only from SourceInitialized on. If
			// the saved position cannot be applied, the window is centred on the primary screen in
			// device pixels. For example, with a screen 1920 wide at Left 0, ActualWidth 800 and a
			// scale factor of 1.25, x is (1920 − 1000) / 2 = 460.
			SourceInitialized += (s, e) =>
			{
				float dpi = ControlLibrary.DpiHelper.GetDisplayScaleFactor(Handle);

				if (!ControlLibrary.Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this, true))
				{
					var r = ControlLibrary.Win32API.GetPrimaryScreen();
					int x = (int)(r.Left + (r.Width - ActualWidth * dpi) / 2);
					int y = (int)(r.Top + (r.Height - ActualHeight * dpi) / 2);
					ControlLibrary.Win32API.SetWindowPos(Handle, 0, x, y, 0, 0, 0x0015);
				}
			};

			// With unsaved changes, answering No cancels the close and keeps the window open.
			// Answering Yes lets it close without writing the document. Settings are saved on
			// every close that proceeds.
			Closing += (s, e) =>
			{
				if(UpdateXml)
				{
					if( ControlLibrary.MsgBox.Show(this, Properties.Resources.M_SAVECLOSE, Properties.Resources.T_APPNAME,
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
					{
						e.Cancel = true;
						return;
					}
				}
				SaveSetting();
			};

			// The MRU manager raises ClickEvent with the file path as sender, which MRUFile_Click
			// reads. Item 7 of the system menu is the submenu that receives the entries.
			Properties.Settings.Default.MRUManage.ClickEvent += new RoutedEventHandler(MRUFile_Click);
			Properties.Settings.Default.MRUManage.SetMenu((SystemMenu.Items[7] as MenuItem).Items);
		}

		/// <summary>
		/// Persists the window state. SaveColumn must run here while the list still has its live
		/// columns. The folder history skips the browse entry and stops once MRUCount paths are
		/// stored. cnt starts at 1, so with MRUCount 3 the third added path makes it 4 and ends the
		/// loop.
		/// </summary>
		private void SaveSetting()
		{
			Properties.Settings.Default.MainWindow = ControlLibrary.Win32API.GetWindowPosition(this);
			Properties.Settings.Default.Zoom = trackBar1.Value;
			SaveColumn();
			Properties.Settings.Default.DataFolder = dataFolder;
			Properties.Settings.Default.PhotoFolder = photoFolder;

			Properties.Settings.Default.FolderList.Clear();
			int cnt = 1;
			foreach(var fp in FolderList)
			{
				if( Properties.Resources.M_BROWS != fp.Path)
				{
					Properties.Settings.Default.FolderList.Add(fp.Path);
					if(++cnt >Properties.Settings.Default.MRUCount)
					{
						break;
					}
				}
			}
			Properties.Settings.Default.SaveSetting();
		}

		private void TitleUpdate()
		{
			// The "#,0" format groups thousands, so 1234 items shows as "1,234 found."
			Title = string.Format("{0} - {1:#,0} found.", Properties.Resources.T_APPNAME, DataList.Count);
		}

		/// <summary>
		/// The system-menu handlers below send the matching WM_SYSCOMMAND to this window, so the
		/// native window does the restore, move, size, minimize or maximize.
		/// </summary>
		private void Restores_Click(object sender, RoutedEventArgs e)
		{
			ControlLibrary.Win32API.SendMessage(Handle, ControlLibrary.Win32API.WM_SYSCOMMAND, (IntPtr)ControlLibrary.Win32API.SC_RESTORE, IntPtr.Zero);
		}

		private void Move_Click(object sender, RoutedEventArgs e)
		{
			ControlLibrary.Win32API.SendMessage(Handle, ControlLibrary.Win32API.WM_SYSCOMMAND, (IntPtr)ControlLibrary.Win32API.SC_MOVE, IntPtr.Zero);
		}

		private void Size_Click(object sender, RoutedEventArgs e)
		{
			ControlLibrary.Win32API.SendMessage(Handle, ControlLibrary.Win32API.WM_SYSCOMMAND, (IntPtr)ControlLibrary.Win32API.SC_SIZE, IntPtr.Zero);
		}

		private void Minimum_Click(object sender, RoutedEventArgs e)
		{
			ControlLibrary.Win32API.SendMessage(Handle, ControlLibrary.Win32API.WM_SYSCOMMAND, (IntPtr)ControlLibrary.Win32API.SC_MINIMIZE, IntPtr.Zero);
		}

		private void Maximum_Click(object sender, RoutedEventArgs e)
		{
			ControlLibrary.Win32API.SendMessage(Handle, ControlLibrary.Win32API.WM_SYSCOMMAND, (IntPtr)ControlLibrary.Win32API.SC_MAXIMIZE, IntPtr.Zero);
		}

		private void Openfile_Click(object sender, RoutedEventArgs e)
		{
			OpenXMLData();
		}

		/// <summary>
		/// The MRU manager passes the chosen path as the sender object. Anything that is not a
		/// string is ignored.
		/// </summary>
		private void MRUFile_Click(object sender, RoutedEventArgs e)
		{
			var file = sender as string;
			if(null == file)
			{
				return;
			}
			OpenXMLData(file);
		}

		private void Savefile_Click(object sender, RoutedEventArgs e)
		{
			SaveXMLData();
		}

		private void Version_Click(object sender, RoutedEventArgs e)
		{
			App.AboutDlg(Handle);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		//メニューバーの座標を戻している
		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			CustomPopupPlacement placement = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
			return new CustomPopupPlacement[] { placement };
		}

		//------------------------------ クライアント領域右クリックでメニュー表示
		private void ShowContextMenu()
		{
			if (null == SystemMenu)
			{
				return;
			}

			SystemMenu.PlacementTarget = this;
			var isMaximum = (WindowState.Maximized == WindowState);

			var mi = SystemMenu.Items[0] as MenuItem;
			mi.IsEnabled = isMaximum;
			mi = SystemMenu.Items[1] as MenuItem;
			mi.IsEnabled = !isMaximum;
			mi = SystemMenu.Items[2] as MenuItem;
			mi.IsEnabled = !isMaximum;
			mi = SystemMenu.Items[4] as MenuItem;
			mi.IsEnabled = !isMaximum;
			mi = SystemMenu.Items[6] as MenuItem;
			mi.IsEnabled = true;
			mi = SystemMenu.Items[7] as MenuItem;
			mi.IsEnabled = 0 < Properties.Settings.Default.MRUManage.Count;
			mi.Items.Clear();
			Properties.Settings.Default.MRUManage.Update(mi.Items);

			SystemMenu.IsOpen = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Alt+Space opens the custom menu instead of the default one and stops further key
			// handling.
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
			{
				ShowContextMenu();
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Hook added in MainWindow_Loaded. System-menu messages are handed to Win32API.SystemMenu
		/// together with ShowContextMenu. A message is marked handled when the theme helper reports
		/// one it processed. Returning zero is only meaningful when handled is set.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			ControlLibrary.Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
			if (_Theme.CheckTheme(this, msg, lParam))
			{
				handled = true;
			}
			return IntPtr.Zero;
		}

		//------------------------------ XMLファイルロード
		private void OpenXMLData()
		{
			// An empty result means the dialog was cancelled, and the current data is then left
			// untouched.
			var file = LoadSelect();
			if (string.IsNullOrEmpty(file))
			{
				return;
			}
			OpenXMLData(file);
		}

		private void OpenXMLData(string file)
		{
			// With unsaved changes, answering Yes saves the current document and returns without
			// opening the requested file. Answering No discards the changes and loads the file.
			if (UpdateXml)
			{
				if (ControlLibrary.MsgBox.Show(this, Properties.Resources.M_DOCUMENT, Properties.Resources.T_APPNAME,
					MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					SaveXMLData();
					return;
				}
			}

			// The list, picture, map centre and markers are cleared before parsing, so the loaded
			// document replaces the data rather than being added to it.
			listView.SelectedItems.Clear();
			DataList.Clear();
			picBox.Source = null;
			gMap.Position = GMap.NET.PointLatLng.Empty;
			gMap.Markers.Clear();

			try
			{
				using (XmlReader xr = XmlReader.Create(file))
				{
					// GetLocation is called for each element the outer reader meets. For a
					// document whose root is Location, it consumes everything up to the closing
					// tag, and its Version result is not used here.
					while (xr.Read())
					{
						if (xr.NodeType == XmlNodeType.Element)
						{
							GetLocation(xr, out int ver);
						}
					}
				}
				// Only a parse that completes makes the file the current document and adds it to
				// the recent list. On an exception the partly filled list and markers are cleared
				// again.
				Properties.Settings.Default.MRUManage.Update(file);
				myDocument = file;
				UpdateXml = false;
			}
			catch (Exception ex)
			{
				DataList.Clear();
				gMap.Markers.Clear();
				_ = ControlLibrary.MsgBox.Show(this, ex.Message, Properties.Resources.T_APPNAME,
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
			TitleUpdate();
		}

		//------------------------------ ロケーション解析
		private void GetLocation(XmlReader xr, out int ver)
		{
			ver = 0;
			// An empty root such as <Location/> has no children to read, so nothing changes.
			if (xr.IsEmptyElement)
			{
				return;
			}

			// -1 and an empty path mean "not present". Zoom is applied only when above 1, and the
			// selection only when a path was read.
			double zoom = -1;
			var path = string.Empty;

			while (xr.Read())
			{
				// Reads the children until the closing Location tag. Each Data child is parsed by
				// GetPhotoData, which consumes up to its own closing tag.
				if ((xr.NodeType == XmlNodeType.EndElement) && (xr.Name == "Location"))
				{
					break;
				}
				if (xr.NodeType == XmlNodeType.Element)
				{
					switch (xr.Name)
					{
						case "Version":
							ver = ControlLibrary.Libs.CheckValue(xr.ReadString(), 0);
							break;
						case "Zoom":
							zoom = ControlLibrary.Libs.CheckValue(xr.ReadString(), -1d);
							break;
						case "Select":
							path = ControlLibrary.Libs.CheckValue(xr.ReadString(), "");
							break;
						case "Data":
							GetPhotoData(xr);
							break;
					}
				}
			}
			if (1 < zoom)
			{
				trackBar1.Value = zoom;
			}
			if (!string.IsNullOrEmpty(path))
			{
				// The saved selection is matched against the items just loaded, ignoring case, so
				// it must run after all Data elements have been read.
				foreach(Location data in DataList)
				{
					if(data.path.Equals(path, StringComparison.OrdinalIgnoreCase))
					{
						listView.SelectedItem = data;
						listView.ScrollIntoView(data);
						break;
					}
				}
			}
		}

		//------------------------------ 写真データ解析
		private void GetPhotoData(XmlReader xr)
		{
			// Turns the Mark text into a marker type through App.MarkType. Zero or a negative
			// result falls back to the default marker from the settings.
			byte getValue(string value)
			{
				int t = App.MarkType(value);
				return (byte)(0 < t ? t : Properties.Settings.Default.Marker);
			}

			if (xr.IsEmptyElement)
			{
				return;
			}

			// 999 marks a missing latitude or longitude, since a real coordinate never reaches it.
			// Elements missing from the XML keep this value or the constructor's defaults.
			Location data = new Location(string.Empty, 999, 999);

			while (xr.Read())
			{
				if ((xr.NodeType == XmlNodeType.EndElement) && (xr.Name == "Data"))
				{
					break;
				}
				if (xr.NodeType == XmlNodeType.Element)
				{
					switch (xr.Name)
					{
						case "Path":
							data.path = xr.ReadString();
							break;
						case "Mark":
							data.type = getValue(xr.ReadString());
							break;
						case "Lati":
							data.latitude = ControlLibrary.Libs.CheckValue(xr.ReadString(), 999d);
							break;
						case "Long":
							data.longitude = ControlLibrary.Libs.CheckValue(xr.ReadString(), 999d);
							break;
						case "Memo":
							data.memo = ControlLibrary.Libs.CheckValue(xr.ReadString(), "");
							break;
						case "Visi":
							data.visible = ControlLibrary.Libs.CheckValue(xr.ReadString(), true);
							break;
						case "Edit":
							data.update = ControlLibrary.Libs.CheckValue(xr.ReadString(), false);
							break;
					}
				}
			}
			// The entry is kept only when FileInfo succeeds. When either coordinate was absent,
			// the photo's EXIF position fills both. If a coordinate is still 999, the photo is
			// dropped without a message.
			if (data.FileInfo())
			{
				if ((999 == data.latitude) || (999 == data.longitude))
				{
					if (ImageExif.Geometory(data.path, out double lat, out double lon))
					{
						data.latitude = lat;
						data.longitude = lon;
					}
				}
				if ((999 != data.latitude) && (999 != data.longitude))
				{
					DataList.Add(data);
					AddMarker(data);
				}
			}
		}

		//------------------------------ XMLファイルセーブ
		private void SaveXMLData()
		{
			// With an existing current document: Yes overwrites it, No asks for a new name, and
			// Cancel stops. With no current document, res stays No, so the save dialog always
			// opens.
			MessageBoxResult res = MessageBoxResult.No;
			if (File.Exists(myDocument))
			{
				var overWrite = myDocument + "\n" + Properties.Resources.M_OVERWRITE;
				res = ControlLibrary.MsgBox.Show(this, overWrite, Properties.Resources.T_APPNAME,
					MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (MessageBoxResult.Cancel == res)
				{
					return;
				}
			}

			var file = myDocument;
			if (MessageBoxResult.No == res)
			{
				file = SaveSelect();
				if (string.IsNullOrEmpty(file))
				{
					return;
				}
			}

			SaveXMLData(file);
		}

		private void SaveXMLData(string file)
		{
			// Writes the element names and nesting that GetLocation and GetPhotoData read. Numbers
			// and booleans are written with string.Format, which uses the current culture.
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = ("    ");
			var ver = App.VerInfo.VersionNum;
			try
			{
				using (XmlWriter xw = XmlWriter.Create(file, settings))
				{
					xw.WriteStartElement("Location");
					xw.WriteElementString("Version", string.Format("{0}", ver));
					xw.WriteElementString("Zoom", string.Format("{0}", gMap.Zoom));
					// The focused item's path is stored as Select, and GetLocation selects it
					// again on load.
					if (listView.SelectedItem != null)
					{
						var data = listView.SelectedItem as Location;
						xw.WriteElementString("Select", data.path);
					}

					foreach (Location data in DataList)
					{
						xw.WriteStartElement("Data");
						xw.WriteElementString("Path", data.path);
						xw.WriteElementString("Mark", string.Format("{0}", data.type));
						xw.WriteElementString("Lati", string.Format("{0}", data.latitude));
						xw.WriteElementString("Long", string.Format("{0}", data.longitude));
						xw.WriteElementString("Memo", data.memo);
						xw.WriteElementString("Visi", string.Format("{0}", data.visible));
						xw.WriteElementString("Edit", string.Format("{0}", data.update));
						xw.WriteEndElement();
					}
					xw.WriteEndElement();
				}
				// Only a completed write updates the recent list, the current document and the
				// unsaved flag. A failure shows the exception message and leaves them unchanged.
				Properties.Settings.Default.MRUManage.Update(file);
				myDocument = file;
				UpdateXml = false;
			}
			catch(Exception e)
			{
				ControlLibrary.MsgBox.Show(this, e.Message, Properties.Resources.T_APPNAME,
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		//------------------------------ XMLファイルロードセーブ共用
		private string LoadSelect()
		{
			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				Title = Properties.Resources.M_LOADFILE,
				InitialDirectory = dataFolder,
				Filter = XML_Filter,
				FilterIndex = 1,
				RestoreDirectory = true
			};
			if (dlg.ShowDialog() != true)
			{
				return string.Empty;
			}
			// The chosen file's folder becomes the start folder for the next open or save dialog.
			dataFolder = Path.GetDirectoryName(dlg.FileName);
			return dlg.FileName;
		}

		private string SaveSelect()
		{
			var dlg = new Microsoft.Win32.SaveFileDialog
			{
				Title = Properties.Resources.M_SAVEFILE,
				InitialDirectory = dataFolder,
				Filter = XML_Filter,
				FilterIndex = 1,
				RestoreDirectory = true
			};
			if (dlg.ShowDialog() != true)
			{
				return string.Empty;
			}
			dataFolder = Path.GetDirectoryName(dlg.FileName);
			return dlg.FileName;
		}

		/// <summary>
		/// Public entry for code outside this window that edits an item. It flags unsaved changes
		/// and redraws the list.
		/// </summary>
		public void UpdateDocument()
		{
			UpdateXml = true;
			listView.Items.Refresh();
		}

		//------------------------------ ウィンドウロード完了

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Setup work that needs the native handle: theme, message hook, and the saved column
			// layout, which must load before any sorting or width adjustment.
			_Theme.Setup(this, false, true);
			var hwndSource = HwndSource.FromHwnd(Handle);
			hwndSource.AddHook(WndProc);
			LoadColumn();

			// Saved folders come first and the browse entry is always last. With at least one
			// saved folder, the first one is selected. The selection handler is attached only
			// afterwards, so this set-up does not start a folder check.
			foreach (var path in Properties.Settings.Default.FolderList)
			{
				FolderList.Add(new FilePath((BitmapImage)FindResource("Folder"), path));
			}
			FolderList.Add(new FilePath((BitmapImage)FindResource("Openfile")));
			cmbFolder.SelectedIndex = -1;
			if (1 < FolderList.Count)
			{
				cmbFolder.Text = (cmbFolder.Items[0] as FilePath).Path;
				cmbFolder.SelectedIndex = 0;
			}
			cmbFolder.SelectionChanged += new SelectionChangedEventHandler(cmbFolder_SelectionChanged);

			// Start-up input is taken in order: a folder is searched first, otherwise an XML file
			// is opened, otherwise the photo list is imported. A failed import shows the not-found
			// warning, or the error text when one was returned.
			if( !string.IsNullOrEmpty(App.Folder))
			{
				SetFolderList(App.Folder);
				Search(App.Folder);
			}
			else if (!string.IsNullOrEmpty(App.XmlFile))
			{
				OpenXMLData(App.XmlFile);
			}
			else
			{
				if(0 < App.Photos.Count)
				{
					if(!UpdateDataList(App.Photos, out var err))
					{
						if (string.IsNullOrEmpty(err))
						{
							ControlLibrary.MsgBox.Show(this, Properties.Resources.E_NOTFOUND,
								Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
						}
						else
						{
							ControlLibrary.MsgBox.Show(this, err, Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
				}
			}
			listView.SizeChanged += new SizeChangedEventHandler(listView_SizeChanged);
			listView.PreviewMouseWheel += new MouseWheelEventHandler(listView_PreviewMouseWheel);
			AdjustColumn();
		}

		//------------------------------ マップロード完了
		private void mapView_Loaded(object sender, RoutedEventArgs e)
		{
			// Map settings, with the zoom range tied to the slider's range so that slider and map
			// stay in the same units. The zoom-changed event feeds the map's zoom back to the
			// slider.
			gMap.MapProvider = GMap.NET.MapProviders.GMapProviders.GoogleMap;
			gMap.MinZoom = (int)trackBar1.Minimum;
			gMap.MaxZoom = (int)trackBar1.Maximum;
			gMap.Zoom = trackBar1.Value;
			gMap.ShowCenter = false;
			gMap.DragButton = MouseButton.Left;
			gMap.Bearing = 0;
			gMap.CanDragMap = true;
			gMap.EmptytileBrush = Brushes.Navy;
			gMap.HelperLineOption = GMap.NET.WindowsPresentation.HelperLineOptions.DontShowHelperLines;
			gMap.LevelsKeepInMemmory = 5;
			gMap.MouseWheelZoomEnabled = true;
			gMap.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionAndCenter;
			gMap.RetryLoadTile = 0;
			gMap.ScaleMode = GMap.NET.WindowsPresentation.ScaleModes.Integer;
			gMap.ShowTileGridLines = false;
			gMap.IgnoreMarkerOnMouseWheel = true;
			gMap.BorderBrush = Brushes.Gray;
			gMap.BorderThickness = new Thickness(1, 1, 1, 1);
			gMap.OnMapZoomChanged += new GMap.NET.MapZoomChanged(gMap_OnMapZoomChanged);
		}

		//------------------------------ 衛星写真表示
		private void chkHybrid_Click(object sender, RoutedEventArgs e)
		{
			// With no map position (an empty list), satellite view cannot be switched on, and the
			// check box is reset.
			if( gMap.Position.IsEmpty)
			{
				chkHybrid.IsChecked = false;
				return;
			}
			if(true == chkHybrid.IsChecked)
			{
				gMap.MapProvider = GMap.NET.MapProviders.GMapProviders.GoogleHybridMap;
			}
			else
			{
				gMap.MapProvider = GMap.NET.MapProviders.GMapProviders.GoogleMap;
			}
		}

		//------------------------------ 写真リストにコンテキストメニュー
		private void listView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Marking the event handled stops the list's context menu from opening when nothing is
			// selected.
			if(0 == listView.SelectedItems.Count)
			{
				e.Handled = true;
			}
		}

		//------------------------------ 写真リストコンテキストメニュ初期化
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var cm = sender as ContextMenu;
			if(null == cm)
			{
				return;
			}

			// The "Copy" entry's caption reflects the focused item's update flag, which
			// ChangeImage sets when a photo is replaced.
			var data = listView.SelectedItem as Location;
			foreach (var mi in cm.Items)
			{
				var item = mi as MenuItem;
				if ((null != item) && (item.Name == "Copy"))
				{
					item.Header = data.update
						? Properties.Resources.M_EDIT : Properties.Resources.M_COPY;
				}
			}
		}

		//------------------------------ 写真コンテキストメニュー処理
		private void PopupCpy_Click(object sender, RoutedEventArgs e)
		{
			var mi = sender as MenuItem;
			if (null == mi)
			{
				return;
			}

			// The clicked menu item's Name chooses the action. Names that don't match do nothing.
			switch (mi.Name)
			{
				case "Gmap":
					OpenGoogleMap();
					break;
				case "Clip":
					Copy2Clipboard();
					break;
				case "Memo":
					MemoEdit();
					break;
				case "Copy":
					Copy2File();
					break;
				case "Cutt":
					CuttingData();
					break;
			}
		}

		//------------------------------ GoogleMapを表示
		private void OpenGoogleMap()
		{
			if (0 == listView.SelectedItems.Count)
			{
				return;
			}

			// Opens one map page per selected item with the zoom truncated to an integer. "k" is
			// sent when satellite view is on and "m" otherwise. The language is the first two
			// letters of the resource culture name.
			var zoom = (int)gMap.Zoom;
			var mapType = (true == chkHybrid.IsChecked) ? "k" : "m";
			var lang = Properties.Resources.Culture.Name.Substring(0, 2);
			foreach (var item in listView.SelectedItems)
			{
				var data = item as Location;
				var url = string.Format("https://maps.google.com/maps?t={0}&hl={1}&z={2}&ll={3},{4}&q={5},{6}",
					mapType, lang, zoom, data.latitude, data.longitude, data.latitude, data.longitude);
				ControlLibrary.Win32API.Execute(Handle, "open", url, null, null, ControlLibrary.Win32API.ShowCommands.SW_SHOW);
			}
		}

		//------------------------------ データ内容をクリップボードにコピー
		private void Copy2Clipboard()
		{
			if (0 == listView.SelectedItems.Count)
			{
				return;
			}
			// Builds comma-separated text with one header line and one line per selected item.
			// Coordinates are formatted by ImageExif.ConvertDegreeAngle, and date and size by
			// getFileInfo.
			string text = "#" + Properties.Resources.T_PHOTO + "," + Properties.Resources.T_LATITUDE + "," + Properties.Resources.T_LONGITUDE
				+ "," + Properties.Resources.T_DATETIME + "," + Properties.Resources.T_SIZE + "," + Properties.Resources.T_MEMO + "\n";
			string cnvDate, cnvSize;

			foreach (var item in listView.SelectedItems)
			{
				var data = item as Location;
				var lat_lon = ImageExif.ConvertDegreeAngle(data.latitude, data.longitude, true);
				getFileInfo(data, out cnvDate, out cnvSize);
				text = text + data.path + "," + lat_lon[0] + "," + lat_lon[1] + "," + cnvDate + "," + cnvSize + "," + data.memo + "\n";
			}
			Clipboard.SetDataObject(text);
		}

		private void getFileInfo(Location data, out string date, out string size)
		{
			date = string.Format("{0:yyyy/MM/dd HH:mm:ss}", data.date);
			// Converts bytes to KB, with 0.555 added before truncation. A 2,000-byte file gives
			// 1.953 + 0.555 = 2.508, shown as "2 KB". Any result below 1, which only a size of 0
			// or a negative size gives, is shown as "1 KB".
			double lSiz = (double)data.size / 1024 + 0.555;
			size = (lSiz < 1) ? "1 KB" : string.Format("{0:#,0} KB", (long)lSiz);
		}

		//------------------------------ メモ編集
		private void MemoEdit()
		{
			if (0 == listView.SelectedItems.Count)
			{
				return;
			}

			// The dialog opens with the focused item, but the trimmed text is applied to every
			// selected item, and UpdateMemo is called on each.
			MemoDlg dlg = new MemoDlg(listView.SelectedItem as Location);
			dlg.Owner = this;
			if (dlg.ShowDialog() != true)
			{
				return;
			}

			var text = dlg.memo.Text.TrimEnd();
			foreach (var item in listView.SelectedItems)
			{
				var data = item as Location;
				data.memo = text;
				data.UpdateMemo();
			}
			listView.Items.Refresh();
		}

		//------------------------------（拡大）写真をファイルにコピー
		private void Copy2File()
		{
			if (0 == listView.SelectedItems.Count)
			{
				return;
			}

			// Yes copies with the location written and a ".jpg" extension. No copies with the
			// location removed and the original extension kept. Cancel stops.
			MessageBoxResult res = ControlLibrary.MsgBox.Show(this, Properties.Resources.M_NO_LOCATION,
				Properties.Resources.T_APPNAME, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			if (MessageBoxResult.Cancel == res)
			{
				return;
			}
			bool bCopy = (MessageBoxResult.Yes == res);

			// One item gets a save dialog for its target name. Several items go into a single
			// chosen folder, keeping their base names. Errors from all files are gathered into one
			// warning.
			if (1 == listView.SelectedItems.Count)
			{
				Copy2File(listView.SelectedItem as Location, bCopy);
				return;
			}

			var outFolder = FolderSelect(true);
			if (string.Empty == outFolder)
			{
				return;
			}

			// Resetting the shared answer here makes CheckJPEG ask about conversion at most once
			// for the whole batch.
			_MsgBoxResult = MessageBoxResult.None;
			var errMsg = string.Empty;
			foreach (var item in listView.SelectedItems)
			{
				var loc = item as Location;
				var name = Path.GetFileNameWithoutExtension(loc.path);
				var ext = bCopy ? ".jpg" : Path.GetExtension(loc.path);
				var disFile = Path.Combine(outFolder, name + ext);
				Copy2File(loc, disFile, bCopy, ref errMsg);
			}
			if (string.Empty != errMsg)
			{
				ControlLibrary.MsgBox.Show(this, errMsg, Properties.Resources.T_APPNAME,
					MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void Copy2File(Location loc, bool copy)
		{
			var name = Path.GetFileNameWithoutExtension(loc.path);
			var ext = copy ? ".jpg" : Path.GetExtension(loc.path);
			var dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.InitialDirectory = photoFolder;
			dlg.Title = Properties.Resources.M_COPYFILE;
			dlg.Filter = Properties.Resources.T_PHOTO + "(*" + ext + ")|*" + ext
				+ "|" + Properties.Resources.T_ALLFILE + "(*.*)|*.*";
			// Suggests "<name>_Copy<ext>" in the photo folder, so the default target differs from
			// the source.
			dlg.FileName = name + "_Copy" + ext;

			if (dlg.ShowDialog() != true)
			{
				return;
			}

			_MsgBoxResult = MessageBoxResult.None;
			var errMsg = string.Empty;
			Copy2File(loc, dlg.FileName, copy, ref errMsg);
			if (string.Empty != errMsg)
			{
				ControlLibrary.MsgBox.Show(this, errMsg, Properties.Resources.T_APPNAME,
					MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Copies one photo to dis and appends any failure to errLog instead of showing it, so a
		/// batch can go on. A target equal to the source path, ignoring case, is refused.
		/// </summary>
		private void Copy2File(Location loc, string dis, bool copy, ref string errLog)
		{
			if(loc.path.Equals(dis, StringComparison.OrdinalIgnoreCase))
			{
				errLog += Properties.Resources.E_OVERWRITE + ":" + dis + "\n";
				return;
			}

			if (copy)
			{
				var temp = string.Empty;
				bool bConv = false;
				try
				{
					// A non-JPEG source can be converted first into a temporary file named like
					// the target. CheckJPEG returns true only when that file was written.
					temp = Path.Combine(Path.GetTempPath(), Path.GetFileName(dis));
					bConv = CheckJPEG(loc.path, temp, ref errLog);
					// Cancel in the conversion prompt stops this file. The batch loop still calls
					// in, but each later call returns here as well, because the answer is kept.
					if (MessageBoxResult.Cancel == _MsgBoxResult)
					{
						return;
					}

					var orgFile = bConv ? temp : loc.path;

					// Both the source, or its converted copy, and the target must have JPEG
					// extensions. Otherwise nothing is written and no error is logged, for example
					// for a PNG whose conversion was declined.
					if (!isJPEG(orgFile) || !isJPEG(dis))
					{
						return;
					}
					// Coordinates are written with GeoUpdate when the item was edited, when the
					// file was converted, or when ImageExif.Geometory(dis) reports no position.
					// Otherwise the file is copied as it is, overwriting the target.
					if (loc.update | bConv || (!ImageExif.Geometory(dis)))
					{
						if (!ImageExif.GeoUpdate(orgFile, dis, loc.latitude, loc.longitude, out string err))
						{
							errLog += err + ":" + dis + "\n";
						}
					}
					else
					{
						File.Copy(orgFile, dis, true);
					}
				}
				catch (Exception e)
				{
					errLog += e.Message + "\n";
				}
				finally
				{
					// The temporary file is removed only when it was created, even after Cancel or
					// an exception.
					if (bConv)
					{
						File.Delete(temp);
					}
				}
			}
			else
			{
				// Without location data, a plain overwrite copy does the job. Otherwise DeleteGeo
				// writes the copy without it.
				if (!ImageExif.Geometory(loc.path))
				{
					try
					{
						File.Copy(loc.path, dis, true);
					}
					catch (Exception e)
					{
						errLog += e.Message + "\n";
					}
				}
				else if (!ImageExif.DeleteGeo(loc.path, dis, out string err))
				{
					errLog += err + ":" + dis + "\n";
				}
			}
		}

		//------------------------------ JPEG変換
		private bool CheckJPEG(string org, string dis, ref string err)
		{
			var ext = Path.GetExtension(org).ToLower();
			if (ext == ".png" || ext == ".bmp" || ext == ".gif" || ext == ".tif")
			{
				if (MessageBoxResult.None == _MsgBoxResult)
				{
					_MsgBoxResult = ControlLibrary.MsgBox.Show(this, Properties.Resources.M_CONVERT,
						Properties.Resources.T_APPNAME, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				}
				if (MessageBoxResult.Cancel == _MsgBoxResult)
				{
					return false;
				}
				if (MessageBoxResult.Yes == _MsgBoxResult)
				{
					var img = ControlLibrary.ImageConv.FileToBitmapImage(org);
					if( !ControlLibrary.ImageConv.BitmapSourceToFile(dis, img))
					{
						err += Properties.Resources.E_JEPGCONV + ":" + org + "\n";
						return false;
					}
					return true;
				}
			}
			return false;
		}

		//------------------------------ 項目削除
		private void CuttingData()
		{
			if (0 == listView.SelectedItems.Count)
			{
				return;
			}

			var cur = Cursor;
			Cursor = Cursors.Wait;

			// The selection is copied to an array first, because removing items from DataList also
			// removes them from SelectedItems, which would change the collection while it is being
			// looped over.
			var tmp = new Location[listView.SelectedItems.Count];
			listView.SelectedItems.CopyTo(tmp, 0);
			foreach (var item in tmp)
			{
				gMap.Markers.Remove(item.marker);
				DataList.Remove(item);
			}
			UpdateXml = true;
			picBox.Source = null;
			Cursor = cur;

			// When the list is empty, the map centre and title reset. Otherwise the first item is
			// selected, so the map and picture show a remaining photo.
			if (0 == DataList.Count)
			{
				gMap.Position = GMap.NET.PointLatLng.Empty;
				Title = Properties.Resources.T_APPNAME;
				return;
			}

			listView.SelectedIndex = 0;
			listView.ScrollIntoView(listView.SelectedItem);
			TitleUpdate();
		}

		//------------------------------ カラム情報をレジストリ保存
		private void SaveColumn()
		{
			var view = listView.View as GridView;
			var cols = view.Columns;
			string str1 = string.Empty;
			string str2 = string.Empty;
			for (int i = 0; i < view.Columns.Count; i++)
			{
				str1 += cols.IndexOf(_vColmn[i]).ToString();
				str2 += cols[i].ActualWidth.ToString("F0");
				str1 += ",";
				str2 += ",";
			}

			var srt = string.Empty;
			if( null != _CurSortCol)
			{
				srt = _CurSortCol.Tag as string;
				srt += (ListSortDirection.Ascending == _CurAdorner.Direction) ? ",0" : ",1";
			}

			Properties.Settings.Default.ColumInfo = "Colum:" + str1 + "Width:" + str2 + "Sort:" + srt;
		}

		//------------------------------ カラム情報ロード
		private void LoadColumn()
		{
			// Captures the design-time column order before anything else, so SaveColumn has
			// _vColmn even if the saved text proves unusable below.
			var view = listView.View as GridView;
			int n = view.Columns.Count;
			_vColmn = new GridViewColumn[n];
			view.Columns.CopyTo(_vColmn, 0);

			var str = Properties.Settings.Default.ColumInfo;
			int inx1 = str.IndexOf("Colum:");
			int inx2 = str.IndexOf("Width:");
			int inx3 = str.IndexOf("Sort:");
			if ((inx1 < 0) || (inx2 < 0))
			{
				return;
			}
			// The width part runs to the end of the string and so also contains the sort part.
			// Each list ends with a comma, so Split returns more than n entries, and only the
			// first n are parsed.
			var colStr1 = str.Substring(inx1 + 6, inx2 - inx1 - 6);
			var colStr2 = str.Substring(inx2 + 6);
			// A missing sort part gives a one-element array, and so does an empty one, since
			// "".Split gives [""]. Both fail the length test below and leave the list unsorted.
			var sortStr = (0 < inx3) ? str.Substring(inx3 + 5) : null;

			var colums1 = colStr1.Split(',');
			var colums2 = colStr2.Split(',');
			var sort = (null == sortStr) ? new string[1] : sortStr.Split(',');
			if ((colums1.Length < n) || (colums2.Length < n))
			{
				return;
			}

			int[] colum1 = new int[n];
			int[] colum2 = new int[n];
			for (int i = 0; i < n; i++)
			{
				if (!int.TryParse(colums1[i], out colum1[i]))
				{
					return;
				}
				if (!int.TryParse(colums2[i], out colum2[i]))
				{
					return;
				}
			}

			view.Columns.Clear();
			// Rebuilds the displayed order. For each position i, the design-time column whose
			// saved position is i is added. With saved positions 1,2,0, position 0 takes column 2,
			// position 1 takes column 0 and position 2 takes column 1.
			for (int i = 0; i < n; i++)
			{
				var inx = Array.IndexOf(colum1, i);
				if (inx < 0)
				{
					return;
				}
				view.Columns.Add(_vColmn[inx]);
			}

			var colm = view.Columns;
			for (int i = 0; i < n; i++)
			{
				colm[i].Width = colum2[i];
			}

			if (2 != sort.Length)
			{
				return;
			}

			// The tag is matched against the header Tags, and the sort and adorner are restored.
			// The tag is also the property name used for sorting.
			var tag = sort[0];
			var dir = ("0" == sort[1]) ? ListSortDirection.Ascending : ListSortDirection.Descending;
			GridViewColumnHeader target = null;
			foreach (GridViewColumn col in view.Columns)
			{
				var head = col.Header as GridViewColumnHeader;
				var name = head.Tag as string;
				if (tag == name)
				{
					target = head;
					break;
				}
			}
			if (null == target)
			{
				return;
			}
			_CurSortCol = target;
			_CurAdorner = new ControlLibrary.SortAdorner(_CurSortCol, dir);
			AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
			listView.Items.SortDescriptions.Add(new SortDescription(tag, dir));
		}

		//------------------------------ マーカー追加
		private void AddMarker(Location data)
		{
			GMap.NET.PointLatLng point = new GMap.NET.PointLatLng(data.latitude, data.longitude);
			// Each added marker also recentres the map, so after a batch the view shows the last
			// photo added.
			gMap.Position = point;
			var mkr = new GMap.NET.WindowsPresentation.GMapMarker(point);
			// CustomMarker is given the GMap marker and the data. No reference to it is kept here.
			new CustomMarker(this, mkr, data);
			gMap.Markers.Add(mkr);
		}

		//------------------------------ マーカー種別
		private void SetMarker()
		{
			// The Marker setting is seeded with the focused item's type before the dialog opens.
			// After OK, the setting's value is applied to every selected item whose type differs.
			if (listView.SelectedItem != null)
			{
				Location data = listView.SelectedItem as Location;
				Properties.Settings.Default.Marker = data.type;
			}

			MarkerDlg dlg = new MarkerDlg();
			dlg.Owner = this;
			if (dlg.ShowDialog() != true)
			{
				return;
			}
			foreach (var item in listView.SelectedItems)
			{
				var data = item as Location;
				if (data.type != (byte)Properties.Settings.Default.Marker)
				{
					data.type = (byte)Properties.Settings.Default.Marker;
					data.UpdateMarker();
				}
			}
			listView.Items.Refresh();
		}

		//------------------------------ キーハンドラ
		private void MainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys that work without a map position are handled first. A without Ctrl, with any
			// other modifiers, opens the manual add dialog. T passes whether Ctrl is held to
			// App.SendToFile.
			switch (e.Key)
			{
				case Key.A:
					if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						listView.SelectAll();
						e.Handled = true;
						return;
					}
					var dlg = new AddPosition(this);
					if (dlg.ShowDialog() == true)
					{
						gMap.Position = new GMap.NET.PointLatLng(dlg.Latitude, dlg.Longitude);
						var data = new Location(dlg.ImageFile, dlg.Latitude, dlg.Longitude);
						// A manual entry is added only when FileInfo succeeds for the chosen
						// image. Success selects it and flags unsaved changes.
						if (data.FileInfo())
						{
							DataList.Add(data);
							AddMarker(data);
							picBox.Source =  ImageBox(data.path);
							listView.SelectedItem = data;
							listView.ScrollIntoView(listView.SelectedItem);
							UpdateXml = true;
						}
					}
					e.Handled = true;
					return;
				case Key.T:
					App.SendToFile(Keyboard.Modifiers == ModifierKeys.Control, this);
					e.Handled = true;
					return;
				case Key.O:
					if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						OpenXMLData();
						e.Handled = true;
						return;
					}
					break;
				case Key.S:
					if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						SaveXMLData();
						e.Handled = true;
						return;
					}
					break;
				case Key.M:
					SetMarker();
					e.Handled = true;
					return;
			}

			// The remaining keys act on the map or on the data, so they do nothing while the map
			// has no position.
			if (gMap.Position.IsEmpty)
			{
				return;
			}
			switch (e.Key)
			{
				case Key.U:
					// U and D step the zoom by one within the map limits, and
					// gMap_OnMapZoomChanged updates the slider. Ctrl+D clears everything instead,
					// without asking about unsaved changes.
					if ((int)gMap.Zoom < gMap.MaxZoom)
					{
						gMap.Zoom = gMap.Zoom + 1;
					}
					e.Handled = true;
					return;
				case Key.D:
					if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						AllClear();
					}
					else if (gMap.MinZoom < (int)gMap.Zoom)
					{
						gMap.Zoom = gMap.Zoom - 1;
					}
					e.Handled = true;
					return;
				case Key.P:
					// The check box is flipped by code, so the click handler is called directly,
					// which also applies the position-empty check.
					chkHybrid.IsChecked = !chkHybrid.IsChecked;
					chkHybrid_Click(this, new RoutedEventArgs());
					e.Handled = true;
					return;
				// Shift+C copies files, Ctrl+C copies text, and C with any other modifier state
				// puts a captured image of the map on the clipboard.
				case Key.C:
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						Copy2File();
					}
					else if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						Copy2Clipboard();
					}
					else
					{
						Clipboard.SetImage(ControlLibrary.ImageConv.CaptureControl(gMap));
					}
					e.Handled = true;
					return;
				case Key.G:
					OpenGoogleMap();
					e.Handled = true;
					return;
				case Key.V:
				case Key.H:
				case Key.R:
					// V shows hidden markers, H hides visible ones, and R inverts each one. The
					// item's visible flag is kept equal to the marker shape's visibility, so it is
					// saved with the document.
					foreach (var item in listView.SelectedItems)
					{
						var data = item as Location;
						bool bVisible = Visibility.Visible == data.marker.Shape.Visibility;

						if ((Key.V == e.Key) && (!bVisible))
						{
							data.marker.Shape.Visibility = Visibility.Visible;
							data.visible = true;
						}
						else if ((Key.H == e.Key) && (bVisible))
						{
							data.marker.Shape.Visibility = Visibility.Collapsed;
							data.visible = false;
						}
						else if (Key.R == e.Key)
						{
							data.marker.Shape.Visibility =
								bVisible ? Visibility.Collapsed : Visibility.Visible;
							data.visible = !bVisible;
						}
					}
					listView.Items.Refresh();
					e.Handled = true;
					return;
				case Key.Delete:
					CuttingData();
					e.Handled = true;
					return;
			}
		}

		//------------------------------ 項目削除とリスト最初に戻る
		private void AllClear()
		{
			// Resets to an empty, unnamed document without unsaved changes. The folder list and
			// settings stay as they are.
			listView.SelectedItems.Clear();
			DataList.Clear();
			chkHybrid.IsChecked = false;
			picBox.Source = null;
			myDocument = string.Empty;
			UpdateXml = false;
			gMap.Position = GMap.NET.PointLatLng.Empty;
			gMap.Markers.Clear();
		}

		private void gMap_OnMapZoomChanged()
		{
			// Keeps the slider in step with wheel zooming. The slider's handler then sets the same
			// zoom again.
			trackBar1.Value = gMap.Zoom;
		}

		//------------------------------ フォルダー切り替え
		private void cmbFolder_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CheckFolder();
		}

		private void cmbFolder_DropDownClosed(object sender, EventArgs e)
		{
			// The check runs on the dispatcher after a 200 ms delay, so it happens after the close
			// is processed rather than inside the drop-down event.
			this.Dispatcher.InvokeAsync(async () =>
			{
				await System.Threading.Tasks.Task.Delay(200);
				CheckFolder();
			});
		}

		/// <summary>
		/// Does nothing when the combo text is an existing folder. Otherwise it clears the browse
		/// text, without starting another check, and opens the folder dialog. A chosen folder is
		/// put in the list by FolderSelect and shown.
		/// </summary>
		internal void CheckFolder()
		{
			if(Directory.Exists(cmbFolder.Text))
			{
				return;
			}

			if(Properties.Resources.M_BROWS == cmbFolder.Text)
			{
				cmbFolder.SelectionChanged -= new SelectionChangedEventHandler(cmbFolder_SelectionChanged);
				cmbFolder.Text = string.Empty;
				cmbFolder.SelectionChanged += new SelectionChangedEventHandler(cmbFolder_SelectionChanged);
			}

			var path = FolderSelect();
			if( string.Empty == path)
			{
				return;
			}
			cmbFolder.Text = path;
		}

		//------------------------------ フォルダーダイアログ
		private string FolderSelect(bool newFolder=false)
		{
			// newFolder only changes the dialog title, to the output-folder prompt used for batch
			// copies. A chosen folder is added to the history and becomes the new photo folder.
			var dlg = new ControlLibrary.FolderOpenDialog();
			dlg.Title = newFolder? Properties.Resources.M_OUTFOLDER:Properties.Resources.M_FOLDER;
			dlg.SelectedPath = photoFolder;
			if (ControlLibrary.FolderResult.OK != dlg.ShowDialog(this))
			{
				return string.Empty;
			}

			SetFolderList(dlg.SelectedPath);
			photoFolder = dlg.SelectedPath;
			return dlg.SelectedPath;
		}

		//------------------------------ フォルダー選択処理
		private void SetFolderList(string folder)
		{
			// The handler is detached while the selection and text are set by code, so CheckFolder
			// is not triggered. A path not yet in the list, compared without case, is inserted at
			// the top. i equals Count only when no match was found.
			cmbFolder.SelectionChanged -= new SelectionChangedEventHandler(cmbFolder_SelectionChanged);

			int i = 0;
			foreach( var path in FolderList)
			{
				if( path.Path.Equals(folder, StringComparison.OrdinalIgnoreCase))
				{
					cmbFolder.SelectedIndex = i;
					break;
				}
				i++;
			}
			if(i == FolderList.Count)
			{
				FolderList.Insert(0, new FilePath((BitmapImage)FindResource("Folder"), folder));
				cmbFolder.SelectedIndex = 0;
			}
			cmbFolder.Text = folder;
			cmbFolder.SelectionChanged += new SelectionChangedEventHandler(cmbFolder_SelectionChanged);
		}

		//------------------------------ リスト内から廃止
		private void MRUDel_Click(object sender, RoutedEventArgs e)
		{
			if (0 > cmbFolder.SelectedIndex)
			{
				return;
			}
			var path = cmbFolder.SelectedItem as FilePath;
			if (Properties.Resources.M_BROWS != path.Path)
			{
				// The browse entry can never be removed.
				FolderList.RemoveAt(cmbFolder.SelectedIndex);
			}
		}

		//------------------------------ リスト用文字列にマウス
		private void MRUDel_MouseEnter(object sender, MouseEventArgs e)
		{
			// The template's third child holds the path text. Hovering over an entry makes it the
			// combo selection that MRUDel_Click then removes.
			var sp = sender as StackPanel;
			var tb = sp.Children[2] as TextBlock;
			cmbFolder.SelectionChanged -= new SelectionChangedEventHandler(cmbFolder_SelectionChanged);

			int i = 0;
			foreach (var path in FolderList)
			{
				if (path.Path.Equals(tb.Text, StringComparison.OrdinalIgnoreCase))
				{
					cmbFolder.SelectedIndex = i;
					break;
				}
				i++;
			}
			cmbFolder.Text = tb.Text;
			cmbFolder.SelectionChanged += new SelectionChangedEventHandler(cmbFolder_SelectionChanged);
		}

		//------------------------------ リスト内から廃止
		private void cmbFolder_KeyDown(object sender, KeyEventArgs e)
		{
			var combo = sender as ComboBox;
			// Delete only acts while the drop-down is open. It removes the matching history entry,
			// except the browse entry, and clears the text.
			if ((e.Key == Key.Delete) && combo.IsDropDownOpen && (null != combo.SelectedItem))
			{
				cmbFolder.SelectionChanged -= new SelectionChangedEventHandler(cmbFolder_SelectionChanged);
				var path = combo.SelectedItem as FilePath;
				if (Properties.Resources.M_BROWS != path.Path)
				{
					foreach(var data in FolderList)
					{
						if (path.Path.Equals(data.Path, StringComparison.OrdinalIgnoreCase))
						{
							FolderList.Remove(data);
							cmbFolder.Text = string.Empty;
							break;
						}
					}
				}
				cmbFolder.SelectionChanged += new SelectionChangedEventHandler(cmbFolder_SelectionChanged);
				e.Handled = true;
			}
		}

		//------------------------------ 再検索
		private void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			// With a missing or invalid folder, a folder is asked for instead of searching. Ctrl
			// held clears the current data first, so the search replaces the list instead of
			// adding to it.
			if (string.IsNullOrEmpty(cmbFolder.Text) || !Directory.Exists(cmbFolder.Text))
			{
				CheckFolder();
				return;
			}

			SetFolderList(cmbFolder.Text);
			if (Keyboard.Modifiers == ModifierKeys.Control)
			{
				AllClear();
			}
			Search(cmbFolder.Text);
		}

		private void Search(string folder)
		{
			// The enumeration is lazy and recursive. Errors raised while walking folders surface
			// inside UpdateDataList's try block and come back as err.
			var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories);
			if (!UpdateDataList(files, out var err))
			{
				if (string.IsNullOrEmpty(err))
				{
					ControlLibrary.MsgBox.Show(this, Properties.Resources.E_NOTFOUND,
						Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				else
				{
					ControlLibrary.MsgBox.Show(this, err, Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		//------------------------------ ファイルリストからデータ更新
		private bool UpdateDataList(System.Collections.Generic.IEnumerable<string> files, out string error)
		{
			error = string.Empty;
			var cur = Cursor;
			Cursor = Cursors.Wait;
			bool b = false;
			int n = DataList.Count;

			try
			{
				bool u = false;
				int i = 0;
				foreach (var file in files)
				{
					if (isJPEG(file))
					{
						bool bFind = false;
						foreach (var loc in DataList)
						{
							if (loc.path.Equals(file, StringComparison.OrdinalIgnoreCase))
							{
								bFind = true;
								if (!loc.update || !ImageExif.Geometory(file, out double l, out double o))
								{
									break;
								}

								loc.latitude = l;
								loc.longitude = o;
								loc.update = false;
								u = true;
								break;
							}
						}
						if (!bFind)
						{
							if (ImageExif.Geometory(file, out double l, out double o))
							{
								var data = new Location(file, l, o);
								if (data.FileInfo())
								{
									DataList.Add(data);
									AddMarker(data);
								}
							}
						}
					}
					// The title shows a running count of every file examined, JPEG or not, while
					// the search runs.
					Title = string.Format("{0} - {1:#,0}", Properties.Resources.T_SEARCH, ++i);
				}

				// n is the count before the pass, so b means at least one photo was added. Added
				// photos select the last item and flag unsaved changes. Refreshed coordinates
				// alone only redraw the list.
				b = 0 < (DataList.Count - n);
				if (b | u)
				{
					listView.Items.Refresh();
					if (b)
					{
						listView.SelectedIndex = DataList.Count - 1;
						listView.ScrollIntoView(listView.SelectedItem);
						UpdateXml = true;
					}
				}
			}
			catch(Exception e)
			{
				error = e.Message;
			}
			Cursor = cur;

			AdjustColumn();
			listView.Focus();
			TitleUpdate();
			return b;
		}

		//------------------------------ 倍率スライダー
		private void trackBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The handler can fire before gMap exists, and the zoom is not applied while the map
			// has no position.
			if(null== gMap)
			{
				return;
			}
			if( gMap.Position.IsEmpty )
			{
				return;
			}
			var tb = sender as Slider;
			gMap.Zoom = tb.Value;
		}

		#region リストドラッグ＆ドロップ処理
		private void listView_Drop(object sender, DragEventArgs e)
		{
			var files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if (null == files)
			{
				return;
			}
			// A single dropped .xml file is opened as a document. Any other drop goes to
			// UpdateDataList, which uses only the JPEG files.
			if (1 == files.Length)
			{
				if (".xml" == Path.GetExtension(files[0]).ToLower())
				{
					OpenXMLData(files[0]);
					return;
				}
			}
			if(!UpdateDataList(files, out var err))
			{
				if (string.IsNullOrEmpty(err))
				{
					ControlLibrary.MsgBox.Show(this, Properties.Resources.E_NOTFOUND,
						Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				else
				{
					ControlLibrary.MsgBox.Show(this, err, Properties.Resources.T_APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		private void listView_DragEnter(object sender, DragEventArgs e)
		{

			// Accepts only drops in which every file exists and is an .xml or JPEG file, with at
			// most one .xml. Any failing file returns before Effects and Handled are set.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var files = (string[])e.Data.GetData(DataFormats.FileDrop);
				int xml = 0;
				foreach (var file in files)
				{
					if (!System.IO.File.Exists(file))
					{
						return;
					}
					var ext = Path.GetExtension(file).ToLower();
					switch (ext)
					{
						case ".xml":
							xml++;
							break;
						case ".jpg":
						case ".jpeg":
						case ".jfif":
							break;
						default:
							return;
					}
				}
				if(1 < xml)
				{
					return;
				}
				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}
		#endregion

		//------------------------------ データ選択
		private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (0 == listView.SelectedItems.Count)
			{
				return;
			}

			var data = listView.SelectedItem as Location;
			// The map recentres only when the item already has a marker. The picture is always
			// reloaded.
			if (null != data.marker)
			{
				gMap.Position = new GMap.NET.PointLatLng(data.latitude, data.longitude);
			}
			picBox.Source = ImageBox(data.path);
		}

		//------------------------------ 地図マーカータッチ
		public void SelectionChanged(Location data)
		{
			listView.SelectionChanged -= listView_SelectionChanged;
			listView.SelectedItems.Clear();
			listView.SelectedItem = data;
			listView.ScrollIntoView(data);
			listView.Focus();
			listView.SelectionChanged += new SelectionChangedEventHandler(listView_SelectionChanged);
			picBox.Source = ImageBox(data.path);
		}

		//------------------------------ マウスホイールで仮想スクロール無効
		private void listView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if ( ControlLibrary.Libs.LVWheel(sender as ListView, e))
			{
				e.Handled = true;
			}
		}

		//------------------------------ リストのサイズ調整
		private void listView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			AdjustColumn();
		}

		/// <summary>
		/// Gives the column whose header Tag is "memo" whatever width the other columns leave. With
		/// the list 800 wide and the others 500, memo gets 300. When there are more items than
		/// ActualHeight / 24, for example 15 items at height 240, 17 more is taken, giving 283.
		/// Results of 40 or less are not applied.
		/// </summary>
		private void AdjustColumn()
		{
			var view = listView.View as GridView;
			double total = 0;
			GridViewColumn target = null;
			foreach (GridViewColumn col in view.Columns)
			{
				var head = col.Header as GridViewColumnHeader;
				if ("memo" == head.Tag as string)
				{
					target = col;
				}
				else
				{
					total += col.ActualWidth;
				}
			}
			if (null == target)
			{
				return;
			}
			total = GetColumOffset(total);
			if (40 < total)
			{
				target.Width = total;
			}

			double GetColumOffset(double width)
			{
				width = listView.ActualWidth - width;
				if (0 == listView.Items.Count)
				{
					return width;
				}
				if (listView.ActualHeight / 24 < listView.Items.Count)
				{
					return width - 17;
				}
				return width;
			}
		}

		//------------------------------ 該当写真をロード
		public BitmapImage ImageBox(string file)
		{
			// OnLoad reads the whole stream before the using block closes the file, so the file is
			// not held open. Freezing makes the image usable from other threads. Any failure
			// returns the packaged not-found image.
			try
			{
				using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
				{
					var bitmap = new BitmapImage();
					bitmap.BeginInit();
					bitmap.StreamSource = fileStream;
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.EndInit();
					bitmap.Freeze();
					return bitmap;
				}
			}
			catch (Exception)
			{
				return new BitmapImage(new Uri("pack://application:,,,/Resources/not-found.png"));
			}
		}

		//------------------------------ 写真交換（メニュー）
		private void ImageRep_Click(object sender, RoutedEventArgs e)
		{
			var file = ImageSelect();
			if(string.Empty == file)
			{
				return;
			}
			ChangeImage(file);
		}

		public string ImageSelect()
		{
			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				Title = Properties.Resources.M_IMAGE,
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
				Filter = IMG_Filter,
				FilterIndex = 1,
				RestoreDirectory = true
			};
			if (dlg.ShowDialog() != true)
			{
				return string.Empty;
			}
			return dlg.FileName;
		}

		//------------------------------ 写真交換ドロップ
		private void ImageBox_Drop(object sender, DragEventArgs e)
		{
			var files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if (null == files || 1 != files.Length || !DragImage(files[0]))
			{
				return;
			}
			ChangeImage(files[0]);
		}

		public bool CheckImage(string file)
		{
			// Returns true when no listed item already uses the file, comparing without case.
			foreach( var data in DataList)
			{
				if( data.path.Equals(file, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}
			return true;
		}

		private void ChangeImage(string file)
		{
			// Refuses a file already in the list. Otherwise every selected item takes the new file
			// and is flagged as updated, so a later copy writes its coordinates and a later search
			// can replace them from the new file's EXIF.
			if( !CheckImage(file))
			{
				ControlLibrary.MsgBox.Show(this, Properties.Resources.E_SAMEFILE, Properties.Resources.T_APPNAME,
					MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			foreach(var itm in listView.SelectedItems)
			{
				var data = itm as Location;
				data.path = file;
				data.FileInfo();
				data.UpdatePhoto();
				data.update = true;
			}

			UpdateXml = true;
			listView.Items.Refresh();
			picBox.Source = ImageBox(file);
		}

		public bool DragImage(string file)
		{
			// The file must exist and have one of the image extensions also listed in IMG_Filter.
			if (!File.Exists(file))
			{
				return false;
			}
			var ext = Path.GetExtension(file).ToLower();
			switch (ext)
			{
				case ".png":
				case ".bmp":
				case ".gif":
				case ".tif":
				case ".jpg":
				case ".jpeg":
				case ".jfif":
					return true;
			}
			return false;
		}

		private void ImageBox_DragEnter(object sender, DragEventArgs e)
		{
			// Only a single supported image file is accepted. Anything else returns before Effects
			// and Handled are set.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if ( 1 < files.Length)
				{
					return;
				}
				if( !DragImage(files[0]))
				{
					return;
				}
				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}

		//------------------------------ リストソート
		private void SortClick(object sender, RoutedEventArgs e)
		{
			// The header's Tag names the property to sort by. Clicking the current column while it
			// is ascending switches to descending. Every other click sorts ascending. The old
			// adorner and sort are removed first, so only one sort is active at a time. Exceptions
			// are ignored.
			var column = (sender as GridViewColumnHeader);
			var sortBy = column.Tag as string;
			try
			{
				if (null != _CurSortCol)
				{
					AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
					listView.Items.SortDescriptions.Clear();
				}
				var dir = ListSortDirection.Ascending;
				if ((_CurSortCol == column) && (ListSortDirection.Ascending == _CurAdorner.Direction))
				{
					dir = ListSortDirection.Descending;
				}
				_CurSortCol = column;
				_CurAdorner = new ControlLibrary.SortAdorner(_CurSortCol, dir);
				AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
				listView.Items.SortDescriptions.Add(new SortDescription(sortBy, dir));
				listView.Items.Refresh();
			}
			catch
			{
			}
			if( null != listView.SelectedItem)
			{
				listView.ScrollIntoView(listView.SelectedItem);
			}
		}
	}
}
