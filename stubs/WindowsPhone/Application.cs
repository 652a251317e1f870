// Stands in for System.Windows of Windows Phone: the running app with its XAML loader, the base
// elements and the message box, which prints what it shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        internal static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Builds the component, the root element, from the XAML embedded in its assembly under the
        /// path after ";component/".
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            XElement root = ReadXaml(component.GetType().Assembly, path.Substring(path.IndexOf(";component/") + 11));
            FrameworkElement page = (FrameworkElement)component;
            page.NameScope = new Dictionary<string, object>();
            Build(root, page, page);
        }

        internal static XElement ReadXaml(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return XElement.Load(stream);
            }
        }

        // Sets x:Name, event handlers of the page and string properties; skips other attributes
        // and property elements.
        private static object Build(XElement element, object target, FrameworkElement page)
        {
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                EventInfo handler = target.GetType().GetEvent(attribute.Name.LocalName);
                PropertyInfo property = target.GetType().GetProperty(attribute.Name.LocalName);
                if (attribute.Name == Xaml + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                    page.NameScope[attribute.Value] = target;
                }
                else if (attribute.Name.Namespace != XNamespace.None)
                    continue;
                else if (handler != null)
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, page, attribute.Value));
                else if (property != null && property.PropertyType.IsAssignableFrom(typeof(string)))
                    property.SetValue(target, attribute.Value);
            }
            foreach (XElement child in element.Elements().Where(e => !e.Name.LocalName.Contains('.')))
            {
                object item = Build(child, Activator.CreateInstance(TypeOf(child.Name)), page);
                if (target is Panel panel)
                    panel.Children.Add((UIElement)item);
                else
                    ((ContentControl)target).Content = item;
            }
            return target;
        }

        private static Type TypeOf(XName name)
        {
            string space = name.Namespace == Presentation ? "System.Windows.Controls"
                : name.NamespaceName.Split(';')[0].Substring("clr-namespace:".Length);
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(space + "." + name.LocalName)).First(t => t != null);
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event EventHandler Exit;

        // Host side: what the phone raises when the app crashes or ends.
        public void RaiseUnhandledException(Exception exception)
        {
            UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs(exception));
        }

        public void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Carries no Handled flag, unlike Silverlight's, so a handler here cannot mark the exception
    /// handled.
    /// </summary>
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum TextWrapping { NoWrap, Wrap }

    public static class MessageBox
    {
        /// <summary>
        /// Prints the text and returns nothing; Silverlight shows a modal box and returns a
        /// MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Console.WriteLine("[message box] " + messageBoxText);
        }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement
    {
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonDown;
        public event EventHandler<Input.MouseEventArgs> MouseMove;
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonUp;

        // Host side: one finger stroke, down at the first point, moving through the rest, up at the last.
        public void RaiseStroke(params Point[] points)
        {
            MouseLeftButtonDown?.Invoke(this, new Input.MouseButtonEventArgs(points[0]));
            foreach (Point point in points.Skip(1))
                MouseMove?.Invoke(this, new Input.MouseEventArgs(point));
            MouseLeftButtonUp?.Invoke(this, new Input.MouseButtonEventArgs(points[points.Length - 1]));
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found;
            // Only a page built by LoadComponent has a name table; for other elements this throws,
            // where Silverlight's FindName returns null.
            NameScope.TryGetValue(name, out found);
            return found;
        }

        // Host side: the page is shown.
        public void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }
}
