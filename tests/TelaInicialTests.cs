// Os trabalhos da tela inicial e das telas de instalação e de dados do trabalho, pela composição do início.
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarTrabalho;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;

namespace Silvicultura.Testes;

/// <summary>
/// Drives the silviculture start screen as the shell opens it. Abrir starts the application without
/// awaiting it and waits until the start screen is on top of Ambiente.Navegacao. Tests then press
/// its buttons and follow the screens pushed and popped on that stack. EscolherConfiguracao goes
/// through configuration choice and back. Other tests pick a job on the job-management screen and
/// check it reaches the active session, or check that cancelling, double taps and back buttons
/// leave the expected top screen.
/// </summary>
public class TelaInicialTests
{
    // O shell abre o aplicativo: a tela inicial fica no topo da navegação.
    private static Task<ModeloApresentacaoTelaInicialSilvicultura> Abrir(Ambiente ambiente)
    {
        // The Iniciar task is discarded so the application keeps running; the back-button test
        // keeps it instead to watch it finish.
        _ = ambiente.Iniciar();
        return ambiente.Topo<ModeloApresentacaoTelaInicialSilvicultura>();
    }


    // BtnConfiguracao e a escolha na tela do shell: grava a configuração padrão do dispositivo.
    private static async Task EscolherConfiguracao(Ambiente ambiente, ModeloApresentacaoTelaInicialSilvicultura tela, int valor)
    {
        tela.BtnConfiguracao.Execute(null);
        var selecao = await ambiente.Topo<ModeloApresentacaoSelecaoConfiguracao>();
        // The configuration list may still be empty when the screen appears, so selecting before
        // it fills would find nothing.
        await Ambiente.Esperar(() => selecao.Configuracoes.Length > 0);
        await selecao.Selecionar(valor);
        // Returns only once the start screen is back on top.
        await ambiente.Topo<ModeloApresentacaoTelaInicialSilvicultura>();
    }

    [Theory]
    [InlineData(1, "Sensor De Muda")]
    [InlineData(2, "Subsolagem")]
    [InlineData(3, "Marcador de Covas")]
    [InlineData(4, "Irrigação Bloco de Válvulas")]
    public async Task BtnConfiguracao_ConfiguracaoEscolhidaApareceEmObterStrings(int valor, string nome)
    {
        using var ambiente = new Ambiente();
        var tela = await Abrir(ambiente);

        await EscolherConfiguracao(ambiente, tela, valor);
        // ObterStrings fills the names asynchronously, hence the wait on NomeDoAplicativo below;
        // values 1 to 4 map to the module names in the data rows.
        tela.ObterStrings();

        await Ambiente.Esperar(() => tela.NomeDoAplicativo == nome);
        Assert.True(tela.IsAplicativoEnabled);
        Assert.Equal("Ana Souza", tela.NomeOperador);
        Assert.Equal("Trator Florestal 01", tela.NomeSilvicultura);
    }

    [Fact]
    public async Task SemConfiguracao_ObterStringsPedeTipoDeControlador_EBtnInstalarNaoAbreNada()
    {
        using var ambiente = new Ambiente();
        var tela = await Abrir(ambiente);

        tela.ObterStrings();
        await Ambiente.Esperar(() => tela.NomeDoAplicativo != null);
        // Without a chosen configuration the screen asks for a controller type and keeps the
        // application disabled.
        Assert.Equal("Selecione Tipo de Controlador", tela.NomeDoAplicativo);
        Assert.False(tela.IsAplicativoEnabled);

        tela.BtnInstalar.Execute(null);
        // The 50 ms pause gives any push time to happen; the start screen must still be on top.
        await Task.Delay(50);
        Assert.Same(tela, ambiente.Navegacao.Topo);
    }

    [Fact]
    public async Task BtnNavegacao_GravaOTrabalhoNaSessao_EAbreOAplicativo()
    {
        using var ambiente = new Ambiente();
        var tela = await Abrir(ambiente);

        tela.BtnNavegacao.Execute(null);
        var gerenciamento = await ambiente.Topo<ModeloApresentacaoGerenciamentoTrabalho>();
        // Choosing this job is expected to record its identity both in the active session command
        // and in the options screen's device session.
        await gerenciamento.Selecionar("Talhão 7");

        // O aplicativo abre e, com a configuração padrão (0), empilha a tela do módulo.
        await ambiente.Topo<ModeloApresentacaoConfiguracao>();
        // The job is looked up by name, and Assert.Single requires exactly one job with that name.
        var trabalho = Assert.Single(ambiente.Maquina.Trabalhos, t => t.Nome == "Talhão 7").Identidade;
        Assert.Equal(trabalho, ambiente.Maquina.Sessoes[ambiente.Maquina.SessaoAtiva].Comando.IdentidadeTrabalho);
        var aplicativo = ambiente.Obter<ModeloApresentacaoOpcoesControladorSilvicultura>();
        Assert.Equal(trabalho, aplicativo.SessaoDoDispositivo.Comando.IdentidadeTrabalho);
    }

