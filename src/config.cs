/*
 * Loads and saves a single setting, the string uidapp, in the app's default shared preferences.
 * Call Init to fill uidapp, change the field, then call Gravar to store it. Both return false on
 * error and keep the exception text in the private erro field.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Runtime;
using System;


namespace PelsaTra
{
    public static class config
    {
        static ISharedPreferences configurar;

        private static string erro = "";
        public static string uidapp="";

        public static bool Init (Context este)
        {
            try
            {
                configurar = PreferenceManager.GetDefaultSharedPreferences(este);
                // Falls back to an empty string when the key has never been stored.
                uidapp = configurar.GetString("uidapp", "");
                configurar.Dispose();
                GC.Collect();
                return true;
            }
            catch(Exception e)
            {
                erro = e.Message ;
                return false;
            }
        }

        public static bool Gravar (Context  este)
        {
            try
            {
                configurar = PreferenceManager.GetDefaultSharedPreferences(este);
                ISharedPreferencesEditor editar = configurar.Edit();
                editar.PutString("uidapp", uidapp);
                // Apply updates the in-memory preferences at once and writes to disk in the
                // background, so Gravar returns before the write is done.
                editar.Apply();
                editar.Dispose();
                configurar.Dispose();
                GC.Collect();
                return true;
            }
            catch(Exception e)
            {
                erro = e.Message;
                return false ;
            }
        }
    }
}
