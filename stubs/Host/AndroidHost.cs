// Stand-in for the Android device and its screen: runs an activity on one UI thread, shows the
// Xamarin.Forms pages as text and takes the console commands of the README.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using Switch = Xamarin.Forms.Switch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Host
{
    /// <summary>
    /// Something on the screen that waits for `yes` or `no`: an alert, a dialog or a permission prompt.
    /// </summary>
    public class Prompt
    {
        public Prompt(string text, Action<bool> answer)
        {
            Text = text;
            Answer = answer;
        }

        public string Text { get; }

        public Action<bool> Answer { get; }
    }

    /// <summary>
    /// Counts the app's HTTP requests under way, from the moment a request is sent until its
    /// answer is read, so idle waits for their answers.
    /// </summary>
    public class HttpRequests : EventListener
    {
        private static int inFlight;
        private static long lastStop;
        private static readonly HttpRequests Listener = new HttpRequests();

        public static int InFlight => Volatile.Read(ref inFlight);

        public static long LastStop => Interlocked.Read(ref lastStop);

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource.Name == "System.Net.Http")
            {
                EnableEvents(eventSource, EventLevel.Informational);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
            {
                Interlocked.Increment(ref inFlight);
            }
            else if (e.EventName == "RequestStop")
            {
                Interlocked.Exchange(ref lastStop, Environment.TickCount64);
                Interlocked.Decrement(ref inFlight);
            }
        }
    }

    public class AndroidHost : IDisposable
    {
        public const double ScreenWidth = 360;
        /// <summary>
        /// The screen is always 360 by 640 here, whatever size a device would report.
        /// </summary>
        public const double ScreenHeight = 640;

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread uiThread;
        private readonly TextWriter output;
        private readonly List<Prompt> prompts = new List<Prompt>();
        private readonly HashSet<ScrollView> scrollViews = new HashSet<ScrollView>();
        private (string Source, TaskCompletionSource<string> Answer)? fileRequest;
        private Application application;
        private Android.App.Activity activity;
        private Page shownPage;
        private int busy;
        private long lastWork = Environment.TickCount64;
        private volatile bool disposed;

        public AndroidHost(TextWriter output, CultureInfo culture = null)
        {
            Current = this;
            this.output = output;
            RuntimeHelpers.RunClassConstructor(typeof(HttpRequests).TypeHandle);
            uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            if (culture != null)
            {
                uiThread.CurrentCulture = culture;
                uiThread.CurrentUICulture = culture;
            }
            uiThread.Start();
        }

        public static AndroidHost Current { get; private set; }

        public bool IsUiThread => Thread.CurrentThread == uiThread;

        public string AppVersion { get; private set; }

        public Application Application => application;

        /// <summary>
        /// The page on the screen: the current page of the main page's navigation stack.
        /// </summary>
        public Page CurrentPage => application?.MainPage is NavigationPage navigation ? navigation.CurrentPage : application?.MainPage;

        /// <summary>
        /// Runs the activity's OnCreate and OnResume, as Android starts an app.
        /// </summary>
        public void Launch(Android.App.Activity activity)
        {
            this.activity = activity;
            AppVersion = activity.GetType().Assembly.GetName().Version?.ToString(3);
            Run(() =>
            {
                activity.PerformCreate(new Android.OS.Bundle());
                activity.PerformResume();
            });
        }

        public void Print(string line)
        {
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        /// <summary>
        /// Queues work for the UI thread; once the host is disposed the app's process has ended
        /// and nothing more runs.
        /// </summary>
        public void Post(Action action)
        {
            if (disposed)
            {
                return;
            }
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        public void Open(Prompt prompt)
        {
            lock (prompts)
            {
                prompts.Add(prompt);
            }
            Print(prompt.Text);
        }

        /// <summary>
        /// The camera or gallery opens over the activity, which pauses until a file is given.
        /// </summary>
        public async Task<string> AskFile(string source)
        {
            var answer = new TaskCompletionSource<string>();
            fileRequest = (source, answer);
            activity.PerformPause();
            Print(source + " waiting for an image: file PATH");
            string path = await answer.Task;
            Post(activity.PerformResume);
            return path;
        }

        /// <summary>
        /// A system prompt pauses the activity until it is answered.
        /// </summary>
        public async Task<bool> AskPermission(string text)
        {
            var answer = new TaskCompletionSource<bool>();
            activity.PerformPause();
            Open(new Prompt(text, answer.SetResult));
            bool granted = await answer.Task;
            Post(activity.PerformResume);
            return granted;
        }

        /// <summary>
        /// Called by LoadApplication: from now on the application's pages are on the screen.
        /// </summary>
        public void Show(Application application)
        {
            this.application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                Open(new Prompt($"ALERT {args.Title}: {args.Message} [{args.Accept ?? args.Cancel}{(args.Accept == null ? "" : "/" + args.Cancel)}]",
                    yes => args.SetResult(yes && args.Accept != null))));
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    MainPageChanged();
                }
            };
            MainPageChanged();
        }

        private void MainPageChanged()
        {
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => PageChanged();
                navigation.Popped += (sender, e) => PageChanged();
                navigation.PoppedToRoot += (sender, e) => PageChanged();
            }
            PageChanged();
        }

        private void PageChanged()
        {
            Page page = CurrentPage;
            if (page == shownPage)
            {
                return;
            }
            shownPage?.SendDisappearing();
            shownPage = page;
            Render();
            application.MainPage.SendAppearing();
            page?.SendAppearing();
            Print("PAGE " + page?.Title);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits until the app is idle again.
        /// </summary>
        public void Run(Action action)
        {
            Post(action);
            WaitIdle();
        }

        /// <summary>
        /// Reads a value on the UI thread.
        /// </summary>
        public T Read<T>(Func<T> read)
        {
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    result.SetResult(read());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Idle: no UI work queued or running for a while and no HTTP request under way.
        /// </summary>
        public void WaitIdle(int timeoutMilliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            // Returns quietly after the timeout even if the app is still busy.
            while (watch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Thread.Sleep(20);
                if (Volatile.Read(ref busy) == 0 && HttpRequests.InFlight == 0
                    && Environment.TickCount64 - Math.Max(Interlocked.Read(ref lastWork), HttpRequests.LastStop) > 400)
                {
                    return;
                }
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    Render();
                }
                catch (Exception e)
                {
                    Print("CRASH " + e);
                }
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Interlocked.Decrement(ref busy);
            }
        }

        private class UiSynchronizationContext : SynchronizationContext
        {
            private readonly AndroidHost host;

            public UiSynchronizationContext(AndroidHost host)
            {
                this.host = host;
            }

            public override void Post(SendOrPostCallback d, object state) => host.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (host.IsUiThread)
                {
                    d(state);
                    return;
                }
                host.Read(() =>
                {
                    d(state);
                    return true;
                });
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>
        /// What a renderer does: every element of the shown page is platform-enabled, scroll
        /// requests are carried out and the page is laid out on the screen.
        /// </summary>
        private void Render()
        {
            Page page = CurrentPage;
            if (page == null)
            {
                return;
            }
            bool enabled = false;
            foreach (Element element in new Element[] { application.MainPage }.Concat(Descendants(page, false)))
            {
                if (element is VisualElement visual && !visual.IsPlatformEnabled)
                {
                    visual.IsPlatformEnabled = true;
                    enabled = true;
                }
                if (element is ScrollView scrollView && scrollViews.Add(scrollView))
                {
                    scrollView.ScrollToRequested += (sender, e) =>
                    {
                        ScrollTo(scrollView, e.ScrollY);
                        scrollView.SendScrollFinished();
                    };
                }
            }
            var screen = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
            if (page.Bounds != screen)
            {
                page.Layout(screen);
            }
            else if (enabled)
            {
                page.ForceLayout();
            }
        }

        private static void ScrollTo(ScrollView scrollView, double y)
        {
            double content = scrollView.Content?.Height ?? 0;
            scrollView.SetScrolledPosition(0, Math.Max(0, Math.Min(y, content - scrollView.Height)));
        }

        /// <summary>
        /// The element and what it holds, in screen order; only visible ones when asked.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element, bool visibleOnly)
        {
            if (visibleOnly && element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (Element descendant in Descendants(child, visibleOnly))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The x:Name of each named element of the page.
        /// </summary>
        private static Dictionary<object, string> Names(Page page)
        {
            var names = new Dictionary<object, string>();
            for (Type type = page.GetType(); type != typeof(Page); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.GetCustomAttribute<System.CodeDom.Compiler.GeneratedCodeAttribute>() != null))
                {
                    if (field.GetValue(page) is Element element)
                    {
                        names[element] = field.Name;
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// A label in a scroll view shows only while it is inside the view's visible part.
        /// </summary>
        private static bool OnScreen(Element element)
        {
            var visual = (VisualElement)element;
            double top = 0;
            for (Element current = element; current.Parent != null; current = current.Parent)
            {
                if (current.Parent is ScrollView scrollView && scrollView.Height > 0)
                {
                    return top + visual.Height > scrollView.ScrollY && top < scrollView.ScrollY + scrollView.Height;
                }
                top += ((VisualElement)current).Y;
            }
            return true;
        }

        private static IList Rows(ListView listView) => (IList)((ITemplatedItemsView<Cell>)listView).TemplatedItems;

        private static IEnumerable<string> Texts(Cell cell) => cell switch
        {
            TextCell textCell => new[] { textCell.Text, textCell.Detail },
            ViewCell viewCell => Descendants(viewCell.View, true).OfType<Label>().Select(label => label.Text),
            _ => new string[0]
        };

        /// <summary>
        /// A bundled image by its file name, an image from a stream by its size.
        /// </summary>
        private static string Describe(ImageSource source)
        {
            if (source is StreamImageSource streamSource)
            {
                using Stream stream = streamSource.Stream(CancellationToken.None).Result;
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return $"image of {bytes.Length} bytes";
            }
            return ((FileImageSource)source).File;
        }

        /// <summary>
        /// The `show` command: the title, then each visible view that shows text or takes input.
        /// </summary>
        public List<string> Screen()
        {
            Page page = CurrentPage;
            var lines = new List<string> { "PAGE " + page.Title };
            if (page.BackgroundImageSource != null)
            {
                lines.Add("background " + Describe(page.BackgroundImageSource));
            }
            Dictionary<object, string> names = Names(page);
            string Name(Element element) => names.TryGetValue(element, out string name) ? $"[{name}] " : "";
            int scrollIndex = 0;
            foreach (Element element in Descendants(page, true))
            {
                switch (element)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text) && OnScreen(label):
                        lines.Add($"label {Name(label)}{label.Text}");
                        break;
                    case Button button:
                        lines.Add($"button {Name(button)}{button.Text}{(button.IsEnabled ? "" : " (disabled)")}");
                        break;
                    case Entry entry:
                        lines.Add($"entry {Name(entry)}\"{entry.Text}\" ({entry.Placeholder})");
                        break;
                    case Editor editor:
                        lines.Add($"editor {Name(editor)}\"{editor.Text}\"");
                        break;
                    case SearchBar searchBar:
                        lines.Add($"search {Name(searchBar)}\"{searchBar.Text}\" ({searchBar.Placeholder})");
                        break;
                    case Switch toggle:
                        lines.Add($"switch {Name(toggle)}{(toggle.IsToggled ? "on" : "off")}");
                        break;
                    case Picker picker:
                        lines.Add($"picker {Name(picker)}{picker.SelectedIndex}: " + string.Join(" | ", picker.Items.Select((item, i) => $"{i} {item}")));
                        break;
                    case DatePicker datePicker:
                        lines.Add($"date {Name(datePicker)}{datePicker.Date:yyyy-MM-dd}");
                        break;
                    case ScrollView scrollView:
                        lines.Add($"scroll {Name(scrollView)}#{scrollIndex++} y={scrollView.ScrollY:0}");
                        break;
                    case ListView listView:
                        IList rows = Rows(listView);
                        for (int i = 0; i < rows.Count; i++)
                        {
                            lines.Add($"row {Name(listView)}{i}: " + string.Join(" | ", Texts((Cell)rows[i]).Where(t => !string.IsNullOrEmpty(t))));
                        }
                        break;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !(view is Label):
                        string place = view.Parent is Layout<View> layout && names.TryGetValue(layout, out string layoutName)
                            ? $"[{layoutName} {layout.Children.IndexOf(view)}] " : Name(view);
                        lines.Add($"tappable {place}{view.GetType().Name}");
                        break;
                }
            }
            return lines;
        }

        private VisualElement Find(string nameOrText)
        {
            Page page = CurrentPage;
            Dictionary<object, string> names = Names(page);
            List<Element> visible = Descendants(page, true).ToList();
            return (VisualElement)(visible.FirstOrDefault(e => names.TryGetValue(e, out string name) && name == nameOrText)
                ?? visible.FirstOrDefault(e => (e as Button)?.Text == nameOrText)
                ?? visible.FirstOrDefault(e => (e as Label)?.Text == nameOrText && OnScreen(e)))
                ?? throw new ArgumentException("nothing on the screen is named or reads " + nameOrText);
        }

        private static void Tap(VisualElement element)
        {
            if (element is Button button)
            {
                if (button.IsEnabled)
                {
                    button.SendClicked();
                }
                return;
            }
            for (Element current = element; current != null; current = current.Parent)
            {
                var recognizers = (current as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (recognizers?.Count > 0)
                {
                    recognizers.ForEach(recognizer => recognizer.SendTapped((View)current));
                    return;
                }
            }
            throw new ArgumentException("nothing to tap there");
        }

        private static void TapRow(ListView listView, int index)
        {
            var cell = (Cell)Rows(listView)[index];
            var recognizers = cell is ViewCell viewCell
                ? Descendants(viewCell.View, true).OfType<View>().SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Select(r => (v, r))).ToList()
                : null;
            if (recognizers?.Count > 0)
            {
                recognizers.ForEach(pair => pair.r.SendTapped(pair.v));
                return;
            }
            listView.NotifyRowTapped(index, cell);
        }

        private void Answer(bool yes)
        {
            Prompt prompt;
            lock (prompts)
            {
                prompt = prompts.LastOrDefault() ?? throw new InvalidOperationException("nothing asks for an answer");
                prompts.Remove(prompt);
            }
            prompt.Answer(yes);
        }

        /// <summary>
        /// Carries out one console command and waits until the app is idle; false on `quit`.
        /// </summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            string rest = words.Length > 1 ? words[1] : "";
            string[] args = rest.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words[0] == "quit")
            {
                return false;
            }
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                try
                {
                    Command(words[0], rest, args);
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException || e is FormatException)
                {
                    Print("ERROR " + e.Message);
                }
            });
            WaitIdle();
            return true;
        }

        private void Command(string command, string rest, string[] args)
        {
            switch (command)
            {
                case "show":
                    Screen().ForEach(Print);
                    break;
                case "tap":
                    Tap(Find(rest));
                    break;
                case "type":
                    VisualElement input = Find(args[0]);
                    string text = rest.Length > args[0].Length ? rest.Substring(args[0].Length + 1) : "";
                    if (input is DatePicker datePicker)
                    {
                        datePicker.Date = DateTime.Parse(text, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        ((InputView)input).Text = text;
                    }
                    break;
                case "pick":
                    VisualElement list = Find(args[0]);
                    int index = int.Parse(args[1]);
                    if (list is Picker picker)
                    {
                        picker.SelectedIndex = index;
                    }
                    else if (list is Layout<View> layout)
                    {
                        Tap(layout.Children[index]);
                    }
                    else
                    {
                        TapRow((ListView)list, index);
                    }
                    break;
                case "menu":
                    var cell = (Cell)Rows((ListView)Find(args[0]))[int.Parse(args[1])];
                    ((IMenuItemController)cell.ContextActions.First(item => item.Text == args[2])).Activate();
                    break;
                case "toggle":
                    var toggle = (Switch)Find(args[0]);
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "scroll":
                    ScrollView scrollView = Descendants(CurrentPage, true).OfType<ScrollView>().ElementAt(int.Parse(args[0]));
                    ScrollTo(scrollView, double.Parse(args[1], CultureInfo.InvariantCulture));
                    break;
                case "yes":
                case "no":
                    Answer(command == "yes");
                    break;
                case "file":
                    var request = fileRequest ?? throw new InvalidOperationException("nothing asks for a file");
                    fileRequest = null;
                    request.Answer.SetResult(rest.Length == 0 ? null : Path.GetFullPath(rest));
                    break;
                case "back":
                    if (!application.MainPage.SendBackButtonPressed())
                    {
                        Print("BACK at the first page: nothing to go back to");
                    }
                    break;
                case "resume":
                    // Runs only pause and then resume, without the stop and start Android runs
                    // when an app comes back from the background.
                    activity.PerformPause();
                    activity.PerformResume();
                    break;
                default:
                    throw new ArgumentException("unknown command " + command);
            }
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            // Later posts are dropped. The UI thread is a background thread and ends with the
            // process, not here.
            disposed = true;
        }
    }
}
