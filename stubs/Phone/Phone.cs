// Stand-in for the phone and the app's Android head, which can't be built or run here. It does the host's part and
// no more: Xamarin.Forms' platform services with a main-thread loop, the ISQLite connection, the version plug-in, and,
// as the renderer, platform-enabled pages, alerts answered from the input, and a text screen that takes taps and typing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiviVio;
using Plugin.LatestVersion;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone : IPlatformServices, ISystemResourcesProvider, ISQLite, IDisposable
    {
        const int RowsShown = 20;
        readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        readonly ConcurrentQueue<AlertArguments> alerts = new ConcurrentQueue<AlertArguments>();
        readonly HashSet<Cell> appeared = new HashSet<Cell>();
        readonly MainThreadContext context;
        readonly string dataFolder;
        SQLiteConnection connection;
        Thread mainThread;
        StringWriter screen;
        InputView focused;
        int pending;

        public TextReader Input { get; set; }
        public TextWriter Output { get; set; }

        public Phone(string dataFolder, TextReader input, TextWriter output)
        {
            this.dataFolder = dataFolder;
            Input = input;
            Output = output;
            context = new MainThreadContext(this);
        }

        /// <summary>Sets up the platform and starts the app, as the Android head's LoadApplication does.</summary>
        public string Start()
        {
            Directory.CreateDirectory(dataFolder);
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<ISQLite>(this);
            DependencyService.RegisterSingleton<ILatestVersion>(CrossLatestVersion.Current);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, alert) => alerts.Enqueue(alert));
            return Run(() => new App());
        }

        /// <summary>Runs one typed command, then the app's work, and shows the screen.</summary>
        public string Command(string line)
        {
            return Run(() =>
            {
                var words = line.Trim().Split(' ', 2);
                var rest = words.Length > 1 ? words[1].Trim() : "";
                var typed = rest.Split(' ', 2);
                switch (words[0])
                {
                    case "tap": Tap(rest); break;
                    case "type": var entry = Find<InputView>(typed[0]); if (entry != null) { Focus(entry); entry.Text = typed.Length > 1 ? typed[1] : ""; } break;
                    case "focus": var focus = Find<InputView>(rest); if (focus != null) { Focus(focus); } break;
                    case "check": var box = Find<CheckBox>(rest); if (box != null) { box.IsChecked = !box.IsChecked; } break;
                    case "row": RowTapped(rest); break;
                    case "back": Application.Current.MainPage.SendBackButtonPressed(); break;
                    case "tab": Tab(rest); break;
                    case "": break;
                    default: screen.WriteLine("unknown command: " + line); break;
                }
            });
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            connection?.Close();
        }

        /// <summary>The page on top, as the phone shows it.</summary>
        public Page CurrentPage
        {
            get
            {
                var page = Application.Current.MainPage;
                while (page is IPageContainer<Page> container)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        // The top of the navigation stack: its title view shows in the bar, and it may be the tabs.
        static Page StackTop
        {
            get { return ((NavigationPage)Application.Current.MainPage).CurrentPage; }
        }

        string Run(Action action)
        {
            var before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            mainThread = Thread.CurrentThread;
            screen = new StringWriter();
            try
            {
                action();
                Settle();
                Show();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
                Output.Write(screen.ToString());
            }
            return screen.ToString();
        }

        // Runs the queued work until the app has been quiet a moment and no handler is still under way.
        void Settle()
        {
            var lastWork = DateTime.UtcNow;
            while (true)
            {
                EnablePages(Application.Current?.MainPage);
                if (alerts.TryDequeue(out var alert))
                {
                    Answer(alert);
                    lastWork = DateTime.UtcNow;
                }
                else if (mainQueue.TryTake(out var work, 100))
                {
                    work();
                    lastWork = DateTime.UtcNow;
                }
                else if (pending == 0 || DateTime.UtcNow - lastWork > TimeSpan.FromMinutes(2))
                {
                    // Unlike Android's main loop, which never stops, this one returns when nothing
                    // has been queued for 100 ms and no async handler is pending. It also returns
                    // after two idle minutes even if one still is.
                    return;
                }
            }
        }

        void Answer(AlertArguments alert)
        {
            var buttons = alert.Accept == null ? "[" + alert.Cancel + "]" : "[" + alert.Accept + "/" + alert.Cancel + "]";
            screen.WriteLine("alert: " + alert.Title + ": " + alert.Message + " " + buttons);
            var answer = Input.ReadLine()?.Trim();
            // Where Android shows a dialog and waits for a button press, here the answer is the
            // next typed line. The accept button's text, in any case, answers true; anything else,
            // including the end of input, answers false.
            alert.SetResult(alert.Accept != null && string.Equals(answer, alert.Accept, StringComparison.OrdinalIgnoreCase));
        }

        // A renderer marks each page it shows; only then does DisplayAlert send its alert.
        static void EnablePages(Page page)
        {
            foreach (var each in Pages(page))
            {
                each.IsPlatformEnabled = true;
            }
        }

        static IEnumerable<Page> Pages(Page page)
        {
            if (page == null)
            {
                yield break;
            }
            yield return page;
            var children = page is NavigationPage navigation ? navigation.Navigation.NavigationStack
                : page is TabbedPage tabs ? tabs.Children : (IEnumerable<Page>)new Page[0];
            foreach (var child in children.SelectMany(Pages))
            {
                yield return child;
            }
        }

        void Show()
        {
            var page = CurrentPage;
            screen.WriteLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " (" + page.Title + ")") + " ==");
            if (StackTop is TabbedPage tabs)
            {
                screen.WriteLine("tabs: " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            }
            var titleView = NavigationPage.GetTitleView(StackTop);
            if (titleView != null)
            {
                screen.WriteLine("title: " + string.Join("  ", Lines(page, titleView)));
            }
            if (page.ToolbarItems.Any())
            {
                screen.WriteLine("toolbar: " + string.Join(" ", page.ToolbarItems.Select(t => "<" + ToolbarText(t) + ">")));
            }
            foreach (var line in Lines(page, page))
            {
                screen.WriteLine(line);
            }
        }

        IEnumerable<string> Lines(Page page, Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return new string[0];
            }
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? new string[0] : new[] { label.Text };
                case InputView input:
                    return new[] { "[" + NameOf(page, input) + ": " + input.Text + "]" };
                case CheckBox box:
                    return new[] { (box.IsChecked ? "[x] " : "[ ] ") + NameOf(page, box) };
                case Button button:
                    return new[] { "<" + button.Text + ">" };
                case Image image when image.GestureRecognizers.Any():
                    return new[] { "(" + ((FileImageSource)image.Source).File + ")" };
                case WebView web:
                    return new[] { NameOf(page, web) + ": " + ((UrlWebViewSource)web.Source)?.Url };
                case ListView list:
                    return ListLines(page, list);
            }
            var lines = ((IElementController)element).LogicalChildren.SelectMany(child => Lines(page, child)).ToList();
            if (element is StackLayout stack && stack.Orientation == StackOrientation.Horizontal && lines.Count > 1)
            {
                return new[] { string.Join("  ", lines) };
            }
            return lines;
        }

        IEnumerable<string> ListLines(Page page, ListView list)
        {
            var cells = Cells(list).ToList();
            yield return NameOf(page, list) + ": " + list.TemplatedItems.Count + " rows";
            for (int i = 0; i < cells.Count; i++)
            {
                if (appeared.Add(cells[i]))
                {
                    // Android's list raises Appearing as rows scroll into view. Here a cell raises
                    // it once, the first time it is listed, and only among the first RowsShown
                    // rows.
                    cells[i].SendAppearing();
                }
                yield return "  " + (i + 1) + ". " + string.Join(" | ", Lines(page, ((ViewCell)cells[i]).View));
            }
            if (list.TemplatedItems.Count > cells.Count)
            {
                yield return "  ... " + (list.TemplatedItems.Count - cells.Count) + " more";
            }
        }

        static IEnumerable<Cell> Cells(ListView list)
        {
            // Only the first RowsShown rows are shown and searched for named views, while Android
            // builds further rows as the list scrolls.
            return Enumerable.Range(0, Math.Min(RowsShown, list.TemplatedItems.Count)).Select(i => list.TemplatedItems[i]);
        }

        // Every visible element of the page, with the views of its lists' shown rows.
        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            var children = element is ListView list ? Cells(list).Select(cell => (Element)((ViewCell)cell).View)
                : ((IElementController)element).LogicalChildren;
            foreach (var child in children.SelectMany(Visible))
            {
                yield return child;
            }
        }

        static string ToolbarText(ToolbarItem item)
        {
            return string.IsNullOrEmpty(item.Text) ? ((FileImageSource)item.IconImageSource).File : item.Text;
        }

        static string NameOf(Page page, Element element)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(f => f.GetValue(page) == element);
                if (field != null)
                {
                    return field.Name;
                }
            }
            return element.GetType().Name;
        }

        Element Named(string name)
        {
            var page = CurrentPage;
            return Visible(page).FirstOrDefault(element => NameOf(page, element) == name);
        }

        T Find<T>(string name) where T : Element
        {
            var found = Named(name) as T;
            if (found == null)
            {
                screen.WriteLine("no " + typeof(T).Name + " named " + name + " shows");
            }
            return found;
        }

        void Tap(string text)
        {
            var page = CurrentPage;
            var item = page.ToolbarItems.FirstOrDefault(t => ToolbarText(t) == text);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            var titleView = NavigationPage.GetTitleView(StackTop);
            foreach (var element in Visible(page).Concat(titleView == null ? new Element[0] : Visible(titleView)))
            {
                if (element is Button button && button.Text == text)
                {
                    button.SendClicked();
                    return;
                }
                var shown = element is Label label ? label.Text : element is Image image && image.Source is FileImageSource file ? file.File : null;
                if (shown == text)
                {
                    for (var view = element as View; view != null; view = view.Parent as View)
                    {
                        var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                        if (tap != null)
                        {
                            tap.SendTapped(view);
                            return;
                        }
                    }
                }
            }
            screen.WriteLine("nothing to tap shows " + text);
        }

        void Tab(string title)
        {
            var tabs = StackTop as TabbedPage;
            var tab = tabs?.Children.FirstOrDefault(c => c.Title == title);
            if (tab == null)
            {
                screen.WriteLine("no tab shows " + title);
                return;
            }
            tabs.CurrentPage = tab;
        }

        void Focus(InputView element)
        {
            if (focused != null && focused != element)
            {
                focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            focused = element;
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        void RowTapped(string what)
        {
            var words = what.Split(' ');
            var page = CurrentPage;
            var list = words.Length > 1 ? Named(words[0]) as ListView : Visible(page).OfType<ListView>().FirstOrDefault(l => l.TemplatedItems.Count > 0);
            if (list == null || !int.TryParse(words.Last(), out var row) || row < 1 || row > list.TemplatedItems.Count)
            {
                screen.WriteLine("no row " + what);
                return;
            }
            list.NotifyRowTapped(row - 1, list.TemplatedItems[row - 1]);
        }

        // ISQLite: one SQLite file in the data folder, as the Android head keeps one in its personal folder.
        public SQLiteConnection GetConnection()
        {
            return connection ?? (connection = new SQLiteConnection(Path.Combine(dataFolder, "MiviVio.db3")));
        }

        public IResourceDictionary GetSystemResources()
        {
            // This dictionary is empty, whereas Android fills in the Device.Styles text styles, so
            // lookups of those style keys find nothing.
            return new ResourceDictionary();
        }

        public bool IsInvokeRequired
        {
            get { return Thread.CurrentThread != mainThread; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            mainQueue.Add(action);
        }

        public Ticker CreateTicker()
        {
            // This ticker's timer never starts, unlike Android's, which runs on the screen's
            // frames, so animations made through Xamarin.Forms never advance or finish.
            return new NoTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            // This always gives the default colour, whereas Android answers its own named colours,
            // such as the accent colour.
            return Color.Default;
        }

        public OSAppTheme RequestedTheme
        {
            // This is always light, whereas Android follows the system's night mode.
            get { return OSAppTheme.Light; }
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // This throws, whereas Android hands out the app's isolated storage.
            throw new NotSupportedException("no isolated storage on the phone stand-in");
        }

        public void OpenUriAction(Uri uri)
        {
            // This prints the address on the screen instead of opening it in another app, as
            // Android does.
            screen.WriteLine("open " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every view measures 100 by 20 whatever the constraints, unlike Android, which
            // measures the native view.
            return new SizeRequest(new Size(100, 20));
        }

        class NoTicker : Ticker
        {
            protected override void DisableTimer()
            {
            }

            protected override void EnableTimer()
            {
            }
        }

        // The main thread's context: awaits come back to the queue, and async handlers are counted while under way.
        class MainThreadContext : SynchronizationContext
        {
            readonly Phone phone;

            public MainThreadContext(Phone phone)
            {
                this.phone = phone;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                // Continuations and posted work run only while Settle drains the queue during a
                // command, not between commands as they would on a live main thread.
                phone.mainQueue.Add(() => callback(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref phone.pending);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref phone.pending);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
