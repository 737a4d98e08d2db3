// Stand-in for Xamarin.Forms (not the real library): pages, navigation, the application and the
// platform services (Device, alerts, commands, messaging, dependency service).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
    }

    /// <summary>A page's Navigation: the NavigationPage the page stands in at the time of the call.</summary>
    sealed class NavigationProxy : INavigation
    {
        readonly Page page;
        public NavigationProxy(Page page) { this.page = page; }

        NavigationPage Host
        {
            get
            {
                for (Element e = page; e != null; e = e.Parent)
                    if (e is NavigationPage navigationPage)
                        return navigationPage;
                return Application.Current?.MainPage as NavigationPage;
            }
        }

        public IReadOnlyList<Page> NavigationStack => Host.NavigationStack;
        public Task PushAsync(Page page) => Host.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Host.PushAsync(page, animated);
        public Task<Page> PopAsync() => Host.PopAsync();
        public Task<Page> PopAsync(bool animated) => Host.PopAsync(animated);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page));

        public Page() { Navigation = new NavigationProxy(this); }

        public INavigation Navigation { get; protected set; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public string Title { get; set; }
        public string BackgroundImage { get; set; }
        public FileImageSource Icon { get; set; }

        public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await Alert.Show(title, message, accept, cancel) == accept;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public virtual void SendAppearing() => OnAppearing();
        public virtual void SendDisappearing() => OnDisappearing();

        /// <summary>The device's back button: true when the page handled it.</summary>
        public virtual bool SendBackButtonPressed() => OnBackButtonPressed();
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;
        public View Content { get => content; set { content = value; if (value != null) value.Parent = this; } }
        public override IEnumerable<Element> LogicalChildren => new Element[] { Content };
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            root.Parent = this;
            stack.Add(root);
        }

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public IReadOnlyList<Page> NavigationStack { get { lock (stack) return stack.ToList(); } }
        public Page CurrentPage { get { lock (stack) return stack[stack.Count - 1]; } }

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and no transition plays; the disappearing and appearing
        /// calls run at once. Xamarin.Forms animates the push when the flag is true.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var previous = CurrentPage;
            page.Parent = this;
            lock (stack) stack.Add(page);
            previous.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            Page popped;
            lock (stack)
            {
                if (stack.Count < 2)
                    return Task.FromResult<Page>(null);
                popped = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }
            popped.SendDisappearing();
            CurrentPage.SendAppearing();
            return Task.FromResult(popped);
        }

        public override void SendAppearing() => CurrentPage.SendAppearing();
        public override void SendDisappearing() => CurrentPage.SendDisappearing();

        /// <summary>The current page handles back first, else the page is popped.</summary>
        public override bool SendBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
                return true;
            return PopAsync().Result != null;
        }
    }

    public class Application : Element
    {
        readonly ConcurrentDictionary<string, object> properties;

        public Application()
        {
            Current = this;
            properties = new ConcurrentDictionary<string, object>();
            if (File.Exists(PropertiesFile))
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PropertiesFile)))
                    properties[pair.Key] = pair.Value;
        }

        public static Application Current { get; set; }

        Page mainPage;
        public Page MainPage
        {
            get { return mainPage; }
            set { mainPage = value; value.Parent = this; value.SendAppearing(); }
        }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>Kept between runs: saved by SavePropertiesAsync, read back by the next Application.</summary>
        public IDictionary<string, object> Properties => properties;

        /// <summary>The file the properties are kept in: the app's folder of the user's data folder.</summary>
        string PropertiesFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            GetType().Assembly.GetName().Name, "properties.json");

        public Task SavePropertiesAsync()
        {
            // Values are saved as their ToString text, so after the next start each one comes back
            // as a string. Xamarin.Forms instead keeps the types of primitive values between runs.
            var snapshot = properties.ToDictionary(p => p.Key, p => p.Value?.ToString());
            lock (properties)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PropertiesFile));
                File.WriteAllText(PropertiesFile + ".new", JsonSerializer.Serialize(snapshot));
                File.Move(PropertiesFile + ".new", PropertiesFile, true);
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// An alert shown by DisplayAlert, waiting for whoever plays the device (the head's screen or a test)
    /// to answer it with one of its buttons.
    /// </summary>
    public sealed class Alert
    {
        static readonly List<Alert> pending = new List<Alert>();
        readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>();

        Alert(string title, string message, string[] buttons) { Title = title; Message = message; Buttons = buttons; }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>The alert on screen now, or null.</summary>
        public static Alert Pending { get { lock (pending) return pending.FirstOrDefault(); } }

        public void Answer(string button)
        {
            lock (pending) pending.Remove(this);
            answer.TrySetResult(button);
        }

        internal static Task<string> Show(string title, string message, params string[] buttons)
        {
            var alert = new Alert(title, message, buttons);
            lock (pending) pending.Add(alert);
            return alert.answer.Task;
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>Set by the platform head.</summary>
        public static string RuntimePlatform { get; set; }

        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
            => RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android : WinPhone;

        /// <summary>No UI thread here: the action runs at once.</summary>
        public static void BeginInvokeOnMainThread(Action action) => action();

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        /// <summary>
        /// These sizes are the same on every platform and targetElementType is ignored. In
        /// Xamarin.Forms, the running platform supplies the named sizes.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action execute) : this(o => execute()) { }
        /// <summary>
        /// A null execute action is accepted here and only fails when Execute runs. Xamarin.Forms'
        /// Command throws ArgumentNullException in the constructor.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute = null) { this.execute = execute; this.canExecute = canExecute; }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute((T)o)) { }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public object Subscriber; public string Message; public Type Sender; public Type Args; public Action<object, object> Callback;
        }

        /// <summary>
        /// Subscribers are held by strong references here, so each one stays reachable while it is
        /// subscribed. Xamarin.Forms' MessagingCenter holds subscribers weakly.
        /// </summary>
        static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) where TSender : class
        {
            lock (subscriptions)
                subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, Sender = typeof(TSender), Args = typeof(TArgs), Callback = (s, a) => callback((TSender)s, (TArgs)a) });
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == typeof(TSender) && s.Args == typeof(TArgs));
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            List<Subscription> matching;
            lock (subscriptions)
                matching = subscriptions.Where(s => s.Message == message && s.Sender.IsInstanceOfType(sender) && s.Args == typeof(TArgs)).ToList();
            foreach (var s in matching)
                s.Callback(sender, args);
        }
    }

    public static class DependencyService
    {
        static readonly ConcurrentDictionary<Type, Lazy<object>> services = new ConcurrentDictionary<Type, Lazy<object>>();

        public static void Register<TInterface, TImplementation>() where TImplementation : class, TInterface, new()
            => services[typeof(TInterface)] = new Lazy<object>(() => new TImplementation());

        public static T Get<T>() where T : class => services.TryGetValue(typeof(T), out var s) ? (T)s.Value : null;
    }
}

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }
}
