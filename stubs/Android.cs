// Stand-in of the Android device and of the Xamarin.Android and AndroidX bindings, for net10.0:
// only the members that src/ calls. Layouts are inflated from the embedded layout XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using PelsaTra;
using Stubs;

namespace Android.Graphics { }
namespace Android.Util { }
namespace Android.Runtime
{
    public class GeneratedEnumAttribute : Attribute { }
}
namespace Android.OS
{
    public class Bundle { }
}
namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}
namespace Android.Content
{
    public abstract class Context { }

    public class Intent
    {
        internal readonly Type Type;
        public Intent(Context packageContext, Type type) { Type = type; }
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }
}
namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>
        /// A new object reads the file on every call, so an instance made earlier keeps its old
        /// values; Android returns one shared instance for the app.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences();
    }

    // The app's preferences, kept in a file beside the program so that they survive a restart.
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly string Location = Path.Combine(AppContext.BaseDirectory, "shared_prefs.xml");
        readonly Dictionary<string, string> values = File.Exists(Location)
            ? XElement.Load(Location).Elements().ToDictionary(e => (string)e.Attribute("name"), e => e.Value) : new();

        public string GetString(string key, string defValue) => values.TryGetValue(key, out var v) ? v : defValue;
        /// <summary>
        /// Edit returns this same object, so PutString changes what GetString reads at once, before
        /// Apply; on Android the editor is separate and changes show only after Apply or Commit.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value; return this; }
        public void Apply() => new XElement("map", values.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value))).Save(Location);
        public void Dispose() { }
    }
}
namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        internal View Content;
        Activity caller;
        int requestCode;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public void SetContentView(int layoutResID) => Content = LayoutInflater.FromContext(this).Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        internal Activity Start()
        {
            Device.Activities.Add(this);
            // Only OnCreate runs; no OnStart, OnResume or other lifecycle callbacks follow, unlike
            // Android.
            OnCreate(null);
            return this;
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Type);
            activity.caller = this;
            activity.requestCode = requestCode;
            activity.Start();
        }

        // No result is set by the app's activities, so the caller hears Canceled, as on Android.
        public void Finish()
        {
            Device.Activities.Remove(this);
            // The caller's OnActivityResult runs at once inside Finish, whereas Android delivers
            // it later, when the caller resumes.
            caller?.OnActivityResult(requestCode, Result.Canceled, null);
        }

        public void FinishAffinity() => Device.Activities.Clear();
    }

    // A shown dialog lies over its activity until it is dismissed.
    public class Dialog : IDisposable
    {
        internal readonly Context Owner;
        internal View Content;
        public Dialog(Context context) { Owner = context; }
        public Window Window { get; } = new Window();
        public void SetContentView(int layoutResID) => Content = LayoutInflater.FromContext(Owner).Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        public void Show() { Device.Dialogs.Remove(this); Device.Dialogs.Add(this); }

        public void Dismiss()
        {
            if (Device.Dialogs.Remove(this))
                Console.WriteLine("(dialog closed) " + string.Join(" / ", Device.Texts(Content)));
        }

        public void Dispose() { }
    }
}
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}
namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }

    public class Window
    {
        /// <summary>
        /// The mode is ignored; on Android it sets how the window adjusts when the soft keyboard
        /// shows.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
    }

    public class View
    {
        public const int NoId = -1;
        public int Id { get; set; } = NoId;
        internal string Name;
        public ViewStates Visibility { get; set; }
        public event EventHandler Click;
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
        public T FindViewById<T>(int id) where T : View => Device.All(this, false).FirstOrDefault(v => v.Id == id) as T;
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new();
    }

    public class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public static LayoutInflater FromContext(Context context) => new LayoutInflater();

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = typeof(Resource.Layout).GetFields().First(f => (int)f.GetValue(null) == resource).Name;
            using var stream = typeof(LayoutInflater).Assembly.GetManifestResourceStream("layout/" + name);
            var view = Build(XElement.Load(stream));
            if (attachToRoot) root.Children.Add(view);
            return view;
        }

        // The element's name gives the view class, android:id its Resource.Id, android:text its text.
        static View Build(XElement e)
        {
            var type = Type.GetType("Android.Widget." + e.Name.LocalName);
            var view = e.HasElements || type == null ? new ViewGroup() : (View)Activator.CreateInstance(type);
            var id = (string)e.Attribute(android + "id");
            if (id != null)
            {
                view.Name = id.Substring(id.IndexOf('/') + 1);
                view.Id = (int)(typeof(Resource.Id).GetField(view.Name)?.GetValue(null) ?? View.NoId);
            }
            // android:text is taken literally, so a @string reference would show as written,
            // unlike Android, which resolves it.
            if (view is TextView text) text.Text = (string)e.Attribute(android + "text") ?? "";
            if (view is ViewGroup group) group.Children.AddRange(e.Elements().Select(Build));
            return view;
        }
    }
}
namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; } = "";
    }

    public class EditText : TextView { }
    public class Button : TextView { }

    public abstract class BaseAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; init; }
        }
    }

    public class ListView : AdapterView
    {
        public BaseAdapter Adapter { get; set; }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position });
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Console.WriteLine("(toast) " + text);
    }
}
