using System.Windows;

namespace C1.WPF.Core
{
	/// <summary>
	/// Includes basic information about drag.
	/// </summary>
	public abstract class C1DragEventArgs : C1InputEventArgs
	{
		/// <summary>
		/// Passes the helper's attached element to the base class, so every drag event is tied to
		/// that element.
		/// </summary>
		internal C1DragEventArgs(C1DragHelper dragHelper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType) : base(dragHelper._element, originalArgs, pointerType)
		{
			DragHelper = dragHelper;
		}

		/// <summary>
		/// Kept so the event args can act back on the running drag, as Complete does.
		/// </summary>
		internal C1DragHelper DragHelper { get; private set; }
	}

	/// <summary>
	/// Includes basic information about drag preview.
	/// </summary>
	public class C1DragPreviewEventArgs : C1DragEventArgs
	{
		/// <summary>
		/// Carries the helper's current settings. Handlers may change these settable values or set
		/// Cancel.
		/// </summary>
		internal C1DragPreviewEventArgs(C1DragHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, C1DragHelperMode mode, bool captureElementOnPointerPressed, double initialThreshold, bool startByHolding, Point originalTouch) :
			base(helper, originalArgs, pointerType)
		{
			Mode = mode;
			CaptureElementOnPointerPressed = captureElementOnPointerPressed;
			InitialThreshold = initialThreshold;
			StartByHolding = startByHolding;
			Origin = originalTouch;
		}

		/// <summary>
		/// Defines whether process dragging by holding. If initial point will move after <see cref="InitialThreshold"/> value reached, dragging will cancel with waiting for pointer up. 
		/// </summary>
		public bool StartByHolding { get; set; }

		/// <summary>
		/// Defines dragging supported modes.
		/// </summary>
		public C1DragHelperMode Mode { get; set; }

		/// <summary>
		/// Defines whether all events will raise by attached <see cref="UIElement"/>.
		/// </summary>
		public bool CaptureElementOnPointerPressed { get; set; }

		/// <summary>
		/// A vertical or horizontal distance from start point. Drag will not start until distance reached.
		/// </summary>
		public double InitialThreshold { get; set; }

		/// <summary>
		/// Cancel process.
		/// </summary>
		public bool Cancel { get; set; }

		/// <summary>
		/// Get-only and set once from the pressed point given to the constructor, so handlers can
		/// read it but not replace it.
		/// </summary>
		public Point Origin { get; }
	}

	/// <summary>
	/// Includes basic information about drag start.
	/// </summary>
	public class C1DragStartedEventArgs : C1DragEventArgs
	{
		internal C1DragStartedEventArgs(C1DragHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, Point origin, C1DragDirection direction) : base(helper, originalArgs, pointerType)
		{
			Origin = origin;
			Direction = direction;
		}

		/// <summary>
		/// Drag operation start point.
		/// </summary>
		public Point Origin { get; private set; }

		/// <summary>
		/// Internal, so handlers see where the drag started but not its direction.
		/// </summary>
		internal C1DragDirection Direction { get; private set; }
	}

	/// <summary>
	/// Includes basic information about drag process.
	/// </summary>
	public class C1DragDeltaEventArgs : C1DragEventArgs
	{
		/// <summary>
		/// All values are fixed when the args are built and are read-only to handlers.
		/// </summary>
		internal C1DragDeltaEventArgs(C1DragHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, Point deltaTranslation, Point cumulativeTranslation, bool isInertial, Point velocities) : base(helper, originalArgs, pointerType)
		{
			DeltaTranslation = deltaTranslation;
			CumulativeTranslation = cumulativeTranslation;
			IsInertial = isInertial;
			Velocities = velocities;
		}

		/// <summary>
		/// A vertical or horizontal movement amount.
		/// </summary>
		public Point DeltaTranslation { get; private set; }

		/// <summary>
		/// Movement cumulative amount.
		/// </summary>
		public Point CumulativeTranslation { get; private set; }

		/// <summary>
		/// Defines whether inertial mode enabled on drag start and expected to raise as event. Also, such defined during process.
		/// </summary>
		public bool IsInertial { get; private set; }

		/// <summary>
		/// Current state velocity of drag;
		/// </summary>
		public Point Velocities { get; private set; }

		/// <summary>
		/// Completes a drag gesture.
		/// </summary>
		public void Complete()
		{
			// Forwards to the helper, so a handler can end the gesture from inside a delta event.
			DragHelper.Complete();
		}
	}

	/// <summary>
	/// Includes basic information about inertial mode start.
	/// </summary>
	public class C1DragInertiaStartedEventArgs : C1DragEventArgs
	{
		/// <summary>
		/// Only DesiredDeceleration is settable. A handler can change how fast the glide slows, but
		/// not the velocity it starts with.
		/// </summary>
		internal C1DragInertiaStartedEventArgs(C1DragHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, Point finalVelocity, double desiredDeceleration) : base(helper, originalArgs, pointerType)
		{
			Velocity = finalVelocity;
			DesiredDeceleration = desiredDeceleration;
		}

		/// <summary>
		/// Velocity of end of the drag process.
		/// </summary>
		public Point Velocity { get; private set; }

		/// <summary>
		/// Deceleration value.
		/// </summary>
		public double DesiredDeceleration { get; set; }
	}

	/// <summary>
	/// Includes basic information about drag completion.
	/// </summary>
	public class C1DragCompletedEventArgs : C1DragEventArgs
	{
		/// <summary>
		/// Setters are internal, so handlers can only read the result.
		/// </summary>
		internal C1DragCompletedEventArgs(C1DragHelper helper, RoutedEventArgs originalArgs, C1PointerDeviceType pointerType, Point cumulativeTranslation, bool cancelled) : base(helper, originalArgs, pointerType)
		{
			Cancelled = cancelled;
			CumulativeTranslation = cumulativeTranslation;
		}

		/// <summary>
		/// Movement cumulative amount.
		/// </summary>
		public Point CumulativeTranslation { get; internal set; }

		/// <summary>
		/// Defines whether was drag process explicitly cancelled.
		/// </summary>
		public bool Cancelled { get; internal set; }
	}
}
