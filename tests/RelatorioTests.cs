// As abas de relatório (indicadores e lista de alarmes), pela composição do início.
using System.Globalization;
using Solribex.Dominio.Mensagens.ModuloValores;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.TimeDate;

namespace Silvicultura.Testes;

public class RelatorioTests
{
    [Fact]
    public async Task Indicadores_MostramAParteDeCadaTempoAcumuladoPeloControlador()
    {
        using var ambiente = new Ambiente();
        // Opening the Sensor de Muda module gives the test the controller whose accumulated times
        // are compared below.
        var controlador = await AbrirSensorDeMuda(ambiente);
        // The report gets the monitor and is started before any reading is sent, so it sees every
        // change.
        var relatorio = AbrirRelatorio(ambiente);

        // O controlador começa ligado: só tempo produtivo.
        await RelatarAte(ambiente, habilitado: true, kmh: 0, () => relatorio.PocentagemTrabalhado.Value > 0);
        // With only enabled readings at 0 km/h, all the time is productive: 100, 0 and 0.
        Assert.Equal(100, relatorio.PocentagemTrabalhado.Value);
        Assert.Equal(0, relatorio.PocentagemParado.Value);
        Assert.Equal(0, relatorio.PocentagemTranslado.Value);

        // Desligado e andando: tempo em translado.
        await RelatarAte(ambiente, habilitado: false, kmh: 10, () => relatorio.PocentagemTranslado.Value > 0);
        // O relatório só acompanha variações acima de 1 s, daí a folga contra os tempos do controlador.
        var indicadores = controlador.Indicadores;
        // The controller's productive share of productive plus transit time. For example, 30 s
        // productive and 10 s in transit give 75.
        var produtivo = 100 * indicadores.TempoProdutivo.Value / (indicadores.TempoProdutivo.Value + indicadores.TempoEmTranslado.Value);
        // No idle time is expected, because neither phase was disabled while standing still.
        Assert.Equal(0, indicadores.TempoImprodutivo);
        // The report must lie within 5 points of the controller's share and strictly between the
        // two extremes, since both states have taken time.
        Assert.InRange(relatorio.PocentagemTrabalhado.Value, produtivo - 5, produtivo + 5);
        Assert.InRange(relatorio.PocentagemTrabalhado.Value, 1, 99);
        Assert.Equal(0, relatorio.PocentagemParado.Value);
        // With no stopped time, worked and transit must add up to 100, to 1 decimal.
        Assert.Equal(100, relatorio.PocentagemTrabalhado.Value + relatorio.PocentagemTranslado.Value, 1);
    }

    [Fact]
    public async Task ListaDeAlarmes_TrazAsOcorrenciasDoCatalogoCompletaEResumida()
    {
        using var ambiente = new Ambiente();
        await AbrirSensorDeMuda(ambiente);
        var cultura = CultureInfo.CurrentCulture;
        // Forced to pt-BR so that the catalogue names come out in Portuguese.
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        try
        {
            await ambiente.Maquina.ReportarAlarme(2);
            // Alarm 9 is not in the catalogue, so only alarm 2 shows in the catalogue list.
            await ambiente.Maquina.ReportarAlarme(9); // fora do catálogo
            var relatorio = ambiente.Obter<ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda>();
            relatorio.SetMonitorDispositivos(ambiente.Obter<MonitorDispositivos>());

            await relatorio.CarregarTodosAlarmes();

            // The full alarm list is expected to hold 4 entries after the two reports.
            Assert.Equal(4, relatorio.ListaAlarmes.Count);
            // The date of the first recorded occurrence, which both catalogue entries must carry.
            var ocorrencia = ambiente.Maquina.ApontamentosAlarme[0].Identidade.DataHora;
            // The catalogue list holds alarm 2 twice, as a complete entry and as a summary, with
            // the same name and date.
            Assert.Collection(relatorio.ListaBibliotecaAlarmes,
                completo => Assert.Equal((new IdentidadeAlarme(2), "Velocidade acima do limite", ocorrencia), (completo.IdentidadeAlarme, completo.TipoAlarme, completo.DataOcorrencia)),
                resumido => Assert.Equal((new IdentidadeAlarme(2), "Velocidade acima do limite", ocorrencia), (resumido.IdentidadeAlarme, resumido.TipoAlarme, resumido.DataOcorrencia)));
        }
        finally
        {
            // The culture is restored in finally so that a failure here cannot change the culture
            // of later tests.
            CultureInfo.CurrentCulture = cultura;
        }
    }

