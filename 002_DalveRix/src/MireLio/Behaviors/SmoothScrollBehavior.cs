/*
 * Replaces a ScrollViewer's default mouse-wheel step with an eased animation toward a computed
 * offset. Setting IsEnabled hooks PreviewMouseWheel, and each wheel event computes a clamped
 * target offset. That target is animated on the private AnimatedVerticalOffset attached property,
 * whose change callback passes every animated value to ScrollToVerticalOffset. IsAnimating marks a
 * running animation so that a new wheel event starts from the animated position. The animation's
 * Completed handler removes the animation and clears the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MireLio.Behaviors {
	/// <summary>
	/// Smooths WPF ScrollViewer mouse-wheel scrolling.
	/// Attach with: behaviors:SmoothScrollBehavior.IsEnabled="True"
	/// </summary>
	public static class SmoothScrollBehavior {
		private const double PixelsPerWheelNotch = 90;
		private static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(220);

		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.RegisterAttached(
				"IsEnabled",
				typeof(bool),
				typeof(SmoothScrollBehavior),
				new PropertyMetadata(false, onIsEnabledChanged));

		/// <summary>
		/// VerticalOffset on ScrollViewer is read-only, so this property serves as the animation
		/// target and its change callback does the actual scrolling.
		/// </summary>
		private static readonly DependencyProperty AnimatedVerticalOffsetProperty =
			DependencyProperty.RegisterAttached(
				"AnimatedVerticalOffset",
				typeof(double),
				typeof(SmoothScrollBehavior),
				new PropertyMetadata(0.0, onAnimatedVerticalOffsetChanged));

		/// <summary>
		/// True from the start of an animation until its Completed handler runs, and read at the
		/// start of every wheel event.
		/// </summary>
		private static readonly DependencyProperty IsAnimatingProperty =
			DependencyProperty.RegisterAttached(
				"IsAnimating",
				typeof(bool),
				typeof(SmoothScrollBehavior),
				new PropertyMetadata(false));

		public static bool GetIsEnabled(DependencyObject obj) {
			return (bool)obj.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(DependencyObject obj, bool value) {
			obj.SetValue(IsEnabledProperty, value);
		}

		private static void onIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (!(d is ScrollViewer scrollViewer)) {
				return;
			}

			// Detaching first means a repeated true never attaches the handler twice, and false
			// leaves it detached.
			scrollViewer.PreviewMouseWheel -= onPreviewMouseWheel;

			if ((bool)e.NewValue) {
				scrollViewer.PreviewMouseWheel += onPreviewMouseWheel;
			}
		}

		private static void onAnimatedVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is ScrollViewer scrollViewer) {
				scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
			}
		}

		private static void onPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			var scrollViewer = (ScrollViewer)sender;

			double currentOffset = (bool)scrollViewer.GetValue(IsAnimatingProperty)
				? (double)scrollViewer.GetValue(AnimatedVerticalOffsetProperty)
				: scrollViewer.VerticalOffset;

			// A standard notch reports 120, and integer division turns a partial delta such as 60
			// into 0 notches. Zero notches produce no movement, so the event falls through to the
			// default handling. Example: a delta of -240 gives -2 notches, which moves the target
			// 180 pixels down.
			int wheelNotches = e.Delta / 120;
			double targetOffset = clamp(currentOffset - (wheelNotches * PixelsPerWheelNotch), 0, scrollViewer.ScrollableHeight);

			// At the top or bottom edge the clamped target equals the current offset, so the event
			// is left unhandled and no animation starts.
			if (Math.Abs(targetOffset - currentOffset) < 0.1) {
				return;
			}

			e.Handled = true;

			var animation = new DoubleAnimation {
				From = scrollViewer.VerticalOffset,
				To = targetOffset,
				Duration = AnimationDuration,
				EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
			};

			scrollViewer.SetValue(IsAnimatingProperty, true);

			// Removing the animation makes the property's base value effective again, so the base
			// is then set to the target to keep the property and the scroll position there.
			animation.Completed += (s, args) => {
				scrollViewer.BeginAnimation(AnimatedVerticalOffsetProperty, null);
				scrollViewer.SetValue(AnimatedVerticalOffsetProperty, targetOffset);
				scrollViewer.SetValue(IsAnimatingProperty, false);
			};

			// SnapshotAndReplace replaces any animation already running on the property.
			scrollViewer.BeginAnimation(
				AnimatedVerticalOffsetProperty,
				animation,
				HandoffBehavior.SnapshotAndReplace);
		}

		/// <summary>
		/// Returns min when the range is empty, that is when max is below min.
		/// </summary>
		private static double clamp(double value, double min, double max) {
			if (max < min) {
				return min;
			}

			if (value < min) {
				return min;
			}

			if (value > max) {
				return max;
			}

			return value;
		}
	}
}
