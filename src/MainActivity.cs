/*
 * Runs a license-management screen that first makes sure the device's app UID is registered, then
 * lets the user list or search license rows and generate a key for a pending one. On start, a
 * blank stored UID gets a new GUID, which is saved and mailed out in a registration request, and
 * setup stops there; an unregistered UID also stops setup after a mail request. Both lists run a
 * query into the shared `tabela` field, and `MontarLista` turns it into `SharedState.lista` and
 * binds it to the ListView. Tapping a row stores it in `SharedState.este` and opens a dialog that
 * can write a hash-derived key back to that row.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using System.Collections.Generic;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using System.Data;
using Android.Content;
using Android.Graphics;

namespace PelsaTra
{
    [Activity(Label = "Gerenciador Licenças", Theme = "@style/AppTheme", MainLauncher = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// The close button is wired before the access checks, so the app can still be closed when
        /// setup stops early; the other two buttons get handlers only once access is confirmed.
        /// </summary>
        private Button bencerrar,
            bpendente,
            bpesquisa;

        private ListView lpedidos;

        /// <summary>
        /// Holds the result of the most recent query; `ChecarAcesso` and `MontarLista` dispose it
        /// and set it to null once they have read it.
        /// </summary>
        private DataTable tabela;

        /// <summary>
        /// The single open detail dialog, or null; every path that closes it also disposes and
        /// clears it.
        /// </summary>
        private Dialog dprocessar;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs this before the `Email` calls below, and permission results
            // are passed back to it in `OnRequestPermissionsResult`.
            Platform.Init(this, savedInstanceState);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.activity_main);

            lpedidos = FindViewById<ListView>(Resource.Id.lpedidos);

            bencerrar = FindViewById<Button>(Resource.Id.bencerrar);
            bencerrar.Click += delegate
            {
                FinishAffinity();
            };

            config.Init(this);

            // A blank UID means first run: the new GUID is saved before the request mail is
            // composed, so later launches skip this branch and go to the registration check
            // instead.
            if (config.uidapp.Trim() == "")
            {
                config.uidapp = Guid.NewGuid().ToString().Trim();
                config.Gravar(this);
                
                var t = new List<string> { "desenvolvimento@fornecedor.example" };
                var message = new EmailMessage
                {
                    Subject = "PEDIDO DE CADASTRO DE APP",
                    Body = "UID da app: " + config.uidapp.Trim(),
                    To = t
                };
                Task.Run(() => {
                    Email.ComposeAsync(message);
                }).Wait();

                SharedState.MessageShow(this, "Pedida liberação para " + config.uidapp);
                // Returning here leaves `bpendente` and `bpesquisa` without handlers for this run.
                return;
            }

            // The UID exists but has no row in `apps`, so the same request mail is composed again
            // and setup stops.
            if (!ChecarAcesso())
            {
                SharedState.MessageShow(this, "SEM ACESSO LIBERADO...");
                var t = new List<string> { "desenvolvimento@fornecedor.example" };

                var message = new EmailMessage
                {
                    Subject = "PEDIDO DE CADASTRO DE APP",
                    Body = "UID da app: " + config.uidapp.Trim(),
                    To = t
                };
                Task.Run(() => {
                    Email.ComposeAsync(message);
                }).Wait();
                return;
            }


            bpendente = FindViewById<Button>(Resource.Id.bpendente);
            bpendente.Click += delegate
            {
                ListarPendentes();
            };

            bpesquisa = FindViewById<Button>(Resource.Id.bpesquisa);
            bpesquisa.Click += delegate
            {
                SharedState.textomsg = "CNPJ ou Nome para Consultar";
                // Request code 1 marks this launch so that `OnActivityResult` knows to run the
                // search.
                var intent = new Intent(this, typeof(ainput));
                StartActivityForResult(intent, 1);
            };
            

            // The connection is opened and closed once, only so that a connection failure is
            // reported as soon as the screen opens.
            if (!SharedState.AbrirCon())
            {
                SharedState.MessageShow(this, SharedState.msg);
            }
            SharedState.FecharCon();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            GC.Collect();

            // `resultCode` is not checked; the search runs only for request 1 when
            // `SharedState.resposta` is not blank.
            if (requestCode == 1 && SharedState.resposta.Trim() != "")
            {
                ConsultarLicencas();
            }
        }

        /// <summary>
        /// Returns true only when the query succeeds and returns at least one row for this UID; a
        /// query error or an exception shows a message and returns false.
        /// </summary>
        private bool ChecarAcesso()
        {
            try
            {
                string comando;
                // The UID sits inside a single-quoted SQL literal, so backslashes are doubled and
                // single quotes are doubled before it is inserted.
                comando = "SELECT * FROM apps WHERE UID = '" + config.uidapp.Trim().Replace("\\", "\\\\").Replace("'", "''") + "';";


                if (!SharedState.ReadQuery(comando, ref tabela))
                {
                    SharedState.MessageShow(this, SharedState.msg);
                    return false;
                }

                // Zero rows means this UID has not been registered.
                if (tabela.Rows.Count < 1)
                {
                    tabela.Dispose();
                    tabela = null;
                    return false;
                }
                tabela.Dispose();
                tabela = null;

                return true;
            }
            catch (Exception ex)
            {
                SharedState.MessageShow(this, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Pending means the `Chave` column is still an empty string; rows are sorted by company
        /// name.
        /// </summary>
        private void ListarPendentes()
        {
            try
            {
                string comando;
                comando = "SELECT * FROM liberacoes WHERE (Chave = '') ORDER BY Razao;";


                if (!SharedState.ReadQuery(comando,ref tabela))
                {
                    SharedState.MessageShow(this, SharedState.msg);
                    return;
                }

                MontarLista();

            }
            catch(Exception ex)
            {
                SharedState.MessageShow(this, ex.Message);
            }
        }

        /// <summary>
        /// Builds a prefix match on CNPJ and a contains match on company name from the typed text.
        /// </summary>
        private void ConsultarLicencas()
        {
            try
            {
                if(SharedState.resposta.Trim() == "")
                {
                    return;
                }
                string com;
                string valor;
                valor = SharedState.resposta.Trim();
                // Spaces become `%` wildcards, so "ACME LTDA" becomes `Razao LIKE '%ACME%LTDA%'`
                // and matches "ACME" followed anywhere later by "LTDA"; the CNPJ test becomes
                // `CNPJ LIKE 'ACME%LTDA%'`.
                valor = valor.Replace(" ", "%");
                valor = valor.Replace("\\", "\\\\").Replace("'", "''");
                com = "SELECT * FROM liberacoes WHERE ((CNPJ LIKE '" + valor + "%') OR (Razao LIKE '%" + valor + "%')) ORDER BY Razao;";

                if(!SharedState.ReadQuery(com,ref tabela))
                {
                    SharedState.MessageShow(this, SharedState.msg);
                    return;
                }

                MontarLista();
            }
            catch(Exception ex)
            {
                SharedState.MessageShow(this, ex.Message);
            }
        }

        /// <summary>
        /// Reads the columns ID, UID, CNPJ, Razao, IdMB, DataLimite, Chave and Sistema by name from
        /// each row of `tabela`.
        /// </summary>
        private void MontarLista()
        {
            try
            {
                int i;
                SharedState.lista = new List<itens>();
                for(i = 0; i < tabela.Rows.Count;i++)
                {
                    var temp = new itens();
                    // If `long.Parse` or `DateTime.Parse` rejects a row, the loop stops, the
                    // exception message is shown and the adapter is not replaced.
                    temp.Id = long.Parse(tabela.Rows[i]["ID"].ToString());
                    temp.Uid = tabela.Rows[i]["UID"].ToString().Trim();
                    temp.CompanyTaxId = tabela.Rows[i]["CNPJ"].ToString().Trim();
                    temp.CompanyName = tabela.Rows[i]["Razao"].ToString().Trim();
                    temp.MbCode = tabela.Rows[i]["IdMB"].ToString().Trim();
                    temp.limite = DateTime.Parse(tabela.Rows[i]["DataLimite"].ToString());
                    temp.chave = tabela.Rows[i]["Chave"].ToString().Trim();
                    temp.sistema = tabela.Rows[i]["Sistema"].ToString().Trim();

                    SharedState.lista.Add(temp);
                }
                tabela.Dispose();
                tabela = null;
                GC.Collect();

                // The row-click handler is added only the first time an adapter is set; later
                // refreshes only swap the adapter, so one tap never runs the handler twice.
                bool primeira = lpedidos.Adapter == null;
                lpedidos.Adapter = new itensAdapter(this, SharedState.lista);
                if (!primeira)
                {
                    return;
                }
                lpedidos.ItemClick += (s, e) =>
                {
                    // The tap position indexes `SharedState.lista`, which is the same list the new
                    // adapter was built from.
                    SharedState.este = SharedState.lista[e.Position];
                    ProcessarPendente();
                };
            }
            catch (Exception e)
            {
                SharedState.MessageShow(this, e.Message);
            }
        }

        private void ProcessarPendente()
        {
            try
            {
                // Any earlier dialog is dismissed and disposed first, so at most one detail dialog
                // is open.
                if (dprocessar != null)
                {
                    dprocessar.Dismiss();
                    dprocessar.Dispose();
                    dprocessar = null;
                }
                dprocessar = new Dialog(this);
                dprocessar.SetContentView(Resource.Layout.lprocessar);
                dprocessar.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
                dprocessar.Show();

                var te1 = dprocessar.FindViewById<TextView>(Resource.Id.te1);
                var te2 = dprocessar.FindViewById<TextView>(Resource.Id.te2);
                var te3 = dprocessar.FindViewById<TextView>(Resource.Id.te3);
                var te4 = dprocessar.FindViewById<TextView>(Resource.Id.te4);

                te1.Text = "CNPJ: " + SharedState.este.CompanyTaxId;
                te2.Text = "Razão: " + SharedState.este.CompanyName;
                // Shown as day/month/year; the key input below uses the same date as yyyyMMdd.
                te3.Text = "Vencimento: " + SharedState.este.limite.ToString("dd/MM/yyyy");
                te4.Text = "Sistema: " + SharedState.este.sistema;

                // The dialog layout has its own views with the ids `bpendente` and `bpesquisa`:
                // the first closes the dialog and reloads the pending list, the second generates
                // the key.
                var bf = dprocessar.FindViewById<Button>(Resource.Id.bpendente);
                bf.Click += delegate {
                    dprocessar.Dismiss();
                    dprocessar.Dispose();
                    dprocessar = null;
                    ListarPendentes();
                };
                var bc = dprocessar.FindViewById<Button>(Resource.Id.bpesquisa);
                // The generate action is wired only for rows without a key; for rows that have one
                // the button is hidden but keeps its space in the layout.
                if (SharedState.este.chave.Trim() == "")
                {
                    bc.Click += delegate {
                        try
                        {
                            string p1 = "";
                            string p2 = "";
                            // Key input: company name, CNPJ, IdMB code and UID, each trimmed,
                            // followed by the due date as yyyyMMdd.
                            string total = SharedState.este.CompanyName.Trim() + SharedState.este.CompanyTaxId.Trim() + SharedState.este.MbCode.Trim() + SharedState.este.Uid.Trim() + SharedState.este.limite.ToString("yyyyMMdd");
                            int i;
                            for(i = 0; i < total.Length; i++)
                            {
                                // Characters at even positions go to `p2` and those at odd
                                // positions to `p1`, and then `p2` comes first; for example "AB12"
                                // gives p2 = "A1" and p1 = "B2", so the result is "A1B2".
                                if(i % 2 == 0)
                                {
                                    p2 += total.Substring(i, 1);
                                }
                                else
                                {
                                    p1 += total.Substring(i, 1);
                                }
                            }
                            
                            total = p2 + p1;
                            total = total.Trim();
                            // `p1` is reused for the hash; an empty result is treated as a failure
                            // and shows `SharedState.msg`.
                            p1 = SharedState.HashMD5(total);
                            if (p1.Trim() != "")
                            {
                                // The key is written to the row by its numeric ID, so only the
                                // selected record changes.
                                p2 = "UPDATE liberacoes SET Chave = '" + p1.Trim() + "' WHERE ID = " + SharedState.este.Id.ToString() + ";";
                                if (!SharedState.Executar(p2))
                                {
                                    Task.Run(() => {
                                        SharedState.MessageShow(this, SharedState.msg);
                                    }).Wait();
                                }
                            }
                            else
                            {
                                Task.Run(() => {
                                    SharedState.MessageShow(this, SharedState.msg);
                                }).Wait();
                            }
                        }
                        catch (Exception ex)
                        {
                            Task.Run(() => {
                                SharedState.MessageShow(this, ex.Message);
                            }).Wait();
                        }
                        // The dialog closes and the pending list reloads whether or not the update
                        // worked; a row that received its key no longer matches `Chave = ''` and
                        // leaves the list.
                        dprocessar.Dismiss();
                        dprocessar.Dispose();
                        dprocessar = null;
                        ListarPendentes();
                    };
                }
                else
                {
                    bc.Visibility = Android.Views.ViewStates.Invisible;
                }
            }
            catch (Exception ex)
            {
                SharedState.MessageShow(this, ex.Message);
            }
        }
    }
}
