// Stand-in for the device's screen and touch (no renderer): after each step it prints the page a person
// sees (the top popup, else the top page): its visible labels, entries, buttons, switches, pickers, date
// pickers, list headers and rows and tappable elements, numbered, and the pending alert; what a translation moved
// aside is off the screen. It reads `type N text`, `tap N`, `pick N index`, an alert button's text,
// `back` and `quit`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DeviceScreen
{
    public sealed class Screen
    {
        readonly List<Action<string>> actions = new List<Action<string>>();

        /// <summary>The page a person sees: the top popup, else the navigation's current page.</summary>
        public static Page Top
        {
            get
            {
                var popup = PopupNavigation.PopupStack.LastOrDefault();
                if (popup != null)
                    return popup;
                var main = Application.Current.MainPage;
                return main is NavigationPage navigation ? navigation.CurrentPage : main;
            }
        }

        /// <summary>Prints the screen once the app has settled, and reads commands until quit or end of input.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            while (true)
            {
                output.Write(Settle());
                output.Write("> ");
                var line = input.ReadLine();
                if (line == null || line.Trim() == "quit")
                    return;
                try { Do(line.Trim()); }
                catch (Exception e) { output.WriteLine("! " + e.Message); }
            }
        }

        /// <summary>Waits until the screen stays the same for half a second (at most 20 seconds).</summary>
        public string Settle()
        {
            string last = null;
            var stable = 0;
            for (int i = 0; i < 200 && stable < 5; i++)
            {
                Thread.Sleep(100);
                string now;
                try { now = Render(); } catch (InvalidOperationException) { continue; }
                stable = now == last ? stable + 1 : 0;
                last = now;
            }
            return last;
        }

        public string Render()
        {
            actions.Clear();
            var text = new StringBuilder();
            var page = Top;
            text.AppendLine("=== " + page.GetType().Name + " ===");
            if (page is ContentPage content)
                Walk(content.Content, text);
            var alert = Alert.Pending;
            if (alert != null)
                text.AppendLine("*** " + alert.Title + ": " + alert.Message + " [" + string.Join("] [", alert.Buttons) + "]");
            return text.ToString();
        }

        public void Do(string line)
        {
            var alert = Alert.Pending;
            if (alert != null && alert.Buttons.Contains(line))
            {
                alert.Answer(line);
                return;
            }
            if (line == "back")
            {
                var popup = PopupNavigation.PopupStack.LastOrDefault();
                if (popup != null) { if (!popup.SendBackButtonPressed()) PopupNavigation.PopAsync(); }
                else Application.Current.MainPage.SendBackButtonPressed();
                return;
            }
            var parts = line.Split(new[] { ' ' }, 3);
            Render();
            var action = actions[int.Parse(parts[1]) - 1];
            action(parts[0] + " " + (parts.Length > 2 ? parts[2] : ""));
        }

        int Add(Action<string> action)
        {
            actions.Add(action);
            return actions.Count;
        }

        void Walk(Element element, StringBuilder text)
        {
            if (element == null || element is VisualElement visual && (!visual.IsVisible || visual.TranslationX != 0))
                return;
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps != null && taps.Count > 0)
                text.AppendLine("[" + Add(c => taps.ForEach(t => t.SendTapped((View)element))) + "] tap: " + Describe(element));
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine(label.Text);
                    break;
                case Entry entry:
                    text.AppendLine("[" + Add(c => Type(entry, c.Substring(5))) + "] entry " + entry.Placeholder + ": "
                        + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text));
                    break;
                case Button button:
                    text.AppendLine("[" + Add(c => button.SendClicked()) + "] button " + button.Text);
                    break;
                case Switch toggle:
                    text.AppendLine("[" + Add(c => toggle.IsToggled = !toggle.IsToggled) + "] switch " + (toggle.IsToggled ? "on" : "off"));
                    break;
                case Picker picker:
                    var items = picker.ItemsSource?.Cast<object>().Select((o, i) => i + "=" + o) ?? Enumerable.Empty<string>();
                    text.AppendLine("[" + Add(c => picker.SelectedIndex = int.Parse(c.Substring(5))) + "] picker " + picker.SelectedIndex + " of " + string.Join(", ", items));
                    break;
                case DatePicker date:
                    text.AppendLine("[" + Add(c => { date.Focus(); date.Date = DateTime.Parse(c.Substring(5)); date.Unfocus(); }) + "] date " + date.Date.ToString("yyyy-MM-dd"));
                    break;
                case ListView list:
                    Walk(list.Header as Element, text);
                    foreach (var cell in list.Cells)
                    {
                        text.AppendLine("[" + Add(c => list.SendItemTapped(cell.BindingContext)) + "] row: " + Describe(cell));
                        WalkTaps(cell, text);
                    }
                    break;
            }
            foreach (var child in element.LogicalChildren.ToList())
                Walk(child, text);
        }

        /// <summary>Only the numbered lines inside a list row, indented under it.</summary>
        void WalkTaps(Element element, StringBuilder text)
        {
            var inner = new StringBuilder();
            foreach (var child in element.LogicalChildren.ToList())
                Walk(child, inner);
            foreach (var line in inner.ToString().Split('\n').Where(l => l.StartsWith("[")))
                text.AppendLine("   " + line.TrimEnd());
        }

        static void Type(Entry entry, string text)
        {
            entry.Focus();
            entry.Text = text;
            entry.Unfocus();
        }

        /// <summary>The texts inside an element, else its image.</summary>
        static string Describe(Element element)
        {
            var texts = new List<string>();
            Collect(element, texts);
            var description = string.Join(" | ", texts);
            return description.Length > 70 ? description.Substring(0, 70) + "..." : description;
        }

        static void Collect(Element element, List<string> texts)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is Label label && !string.IsNullOrEmpty(label.Text)) texts.Add(label.Text);
            if (element is Image image && image.Source != null) texts.Add("(" + image.Source + ")");
            foreach (var child in element.LogicalChildren.ToList())
                Collect(child, texts);
        }
    }
}