    /// <summary>
    /// pt-BR, es-AR and en-US each pick their own translation. fr-FR has none and gets the English
    /// name.
    /// </summary>
    [Theory]
    [InlineData("pt-BR", "Pressão de água baixa")]
    [InlineData("es-AR", "Presión de agua baja")]
    [InlineData("en-US", "Low water pressure")]
    [InlineData("fr-FR", "Low water pressure")]
    public void BibliotecaAlarme_NomeNaCulturaAtualOuEmIngles(string nomeCultura, string esperado)
    {
        var cultura = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(nomeCultura);
        try
        {
            var alarme = new BibliotecaAlarme(new IdentidadeAlarme(3),
                new TraducoesNome("Pressão de água baixa", "Presión de agua baja", "Low water pressure"),
                CoarseSolribexEpochDateTime.Now);

            Assert.Equal(esperado, alarme.TipoAlarme);
        }
        finally
        {
            CultureInfo.CurrentCulture = cultura;
        }
    }

    [Fact]
    public async Task Relatorio_SemControladorEmExecucaoNaoCarregaNada()
    {
        using var ambiente = new Ambiente();
        // Starts the environment without awaiting it and opens no module, so no controller is
        // running.
        _ = ambiente.Iniciar();
        await ambiente.Maquina.ReportarAlarme(2);

        var relatorio = AbrirRelatorio(ambiente);

        Assert.Empty(relatorio.ListaAlarmes);
        Assert.Empty(relatorio.ListaBibliotecaAlarmes);
        // With no controller, all three percentages stay at zero.
        Assert.Equal(0, relatorio.PocentagemTrabalhado.Value + relatorio.PocentagemParado.Value + relatorio.PocentagemTranslado.Value);
    }

    // Como o operador: escolhe a configuração Sensor de Muda, abre um trabalho e o módulo inicia o controlador.
    private static async Task<ModeloAplicacaoControladorSilviculturaSensorDeMuda> AbrirSensorDeMuda(Ambiente ambiente)
    {
        // Sensor de Muda is configuration 1. The controller is read from the composition only
        // after the module has opened.
        await ambiente.AbrirModulo<ModeloApresentacaoSilviculturaSensorDeMuda>(1);
        return ambiente.Obter<ModeloAplicacaoControladorSilviculturaSensorDeMuda>();
    }

    // Como a página do módulo ao mostrar a aba: entrega o monitor e inicia o relatório.
    private static ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda AbrirRelatorio(Ambiente ambiente)
    {
        var relatorio = ambiente.Obter<ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda>();
        relatorio.SetMonitorDispositivos(ambiente.Obter<MonitorDispositivos>());
        // RunOnRunStarting comes after SetMonitorDispositivos, in the same order the page uses.
        relatorio.RunOnRunStarting();
        return relatorio;
    }

    // A eletrônica relata leituras do sensor de muda até a condição valer (o tempo entre leituras vai para o estado vigente).
    private static Task RelatarAte(Ambiente ambiente, bool habilitado, float kmh, Func<bool> condicao) =>
        Ambiente.Esperar(() =>
        {
            // The wait condition is synchronous, so the send is blocked on with Wait. Each
            // evaluation first sends one reading, so time keeps building up in the current state
            // until the condition holds.
            ambiente.Obter<Bus>().Send(new AlterarSensorDigitalDePosicaoManual(ambiente.Maquina.Dispositivo, true,
                FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.SensorDigitalDePosicaoAtividadeDesligada,
                new StatusSensorDigitalDePosicao { EstaHabilitado = habilitado, Velocidade = new KilometrePerHour(kmh) })).Wait();
            return condicao();
        });
}
