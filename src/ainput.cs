/*
 * Translucent, portrait-only activity that shows the prompt from SharedState.textomsg and an edit
 * box. On OK it stores the trimmed entry in SharedState.resposta and closes, so the caller reads
 * resposta after this activity finishes.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace PelsaTra
{

    [Activity(Label = "",  ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@android:style/Theme.Translucent.NoTitleBar")]
    public class ainput : Activity
    {
        TextView tmsg;
        EditText eeditar;
        Button bok;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.tinput);
            
            tmsg = FindViewById<TextView>(Resource.Id.textview_message);
            tmsg.Text = SharedState.textomsg;
            eeditar = FindViewById<EditText>(Resource.Id.edittext_input);
            bok = FindViewById<Button>(Resource.Id.button_ok);
            bok.Click += delegate
            {
                SharedState.resposta = eeditar.Text.Trim();
                Finish();
            };

        }
    }
}
