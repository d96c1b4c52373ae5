// A tela do aplicativo abre o módulo da configuração padrão; o módulo inicia e finaliza o seu controlador.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Void = Solribex.Void;

namespace Silvicultura.Testes;

/// <summary>
/// Each test builds a fresh Ambiente, stores a default configuration through the repository, and
/// pushes the application screen itself rather than going through the start screen.
/// </summary>
public class AplicativoTests
{
    // Grava a configuração padrão do dispositivo no cadastro, como a tela de seleção de configuração do shell.
    private static async Task GuardarConfiguracaoPadrao(Ambiente ambiente, int valor)
    {
        var bus = ambiente.Obter<Bus>();
        var dispositivo = ambiente.Maquina.Dispositivo;
        // A failed read fails the test before anything is written, and the record obtained there
        // is the one that is changed and saved.
        Assert.True((await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(bus, dispositivo, dispositivo)).TryGetValue(out var registro, out _));
        // The identity pairs the Silvicultura application with the configuration number, so valor
        // 2 selects configuration 2 of that application.
        registro.ConfiguracaoPadrao = new IdentidadeConfiguracaoAplicativo(FabricaIdentidadeAplicativo.Silvicultura, valor);
        Assert.Equal(AvisosDispositivoAplicativo.Ok, await RepositorioDispositivoAplicativoSilvicultura.Alterar(bus, dispositivo, registro));
    }

    // Empilha a tela do aplicativo como a tela inicial faz (BtnNavegacao).
    private static Task<Void> AbrirAplicativo(Ambiente ambiente) =>
        ambiente.Navegacao.PushAsync(ambiente.Obter<Factory<PresenterBase<ModeloApresentacaoOpcoesControladorSilvicultura, Void, Void>>>().Create());


    /// <summary>
    /// Each row pairs a stored default configuration with the module type expected on top: 2 gives
    /// the simulated Sensor de Muda, and 4 gives Irrigação Bloco de Válvulas.
    /// </summary>
    [Theory]
    [InlineData(2, typeof(ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado))]
    [InlineData(4, typeof(ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas))]
    public async Task Aplicativo_AbreOModuloDaConfiguracaoPadraoComASessao(int configuracao, Type modulo)
    {
        using var ambiente = new Ambiente();
        await GuardarConfiguracaoPadrao(ambiente, configuracao);

        // The push is not awaited because its task stays pending while the application is open, as
        // the last test shows by waiting for it only after BtnVoltar.
        _ = AbrirAplicativo(ambiente);

        // The wait is on the common base type, so the next assertion checks which subclass
        // actually opened.
        var tela = await ambiente.Topo<ModeloApresentacaoConfiguracaoSilvicultura>();
        Assert.IsAssignableFrom(modulo, tela);
        Assert.Equal(ambiente.Maquina.SessaoAtiva, tela.ModeloAplicacaoControladorSilvicultura.SessaoDoDispositivo.Identidade);
    }

    [Fact]
    public async Task Aplicativo_SemDispositivoAplicativo_AvisaEVolta()
    {
        using var ambiente = new Ambiente();
        // Uma sessão de um dispositivo que o cadastro não conhece: o registro do aplicativo não se obtém.
        var maquina = ambiente.Maquina;
        // The key, the session number and the command stay the same. Only the device in the
        // identity becomes 99, and Configuracao falls back to its default.
        maquina.Sessoes[maquina.SessaoAtiva] = new SessaoDoDispositivo
        {
            Identidade = new(new(99), maquina.SessaoAtiva.Valor),
            Comando = maquina.Sessoes[maquina.SessaoAtiva].Comando,
        };

        var aberto = AbrirAplicativo(ambiente);

        // Here the push task itself is awaited, because the screen is expected to warn and close
        // on its own.
        await Ambiente.Esperar(() => aberto.IsCompleted);
        // The warning is read from the writer that Ambiente attaches to MessageDialog. A null top
        // means nothing was left on the navigation stack.
        Assert.Contains("Dispositivo Aplicativo Nao Cadastrado", ambiente.Dialogos.ToString());
        Assert.Null(ambiente.Navegacao.Topo);
    }

    [Fact]
    public async Task Modulo_IniciaOControlador_FuncaoVoltarOPara_EBtnVoltarSaiDoAplicativo()
    {
        using var ambiente = new Ambiente();
        // Configuration 1 opens the non-simulated Sensor de Muda module.
        await GuardarConfiguracaoPadrao(ambiente, 1);
        var aberto = AbrirAplicativo(ambiente);

        var modulo = await ambiente.Topo<ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda>();
        var controlador = modulo.ModeloAplicacaoControladorSilvicultura;
        var monitor = modulo.MonitorDispositivos;
        // The controller starts asynchronously after the module appears, so it is polled for
        // before its status is read.
        await Ambiente.Esperar(() => controlador.Controlador != null);
        Assert.True(controlador.Controlador.StatusControlador.Status);
        Assert.Equal(controlador.Identidade, monitor.MonitorDispositivosTrabalhando.Selecionado?.Identidade);
        Assert.Equal(controlador.Identidade, Assert.Single(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao).Identidade);

        // FuncaoVoltar is expected to stop the controller and clear both monitor lists while
        // keeping the application screen open.
        await modulo.FuncaoVoltar();

        await Ambiente.Esperar(() => controlador.Controlador == null);
        Assert.Null(monitor.MonitorDispositivosTrabalhando.Selecionado);
        Assert.Empty(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
        var aplicativo = await ambiente.Topo<ModeloApresentacaoOpcoesControladorSilvicultura>();

        // Only BtnVoltar leaves the application, and that is what completes the push task started
        // above.
        aplicativo.BtnVoltar.Execute(null);
        await Ambiente.Esperar(() => aberto.IsCompleted);
        Assert.Null(ambiente.Navegacao.Topo);
    }
}
