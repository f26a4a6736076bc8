// Stand-in for Silverlight's XAML parser behind Application.LoadComponent: reads a component's embedded XAML
// onto it: elements, attributes converted to the property's type, events hooked to the root's methods,
// x:Name, property elements, content, {StaticResource} and {Binding Path[, Mode=TwoWay][, Source=...]}
// from the inherited DataContext, following INotifyPropertyChanged.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
	internal class XamlLoader
	{
		internal const string X = "http://schemas.microsoft.com/winfx/2006/xaml";

		readonly object root;
		readonly Dictionary<string, object> names = new Dictionary<string, object>();
		readonly Dictionary<object, object> parents = new Dictionary<object, object>();
		readonly List<Action> bindings = new List<Action>();

		XamlLoader(object root)
		{
			this.root = root;
		}

		internal static void Load(object component, Uri resourceLocator)
		{
			var uri = resourceLocator.OriginalString;
			var loader = new XamlLoader(component);
			loader.Fill(component, Read(component.GetType().Assembly, uri.Substring(uri.IndexOf(";component/") + 11)));
			foreach (var bind in loader.bindings) bind();
			if (component is FrameworkElement) ((FrameworkElement)component).NameScope = loader.names;
		}

		internal static XElement Read(Assembly assembly, string name)
		{
			using (var stream = assembly.GetManifestResourceStream(name)) return XElement.Load(stream);
		}

		void Fill(object obj, XElement element)
		{
			foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
			{
				var property = obj.GetType().GetProperty(attribute.Name.LocalName);
				if (property != null)
				{
					Set(obj, property, attribute.Value);
					continue;
				}
				var e = obj.GetType().GetEvent(attribute.Name.LocalName);
				var handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				e.AddEventHandler(obj, Delegate.CreateDelegate(e.EventHandlerType, root, handler));
			}
			var name = (string)element.Attribute(XName.Get("Name", X));
			if (name != null)
			{
				names[name] = obj;
				((FrameworkElement)obj).Name = name;
			}
			foreach (var child in element.Elements())
			{
				var dot = child.Name.LocalName.IndexOf('.');
				if (dot < 0)
				{
					var content = obj.GetType().GetProperty("Children") ?? obj.GetType().GetProperty("Actions") ?? obj.GetType().GetProperty("Content");
					Add(obj, content, content.GetValue(obj), child);
					continue;
				}
				// a property element, or an attached one such as Interaction.Triggers
				var property = obj.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
				var value = property != null ? property.GetValue(obj) : Resolve(child.Name.Namespace, child.Name.LocalName.Remove(dot))
					.GetMethod("Get" + child.Name.LocalName.Substring(dot + 1)).Invoke(null, new[] { obj });
				foreach (var item in child.Elements()) Add(obj, property, value, item);
			}
		}

		void Add(object obj, PropertyInfo property, object value, XElement item)
		{
			var built = Activator.CreateInstance(Resolve(item.Name.Namespace, item.Name.LocalName));
			parents[built] = obj;
			Fill(built, item);
			if (value is IDictionary) ((IDictionary)value).Add((string)item.Attribute(XName.Get("Key", X)), built);
			else if (value is IList) ((IList)value).Add(built);
			else property.SetValue(obj, built);
		}

		/// <summary>
		/// Outside a clr-namespace, an element is looked for only in System.Windows.Controls of
		/// this assembly, unlike Silverlight, whose default XAML namespace also covers
		/// System.Windows, System.Windows.Media and more; a name found nowhere gives a null type.
		/// </summary>
		static Type Resolve(XNamespace xmlns, string name)
		{
			if (!xmlns.NamespaceName.StartsWith("clr-namespace:"))
				return typeof(XamlLoader).Assembly.GetType("System.Windows.Controls." + name);
			var clr = xmlns.NamespaceName.Substring(14).Split(";assembly=");
			var fullName = clr[0] + "." + name;
			return (clr.Length > 1 ? Type.GetType(fullName + ", " + clr[1]) : null)
				?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).First(t => t != null);
		}

		void Set(object obj, PropertyInfo property, string text)
		{
			if (!text.StartsWith("{Binding"))
			{
				property.SetValue(obj, Value(text, property.PropertyType));
				return;
			}
			string path = null;
			object source = null;
			var twoWay = false;
			foreach (var part in text.Substring(8, text.Length - 9).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
			{
				var pair = part.Split('=', 2);
				if (pair.Length == 1 || pair[0] == "Path") path = pair[pair.Length - 1];
				else if (pair[0] == "Mode") twoWay = pair[1] == "TwoWay";
				else if (pair[0] == "Source") source = Value(pair[1], typeof(object));
			}
			bindings.Add(() => Bind(obj, property, path, twoWay, source ?? DataContext(obj)));
		}

		static object Value(string text, Type type)
		{
			if (text.StartsWith("{StaticResource ")) return Application.Current.Resources[text.Substring(16, text.Length - 17)];
			if (type == typeof(string) || type == typeof(object)) return text;
			return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		// The DataContext that the element inherits from itself or the nearest element above it
		object DataContext(object obj)
		{
			while (obj != null && !(obj is FrameworkElement && ((FrameworkElement)obj).DataContext != null))
				parents.TryGetValue(obj, out obj);
			return obj == null ? null : ((FrameworkElement)obj).DataContext;
		}

		/// <summary>
		/// Unlike Silverlight's Binding, the path is one property name with no dots, and the source
		/// is fixed once loading ends, so a DataContext set later is not followed. TwoWay writes
		/// back on the target's &lt;Property&gt;Changed event rather than through the dependency
		/// property, and with no source the binding is dropped.
		/// </summary>
		static void Bind(object target, PropertyInfo property, string path, bool twoWay, object source)
		{
			if (source == null) return;
			var from = source.GetType().GetProperty(path);
			Action pull = () => property.SetValue(target, from.GetValue(source));
			pull();
			var notifying = source as INotifyPropertyChanged;
			if (notifying != null) notifying.PropertyChanged += (s, e) => { if (e.PropertyName == path) pull(); };
			if (twoWay) target.GetType().GetEvent(property.Name + "Changed").AddEventHandler(target, new EventHandler((s, e) => from.SetValue(source, property.GetValue(target))));
		}
	}
}
