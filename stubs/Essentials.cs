// Stand-in of the Xamarin.Essentials binding for net10.0: the device's mail app is the console.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        // Opens the composed mail as the device's mail app would show it.
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"(mail) To: {string.Join(", ", message.To)}\nSubject: {message.Subject}\n{message.Body}");
            return Task.CompletedTask;
        }
    }
}
