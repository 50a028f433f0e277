/*
 * Derives display values for one chat message from its isUser flag and id. The computed properties
 * are read fresh each time and never raise change events. Only rating is mutable, and setting it
 * notifies the two icon properties so bound icons switch between filled and outline.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using MireLio.Util.AiChat;
using MaterialDesignThemes.Wpf;

namespace DalveRix.UserControls.StudyCoach {
	/// <summary>
	/// Presentation wrapper for one turn of the study coach conversation. The user's questions are
	/// right-aligned on the brand tint while the coach's replies are left-aligned on the standard surface.
	/// </summary>
	public class AiMessageRow : INotifyPropertyChanged {

		public AiMessage message { get; }
		private string _rating;

		public AiMessageRow(AiMessage message) {
			this.message = message;
		}

		public string author { get { return message.isUser ? "You" : "Alice"; } }
		public HorizontalAlignment alignment { get { return message.isUser ? HorizontalAlignment.Right : HorizontalAlignment.Left; } }
		/// <summary>
		/// Looked up in application resources on every read; the result is null if the key is not
		/// found.
		/// </summary>
		public Brush background { get { return (Brush) Application.Current.TryFindResource(message.isUser ? "SubtleBrandSurfaceBrush" : "RaisedSurfaceBrush"); } }
		public Thickness borderThickness { get { return message.isUser ? new Thickness(0) : new Thickness(1); } }
		/// <summary>
		/// Only coach messages whose id is all digits can be rated. A null id becomes "", which
		/// fails the pattern. For example, "42" passes and "42a" does not.
		/// </summary>
		public bool canRate { get { return !message.isUser && Regex.IsMatch(message.id ?? "", @"^\d+$"); } }
		/// <summary>
		/// The setter raises notifications only for the two icon properties, not for rating itself.
		/// </summary>
		public string rating { get { return _rating; } set { _rating = value; notify("helpfulIcon"); notify("notHelpfulIcon"); } }
		public PackIconKind helpfulIcon { get { return rating == "helpful" ? PackIconKind.ThumbUp : PackIconKind.ThumbUpOutline; } }
		public PackIconKind notHelpfulIcon { get { return rating == "not_helpful" ? PackIconKind.ThumbDown : PackIconKind.ThumbDownOutline; } }

		public event PropertyChangedEventHandler PropertyChanged;
		private void notify(string n) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n)); }
	}
}