    // Dois toques seguidos no botão abrem a tela de trabalhos uma vez só.
    [Fact]
    public async Task BtnNavegacao_DoisToquesSeguidos_EmpilhamUmaSoTela()
    {
        using var ambiente = new Ambiente();
        var tela = await Abrir(ambiente);
        var empilhadas = 0;
        // Only top changes that land on the job-management screen are counted.
        ambiente.Navegacao.TopoAlterado += (_, _) => empilhadas += ambiente.Navegacao.Topo is ModeloApresentacaoGerenciamentoTrabalho ? 1 : 0;

        tela.BtnNavegacao.Execute(null);
        tela.BtnNavegacao.Execute(null);

        await ambiente.Topo<ModeloApresentacaoGerenciamentoTrabalho>();
        // The pause gives a possible second push time to show up before counting.
        await Task.Delay(50);
        Assert.Equal(1, empilhadas);
    }

    [Fact]
    public async Task BtnNavegacao_SemTrabalhoEscolhido_NadaMais()
    {
        using var ambiente = new Ambiente();
        var tela = await Abrir(ambiente);

        tela.BtnNavegacao.Execute(null);
        var gerenciamento = await ambiente.Topo<ModeloApresentacaoGerenciamentoTrabalho>();
        // Cancelling must return to the start screen with no job in the session and no device
        // session on the options screen.
        await gerenciamento.Cancelar();

        await ambiente.Topo<ModeloApresentacaoTelaInicialSilvicultura>();
        await Task.Delay(50);
        Assert.Same(tela, ambiente.Navegacao.Topo);
        Assert.Null(ambiente.Maquina.Sessoes[ambiente.Maquina.SessaoAtiva].Comando.IdentidadeTrabalho);
        Assert.Null(ambiente.Obter<ModeloApresentacaoOpcoesControladorSilvicultura>().SessaoDoDispositivo);
    }

    [Fact]
    public async Task BtnInstalar_AbreInstalacao_DadosDoTrabalho_EComandoVoltarVolta()
    {
        using var ambiente = new Ambiente();
        var tela = await Abrir(ambiente);
        // Configuration 3 enables the application, which BtnInstalar needs to open the
        // installation screen.
        await EscolherConfiguracao(ambiente, tela, 3);
        tela.ObterStrings();
        await Ambiente.Esperar(() => tela.IsAplicativoEnabled);

        tela.BtnInstalar.Execute(null);
        var instalacao = await ambiente.Topo<ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura>();
        instalacao.BtnDadosTrabalho.Execute(null);
        var gerenciamento = await ambiente.Topo<ModeloApresentacaoGerenciamentoTrabalho>();
        await gerenciamento.Selecionar("Talhão 7");
        var dados = await ambiente.Topo<ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura>();

        // Each ComandoVoltar pops one screen, and Assert.Same shows the earlier instances come
        // back rather than new ones.
        dados.ComandoVoltar.Execute(null);
        Assert.Same(instalacao, await ambiente.Topo<ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura>());
        instalacao.ComandoVoltar.Execute(null);
        Assert.Same(tela, await ambiente.Topo<ModeloApresentacaoTelaInicialSilvicultura>());
    }

    [Theory]
    [InlineData("BtnVoltar")]
    [InlineData("BtnGerenciar")]
    public async Task BtnVoltarEBtnGerenciar_SaemDaTelaInicial(string botao)
    {
        using var ambiente = new Ambiente();
        var aplicativo = ambiente.Iniciar();
        var tela = await ambiente.Topo<ModeloApresentacaoTelaInicialSilvicultura>();

        (botao == "BtnVoltar" ? tela.BtnVoltar : tela.BtnGerenciar).Execute(null);

        // Both buttons are expected to end the application task and leave navigation with nothing
        // on top.
        await Ambiente.Esperar(() => aplicativo.IsCompleted);
        Assert.Null(ambiente.Navegacao.Topo);
    }
}
