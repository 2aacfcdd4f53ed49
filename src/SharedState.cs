/*
 * Keeps app-wide static state and helpers: a reusable message dialog, a text-input dialog whose
 * answer lands in resposta, MySQL access that opens and closes a fresh connection per call, and an
 * MD5 hex digest. Helpers do not throw; they return false or an empty string and put the exception
 * text in msg for the caller to read. The input dialog and the ainput activity both report through
 * resposta, so whoever shows them reads that field once the user confirms.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Text;
using MySqlConnector;
using System.Data;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Android.Preferences;

namespace PelsaTra
{
    public static class SharedState
    {
        /// <summary>
        /// Holds the current message dialog so a new MessageShow call can dismiss the old one
        /// first.
        /// </summary>
        public static Dialog dmessage =  null;
        public static Dialog dinput = null;
        /// <summary>
        /// Last caught exception message from any helper here; it is only overwritten, never
        /// cleared.
        /// </summary>
        public static string msg = "";
        /// <summary>
        /// Trimmed text the user confirmed in the input dialog or in the ainput activity.
        /// </summary>
        public static string resposta = "";
        /// <summary>
        /// Taken from the PELSATRA_DB environment variable when set; otherwise the inline string is
        /// used.
        /// </summary>
        public static string ConnectionString = Environment.GetEnvironmentVariable("PELSATRA_DB") ?? @"Server=db.example;Database=licencas_db;Uid=root;Password=YOUR_PASSWORD;Port=3306;Keepalive=15;Connection Timeout=600;Default Command Timeout=600;SslMode=None;";
        public static EditText editar;
        public static List<itens> lista;
        public static MySqlConnection Connection;
        public static MySqlDataAdapter DataAdapter;
        public static MySqlCommand CMD ;
        public static itens este;
        /// <summary>
        /// True from the moment InputShow starts until OK is clicked or showing the dialog fails.
        /// </summary>
        public static bool espera= false;
        /// <summary>
        /// Prompt text that the ainput activity shows; set it before starting that activity.
        /// </summary>
        public static string textomsg = "";
        public static void MessageShow(Context contexto, string mensagem)
        {
            try
            {
                // Only one message dialog lives in this field at a time, so the previous one is
                // closed and released.
                if (dmessage != null)
                {
                    dmessage.Dismiss();
                    dmessage.Dispose();
                    dmessage = null;
                }
                dmessage = new Dialog(contexto);

                dmessage.SetContentView(Resource.Layout.tshowmessage);
                dmessage.Window.SetSoftInputMode(SoftInput.AdjustPan);

                // The dialog is shown before its views are looked up and filled in.
                dmessage.Show();
                TextView t = dmessage.FindViewById<TextView>(Resource.Id.textview_message);
                t.Text = mensagem;
                Button bok = dmessage.FindViewById<Button>(Resource.Id.button_ok);
                bok.Click += delegate
                {
                    dmessage.Dismiss();
                    dmessage.Dispose();
                    dmessage = null;
                };
            }
            catch(Exception e)
            {
                msg = e.Message;
            }
        }

        /// <summary>
        /// Nothing is awaited, so the returned task completes as soon as the dialog is on screen.
        /// The answer arrives later: when OK is clicked, resposta gets the trimmed text and espera
        /// turns false.
        /// </summary>
        public static async Task InputShow(Context contexto, string mensagem)
        {
            try
            {
                espera = true;
                if (dinput != null)
                {
                    dinput.Dismiss();
                    dinput.Dispose();
                    dinput = null;
                }

                dinput = new Dialog(contexto);

                dinput.SetContentView(Resource.Layout.tinput);
                dinput.Window.SetSoftInputMode(SoftInput.AdjustPan);

                dinput.Show();
                TextView t = dinput.FindViewById<TextView>(Resource.Id.textview_message);
                t.Text = mensagem;
                editar = dinput.FindViewById<EditText>(Resource.Id.edittext_input);

                Button bok = dinput.FindViewById<Button>(Resource.Id.button_ok);
                bok.Click += delegate
                {
                    // The trimmed text is stored before the dialog is torn down.
                    SetarResultado(editar.Text);
                    dinput.Dismiss();
                    dinput.Dispose();
                    dinput = null;
                    espera = false;
                };
            }
            catch (Exception e)
            {
                msg = e.Message;
                espera = false;
                return;
            }
        }

        public static void SetarResultado(string texto)
        {
            resposta = texto.Trim();
        }
        
        public static bool AbrirCon ()
        {
            try
            {
                // Every call creates and opens a new connection and replaces the shared Connection
                // field.
                Connection = new MySqlConnection(ConnectionString);
                Connection.Open();
                return true;
            }
            catch(Exception e)
            {
                msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Closes and disposes whatever Connection currently holds.
        /// </summary>
        public static bool FecharCon() 
        {
            try
            {
                Connection.Close();
                Connection.Dispose();
                return true;
            }
            catch(Exception e)
            {
                msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens a connection, fills a DataTable on a pool thread while blocking this thread, hands
        /// a copy back through t, then closes the connection. t is left unchanged when it returns
        /// false.
        /// </summary>
        public static bool ReadQuery (string query, ref DataTable t)
        {
            DataTable temp = null;
            try
            {
                if (!AbrirCon())
                {
                    return false;
                }

                // Wait blocks until the fill finishes; a failure inside arrives as an
                // AggregateException, whose message is what ends up in msg.
                Task.Run(() =>
                {
                    DataAdapter = new MySqlDataAdapter(query, Connection);
                    temp = new DataTable();
                    DataAdapter.Fill(temp);
                    DataAdapter.Dispose();
                }).Wait();

                // A copy is handed to the caller so the working table can be disposed here.
                t = temp.Copy();
                temp.Dispose();
                GC.Collect();
                FecharCon();
                return true;
            }
            catch(Exception e)
            {
                // The connection is closed on failure too, so no open connection stays behind.
                FecharCon();
                msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows on a new connection and closes it afterwards; true
        /// means the statement ran without throwing.
        /// </summary>
        public static bool Executar (string query)
        {
            try
            {
                if (!AbrirCon())
                {
                    return false;
                }

                Task.Run(() =>
                {
                    CMD = new MySqlCommand(query, Connection);
                    CMD.ExecuteNonQuery();
                    CMD.Dispose();
                }).Wait();
                FecharCon();
                return true;
            }
            catch(Exception e)
            {
                FecharCon();
                msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the 16-byte MD5 of the UTF-8 bytes as 32 uppercase hex characters, or an empty
        /// string on error.
        /// </summary>
        public static string HashMD5(string entrada)
        {
            try
            {
                MD5 md5Hash = MD5.Create();
                byte[] data = md5Hash.ComputeHash(UTF8Encoding.UTF8.GetBytes(entrada));
                StringBuilder saida = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    // X2 writes each byte as two uppercase hex digits, so byte 10 becomes "0A" and
                    // byte 255 becomes "FF".
                    saida.Append(data[i].ToString("X2"));
                }

                return saida.ToString();
            }
            catch(Exception e)
            {
                msg = e.Message;
                return "";
            }
        }
        
    }
}
