// Stand-in for Silverlight for Windows Phone's controls, brushes and visual tree (System.Windows.Controls,
// System.Windows.Media) and the Blend SDK's triggers (System.Windows.Interactivity), as TapLock's XAML uses them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
	public class Control : FrameworkElement
	{
	}

	public class ContentControl : Control
	{
		public object Content { get; set; }
	}

	public class Button : ContentControl
	{
		public ICommand Command { get; set; }
		public object CommandParameter { get; set; }
		public event RoutedEventHandler Click;

		// The user taps the button
		public void OnClick()
		{
			if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
			if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
		}
	}

	public class TextBlock : FrameworkElement
	{
		public string Text { get; set; }
	}

	public class Slider : Control
	{
		double value;

		public double Minimum { get; set; }
		public double Maximum { get; set; }
		public event EventHandler ValueChanged;

		/// <summary>
		/// ValueChanged is a plain EventHandler here, where Silverlight's Slider passes
		/// RoutedPropertyChangedEventArgs with the old and new value; Minimum and Maximum start at
		/// 0, so a Value set before Maximum is clamped to 0.
		/// </summary>
		public double Value
		{
			get { return value; }
			set
			{
				var moved = Math.Max(Minimum, Math.Min(Maximum, value));
				if (moved == this.value) return;
				this.value = moved;
				if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
			}
		}
	}

	public class Panel : FrameworkElement
	{
		public List<UIElement> Children { get; } = new List<UIElement>();
		public Brush Background { get; set; }
	}

	public class Grid : Panel
	{
	}

	public class StackPanel : Panel
	{
	}

	public class UserControl : Control
	{
		public UIElement Content { get; set; }
	}

	public class Page : UserControl
	{
		public NavigationService NavigationService { get; internal set; }

		protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
		{
		}

		protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
		{
		}
	}
}

namespace System.Windows.Media
{
	public struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			return new Color { A = a, R = r, G = g, B = b };
		}

		public override string ToString()
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}

	public static class Colors
	{
		public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
	}

	public abstract class Brush : DependencyObject
	{
	}

	public class SolidColorBrush : Brush
	{
		public SolidColorBrush(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}

	public static class VisualTreeHelper
	{
		public static int GetChildrenCount(DependencyObject reference)
		{
			return Children(reference).Count;
		}

		public static DependencyObject GetChild(DependencyObject reference, int childIndex)
		{
			return Children(reference)[childIndex];
		}

		static IList<UIElement> Children(DependencyObject reference)
		{
			var panel = reference as Controls.Panel;
			var content = reference is Controls.UserControl ? ((Controls.UserControl)reference).Content : (reference as Controls.ContentControl)?.Content as UIElement;
			return panel != null ? panel.Children : content != null ? new[] { content } : new UIElement[0];
		}
	}
}

namespace System.Windows.Interactivity
{
	public static class Interaction
	{
		static readonly ConditionalWeakTable<DependencyObject, TriggerCollection> triggers = new ConditionalWeakTable<DependencyObject, TriggerCollection>();

		public static TriggerCollection GetTriggers(DependencyObject obj)
		{
			return triggers.GetValue(obj, owner => new TriggerCollection(owner));
		}
	}

	public class TriggerCollection : Collection<EventTrigger>
	{
		readonly DependencyObject owner;

		internal TriggerCollection(DependencyObject owner)
		{
			this.owner = owner;
		}

		protected override void InsertItem(int index, EventTrigger item)
		{
			base.InsertItem(index, item);
			item.Attach(owner);
		}
	}

	// Invokes its actions each time the named event of the element it is attached to is raised
	public class EventTrigger : DependencyObject
	{
		public string EventName { get; set; }
		public List<TriggerAction> Actions { get; } = new List<TriggerAction>();

		/// <summary>
		/// The event is looked up once, when the trigger is inserted into a TriggerCollection, so
		/// EventName must already be set; Blend's EventTrigger defaults EventName to Loaded and
		/// rehooks when it changes, and this one does neither.
		/// </summary>
		internal void Attach(DependencyObject source)
		{
			var e = source.GetType().GetEvent(EventName);
			var fire = GetType().GetMethod("Fire", BindingFlags.Instance | BindingFlags.NonPublic);
			e.AddEventHandler(source, Delegate.CreateDelegate(e.EventHandlerType, this, fire));
		}

		void Fire(object sender, EventArgs e)
		{
			foreach (var action in Actions) action.Invoke(e);
		}
	}

	public abstract class TriggerAction : DependencyObject
	{
		protected internal abstract void Invoke(object parameter);
	}
}
