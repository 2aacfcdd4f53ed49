/*
 * Drives the app end to end under xUnit: each test sets the stored UID and relaunches the main
 * activity, sends taps and typing through Device.Command, then checks Device.Screen, captured
 * console output or rows read back with Sql. Sql opens a new connection per call from
 * SharedState.ConnectionString, and Linha uses it to seed licence rows. The tests share static
 * state (config.uidapp, SharedState fields, Device's activity and dialog lists), so each one
 * begins with a fresh launch, and those built on Recusado also empty liberacoes first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using MySqlConnector;
using PelsaTra;
using Stubs;
using Xunit;

// The app's jobs, through MainActivity as the device stand-in launches it,
// against the MariaDB that db/start.sh starts (PELSATRA_DB). Nothing here inserts into `apps`.
public class JobsTests
{
    static object Sql(string comando, params object[] valores)
    {
        using var conexao = new MySqlConnection(SharedState.ConnectionString);
        conexao.Open();
        using var cmd = new MySqlCommand(comando, conexao);
        for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// Every seeded row has UID uid-cliente, IdMB MB01 and limit 2027-12-31; the empty default
    /// chave is what ListaPendentesPorRazao shows as pending.
    /// </summary>
    static void Linha(string cnpj, string razao, string sistema, string chave = "") =>
        Sql("INSERT INTO liberacoes (UID, CNPJ, Razao, IdMB, DataLimite, Chave, Sistema) VALUES ('uid-cliente', @p0, @p1, 'MB01', '2027-12-31', @p2, @p3)", cnpj, razao, chave, sistema);

    /// <summary>
    /// The finally restores the previous writer even when the action throws, so a failing step does
    /// not leave later tests writing into this buffer.
    /// </summary>
    static string Capturar(Action acao)
    {
        var antes = Console.Out;
        var saida = new StringWriter();
        Console.SetOut(saida);
        try { acao(); } finally { Console.SetOut(antes); }
        return saida.ToString();
    }

    /// <summary>
    /// The UID is saved with config.Gravar before Device.Launch; PrimeiroInicioPedeCadastro shows
    /// that an empty one ends up replaced by a new GUID.
    /// </summary>
    static Activity Iniciar(string uid)
    {
        config.uidapp = uid;
        config.Gravar(new ainput());
        return Device.Launch();
    }

    // The refused start that every job past the access check begins behind.
    static Activity Recusado()
    {
        // Emptying the table leaves the list holding only the rows each test then adds with Linha.
        Sql("DELETE FROM liberacoes");
        var activity = Iniciar("uid-de-teste");
        // Closes the refusal dialog; Command sends taps to the last dialog over the top activity,
        // so until then nothing beneath can be reached.
        Device.Command("tap button_ok");
        return activity;
    }

    static void Listar(Activity activity) =>
        activity.GetType().GetMethod("ListarPendentes", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, null);

    static void Pesquisar(Activity activity, string texto)
    {
        // The prompt is set before ainput starts, and the next assertion expects it as that
        // screen's first text.
        SharedState.textomsg = "CNPJ ou Nome para Consultar";
        activity.StartActivityForResult(new Intent(activity, typeof(ainput)), 1);
        Assert.Contains("== ainput ==\nCNPJ ou Nome para Consultar\n", Device.Screen());
        Device.Command("type edittext_input " + texto);
        Device.Command("tap button_ok");
    }

    [Fact]
    public void PrimeiroInicioPedeCadastro()
    {
        string saida = Capturar(() => Iniciar(""));
        string uid = config.uidapp;
        Assert.True(Guid.TryParse(uid, out _));
        Assert.Contains("To: desenvolvimento@fornecedor.example\nSubject: PEDIDO DE CADASTRO DE APP\nUID da app: " + uid, saida);
        Assert.Contains("Pedida liberação para " + uid, Device.Screen());
        // Clearing the field and reloading with config.Init proves the new UID was persisted, not
        // just kept in memory.
        config.uidapp = "";
        config.Init(new ainput());
        Assert.Equal(uid, config.uidapp);
    }

    [Fact]
    public void InicioSemAcessoRecusaEPedeDeNovo()
    {
        string saida = Capturar(() => Iniciar("uid-de-teste"));
        Assert.Contains("SEM ACESSO LIBERADO...", Device.Screen());
        Assert.Contains("Subject: PEDIDO DE CADASTRO DE APP\nUID da app: uid-de-teste", saida);
        Assert.DoesNotContain("(dialog closed)", saida);
    }

    [Fact]
    public void BancoInacessivelMostraOErro()
    {
        string conexao = SharedState.ConnectionString;
        // Port 1 makes the connection fail; the string is static and shared by every test, so the
        // finally must put the real one back.
        SharedState.ConnectionString = "Server=127.0.0.1;Port=1;Database=licencas_db;Uid=pelsatra;Password=pelsatra";
        try
        {
            string saida = Capturar(() => Iniciar("uid-de-teste"));
            Assert.Contains("(dialog closed) Unable to connect", saida);
            Assert.Contains("SEM ACESSO LIBERADO...", Device.Screen());
            Device.Command("tap button_ok");
            Listar(Device.Top);
            Assert.Contains("Unable to connect", Device.Screen());
        }
        finally
        {
            SharedState.ConnectionString = conexao;
        }
    }

    [Fact]
    public void EncerrarFechaOAppAntesEDepoisDaChecagem()
    {
        // The empty UID takes the first-start path, the other a refused known UID; in both, one OK
        // and then bencerrar must leave no activity.
        foreach (var uid in new[] { "", "uid-de-teste" })
        {
            Iniciar(uid);
            Device.Command("tap button_ok");
            Device.Command("tap bencerrar");
            Assert.Null(Device.Top);
        }
    }

    [Fact]
    public void MensagemMostraEFechaNoOk()
    {
        SharedState.MessageShow(Recusado(), "Mensagem de teste");
        Assert.EndsWith("== dialog ==\nMensagem de teste\n[button_ok] OK\n", Device.Screen());
        Device.Command("tap button_ok");
        Assert.DoesNotContain("Mensagem de teste", Device.Screen());
    }

    [Fact]
    public async System.Threading.Tasks.Task EntradaGuardaARespostaSemEspacos()
    {
        await SharedState.InputShow(Recusado(), "Digite o valor");
        Assert.Contains("== dialog ==\nDigite o valor\n", Device.Screen());
        // Command splits into at most three words, so the spaces around valor stay in the typed
        // text, and the assertion below shows the stored answer is trimmed.
        Device.Command("type edittext_input   valor  ");
        Device.Command("tap button_ok");
        Assert.Equal("valor", SharedState.resposta);
        Assert.DoesNotContain("Digite o valor", Device.Screen());
    }

    [Fact]
    public void ListaPendentesPorRazao()
    {
        var activity = Recusado();
        Linha("11222333000181", "Beta Ltda", "Vendas");
        Linha("22333444000155", "Alfa Comercio", "Estoque");
        Linha("33444555000122", "Gama SA", "Fiscal", "CHAVEJAGERADA");
        Listar(activity);
        // Alfa is listed before Beta though inserted after it, Gama is left out because it already
        // has a key, and dates read as dd/MM/yyyy.
        Assert.EndsWith("lpedidos:\n  0: 22333444000155 | Alfa Comercio | 31/12/2027 | Estoque\n  1: 11222333000181 | Beta Ltda | 31/12/2027 | Vendas\n", Device.Screen());
    }

    [Fact]
    public void PesquisaPorNome()
    {
        var activity = Recusado();
        Linha("22333444000155", "Beta Ltda", "Vendas");
        Linha("11222333000181", "Alfa Comercio", "Estoque", "CHAVEJAGERADA");
        // Alfa is found although it already has a key, so search, unlike the pending list, does
        // not filter on Chave.
        Pesquisar(activity, "  Comercio  ");
        Assert.EndsWith("lpedidos:\n  0: 11222333000181 | Alfa Comercio | 31/12/2027 | Estoque\n", Device.Screen());
    }

    [Fact]
    public void PesquisaComEspacosPrefixoDeCnpjERespostaVazia()
    {
        var activity = Recusado();
        Linha("11222333000181", "Alfa Comercio", "Estoque");
        // Expected here: a blank answer lists nothing, 222333 from inside the CNPJ finds nothing,
        // Alfa ercio still matches despite the gap, and 112223 matches as a CNPJ prefix.
        Pesquisar(activity, "   ");
        Assert.EndsWith("lpedidos:\n", Device.Screen());
        Pesquisar(activity, "222333");
        Assert.EndsWith("lpedidos:\n", Device.Screen());
        Pesquisar(activity, "Alfa ercio");
        Assert.Contains("  0: 11222333000181 | Alfa Comercio", Device.Screen());
        Pesquisar(activity, "112223");
        Assert.Contains("  0: 11222333000181 | Alfa Comercio", Device.Screen());
    }

    [Fact]
    public void AbrirLicencaEVoltarAosPendentes()
    {
        var activity = Recusado();
        Linha("11222333000181", "Alfa Comercio", "Estoque");
        Listar(activity);
        Device.Command("item 0");
        Assert.EndsWith("== dialog ==\nCNPJ: 11222333000181\nRazão: Alfa Comercio\nVencimento: 31/12/2027\nSistema: Estoque\n[bpesquisa] Gerar chave\n[bpendente] Voltar\n", Device.Screen());
        // The row added while the dialog is open shows only after Voltar, proving bpendente
        // reloads the list rather than just closing the dialog.
        Linha("22333444000155", "Beta Ltda", "Vendas");
        Device.Command("tap bpendente");
        Assert.EndsWith("  1: 22333444000155 | Beta Ltda | 31/12/2027 | Vendas\n", Device.Screen());
    }

    [Fact]
    public void GerarChaveGravaOMd5()
    {
        var activity = Recusado();
        Linha("11222333000181", "Alfa Comercio", "Estoque");
        Listar(activity);
        Device.Command("item 0");
        Device.Command("tap bpesquisa");
        // Expected key: razão, CNPJ, IdMB, UID and the limit as yyyyMMdd joined, then the
        // even-index characters followed by the odd-index ones, hashed with MD5 into upper-case
        // hex; for example abcde becomes acebd.
        string total = "Alfa Comercio11222333000181MB01uid-cliente20271231";
        string trocado = string.Concat(total.Where((c, i) => i % 2 == 0)) + string.Concat(total.Where((c, i) => i % 2 == 1));
        string esperado = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(trocado)));
        Assert.Equal(esperado, Sql("SELECT Chave FROM liberacoes WHERE CNPJ = @p0", "11222333000181"));
        // With its key written, the only row no longer counts as pending, so the list comes back
        // empty.
        Assert.EndsWith("lpedidos:\n", Device.Screen());
    }

    [Fact]
    public void LicencaComChaveNaoTemBotaoDeGerar()
    {
        var activity = Recusado();
        Linha("33444555000122", "Gama SA", "Fiscal", "CHAVEJAGERADA");
        Pesquisar(activity, "Gama");
        Device.Command("item 0");
        Assert.DoesNotContain("Gerar chave", Device.Screen());
        // With the button absent, the tap throws ArgumentException from Device.Command and the
        // seeded key is left unchanged.
        Assert.Throws<ArgumentException>(() => Device.Command("tap bpesquisa"));
        Assert.Equal("CHAVEJAGERADA", Sql("SELECT Chave FROM liberacoes"));
    }
}
