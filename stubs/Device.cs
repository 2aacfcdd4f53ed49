// Stand-in of the Android device: launches the main activity, shows the screen as text
// and takes taps and typing (tap <id>, type <id> <text>, item <n>) from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Stubs
{
    public static class Device
    {
        internal static readonly List<Activity> Activities = new();
        internal static readonly List<Dialog> Dialogs = new();

        public static Activity Top => Activities.LastOrDefault();

        public static void Main()
        {
            Launch();
            Console.WriteLine(Screen());
            string line;
            while (Top != null && (line = Console.ReadLine()) != null)
            {
                try
                {
                    Command(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("(" + e.Message + ")");
                }
                Console.WriteLine(Screen());
            }
        }

        // A new instance of the [Activity(MainLauncher = true)] activity, as Android starts the app.
        public static Activity Launch()
        {
            Activities.Clear();
            Dialogs.Clear();
            var main = typeof(Device).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return ((Activity)Activator.CreateInstance(main)).Start();
        }

        // Touches reach the topmost window only: the last dialog shown over the top activity, else the activity.
        public static void Command(string line)
        {
            var words = line.Split(' ', 3);
            var window = Dialogs.LastOrDefault(d => d.Owner == Top)?.Content ?? Top.Content;
            View Find(string name) => All(window, true).FirstOrDefault(v => v.Name == name) ?? throw new ArgumentException("no view " + name + " on the top window");
            switch (words[0])
            {
                case "tap": Find(words[1]).PerformClick(); break;
                case "type": ((EditText)Find(words[1])).Text = words.Length > 2 ? words[2] : ""; break;
                case "item": All(window, true).OfType<ListView>().First().PerformItemClick(int.Parse(words[1])); break;
                default: throw new ArgumentException("commands: tap <id>, type <id> <text>, item <n>");
            }
        }

        public static string Screen()
        {
            if (Top == null) return "(app finished)";
            var s = new StringBuilder($"== {Top.GetType().Name} ==\n");
            Write(s, Top.Content);
            foreach (var dialog in Dialogs.Where(d => d.Owner == Top))
            {
                s.Append("== dialog ==\n");
                Write(s, dialog.Content);
            }
            return s.ToString();
        }

        static void Write(StringBuilder s, View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) return;
            switch (view)
            {
                case ListView list:
                    s.Append(list.Name + ":\n");
                    for (int i = 0; i < (list.Adapter?.Count ?? 0); i++)
                        s.Append($"  {i}: {string.Join(" | ", Texts(list.Adapter.GetView(i, null, list)))}\n");
                    break;
                case ViewGroup group: foreach (var child in group.Children) Write(s, child); break;
                case Button button: s.Append($"[{button.Name}] {button.Text}\n"); break;
                case EditText edit: s.Append($"{edit.Name}: \"{edit.Text}\"\n"); break;
                case TextView text: s.Append(text.Text + "\n"); break;
            }
        }

        internal static IEnumerable<View> All(View view, bool visibleOnly)
        {
            if (view == null || visibleOnly && view.Visibility != ViewStates.Visible) yield break;
            yield return view;
            if (view is ViewGroup group)
                foreach (var descendant in group.Children.SelectMany(c => All(c, visibleOnly)))
                    yield return descendant;
        }

        internal static IEnumerable<string> Texts(View view) => All(view, true).OfType<TextView>().Where(t => t is not Button).Select(t => t.Text);
    }
}
