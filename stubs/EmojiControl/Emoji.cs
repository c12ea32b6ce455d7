// Emoji.Wpf の代替（スタブ）: カラー絵文字は描かず、WPF 標準のコントロールで表示する
using System;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Emoji.Wpf
{
	public class TextBlock : System.Windows.Controls.TextBlock
	{
	}

	public class RichTextBox : System.Windows.Controls.RichTextBox
	{
		/// <summary>
		/// 文書のプレーンテキスト
		/// </summary>
		public string Text
		{
			get { return new TextRange(Document.ContentStart, Document.ContentEnd).Text; }
			set { new TextRange(Document.ContentStart, Document.ContentEnd).Text = value; }
		}
	}

	public class EmojiPickedEventArgs : EventArgs
	{
		public EmojiPickedEventArgs(string emoji)
		{
			Emoji = emoji;
		}

		public string Emoji { get; }
	}

	/// <summary>
	/// 絵文字を選ぶコンボボックス
	/// </summary>
	public class Picker : ComboBox
	{
		public event EventHandler<EmojiPickedEventArgs> Picked;

		public Picker()
		{
			ItemsSource = new string[] { "😀", "😊", "😢", "👍", "🙏", "🎉", "🍺", "🍣", "🚗", "🏠", "🌸", "⭐" };
			SelectionChanged += (s, e) =>
			{
				if(SelectedItem is string emoji)
				{
					// 選んだら元に戻して通知
					SelectedIndex = -1;
					Picked?.Invoke(this, new EmojiPickedEventArgs(emoji));
				}
			};
		}
	}
}
