// O módulo Sensor de Muda Simulado (configuração padrão 2) — InitializeSensorPosicao, navegação, configuração, opções, mapa e operação.
// O ocultar sozinho de ExibirMenuVista está em SensorDeMudaTests (um só teste longo para as duas navegações).
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado.Configuracao;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using static Silvicultura.Testes.SensorDeMudaTests;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;

namespace Silvicultura.Testes;

public class SensorDeMudaSimuladoTests
{
    /// <summary>
    /// Identity of the simulated position sensor, which must end up as component 0 of section 0.
    /// </summary>
    private static readonly Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados.IdentidadeComponente Posicao =
        IdetidadeComponente(SensorDigitalDePosicaoSimulado.Posicao);

    /// <summary>
    /// Sensor de Muda Simulado is opened as configuration 2.
    /// </summary>
    private static Task<ModeloApresentacaoSilviculturaSensorDeMudaSimulado> AbrirSimulado(Ambiente ambiente) =>
        ambiente.AbrirModulo<ModeloApresentacaoSilviculturaSensorDeMudaSimulado>(2);


    // O último estado que o sensor simulado recebeu: habilitado, posição e velocidade.
    internal static async Task<(bool, Position2D, float)> Sensor(Ambiente ambiente, SensorDigitalDePosicaoSimulado componente)
    {
        var sensores = ambiente.Maquina.SensoresDigitaisDePosicao;
        // Waits until the machine knows the sensor, then reads its last status. This works whether
        // or not the status has already arrived when the call is made.
        await Ambiente.Esperar(() => sensores.ContainsKey(IdetidadeComponente(componente)));
        var status = sensores[IdetidadeComponente(componente)].Status;
        return (status.EstaHabilitado, status.Posicao, status.Velocidade.Value);
    }

    // O registro do controlador de uma sessão anterior: deslocamento do GPS ao sensor e seções.
    internal static async Task Guardar(Ambiente ambiente, double x, double y, params double[] larguras)
    {
        var (bus, dispositivo) = (ambiente.Obter<Bus>(), ambiente.Maquina.Dispositivo);
        // Gets the Sensor de Muda record, or creates it with one section per given width. The
        // assert fails if no record comes back.
        Assert.True((await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus, dispositivo, dispositivo,
            IdentidadeTipoControladorSilvicultura.SensorDeMuda, larguras.Select(l => new Metre(l)).ToArray())).TryGetValue(out var registro, out _));
        // The offset is changed on the returned record and written back with Alterar. For example,
        // 0.4 and −0.2 become the X and Y of the offset.
        registro.Deslocamento = new PositionUtm2D(new Metre(x), new Metre(y));
        await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, dispositivo, registro);
    }

    // Cores das legendas de alarmes e de telemetria pontual do único dispositivo em trabalho.
    internal static (Color, Color) Legendas(MonitorDispositivos monitor)
    {
        // Assert.Single fails unless exactly one device is working. The first value read is the
        // alarm legend colour and the second is the point telemetry legend colour, both at index
        // 0.
        var dispositivo = Assert.Single(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
        return (dispositivo.ColecaoApontamentoAlarme.Legenda.ObterCor(0), dispositivo.ColecaoTelemetriaPontual.Legenda.ObterCor(0));
    }

    [Fact]
    public async Task InitializeSensorPosicao_PoeOSensorPosicaoNaSecao0()
    {
        using var ambiente = new Ambiente();
        var modulo = await AbrirSimulado(ambiente);

        modulo.InitializeSensorPosicao();

        await Ambiente.Esperar(() => ambiente.Maquina.SensoresDigitaisDePosicao.ContainsKey(Posicao) && modulo.DispositivoControlando != null);
        // The record key uses the type id of the module's own controller, so the module and the
        // machine must share the same instance.
        var tipo = modulo.ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.IdentidadeTipoControlador.Valor;
        var guardado = ambiente.Maquina.DispositivosControlando[(ambiente.Maquina.Dispositivo, tipo)];
        Assert.Same(guardado, modulo.DispositivoControlando);
        Assert.Equal(Posicao, guardado.Secoes[0].ComponenteTeorico0.IdentidadeComponente);
    }

    [Fact]
    public async Task InitializeSensorPosicao_SemRegistro_CriaODoSimulado()
    {
        using var ambiente = new Ambiente();
        var modulo = await AbrirSimulado(ambiente);
        // Clearing every record forces InitializeSensorPosicao to create the simulated one.
        ambiente.Maquina.DispositivosControlando.Clear();

        modulo.InitializeSensorPosicao();

        // The key uses the simulated type, not Sensor de Muda.
        var chave = (ambiente.Maquina.Dispositivo, (int)IdentidadeTipoControladorSilvicultura.SilviculturaSensorDeMudaSimulado);
        await Ambiente.Esperar(() => ambiente.Maquina.DispositivosControlando.TryGetValue(chave, out var r) && r.Secoes[0].ComponenteTeorico0.IdentidadeComponente == Posicao);
        // The newly created record has a single 1 m section.
        Assert.Equal(new Metre(1), Assert.Single(ambiente.Maquina.DispositivosControlando[chave].Secoes).Largura);
        Assert.True(ambiente.Maquina.SensoresDigitaisDePosicao.ContainsKey(Posicao));
    }

    [Fact]
    public async Task ComandoMarcarPonto_EnviaOEstadoAoSensorPosicao()
    {
        using var ambiente = new Ambiente();
        await AbrirSimulado(ambiente);
        await Relatar(ambiente, 7.5f);

        ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>().ComandoMarcarPonto.Execute(null);

        // The sensor is expected to be enabled, at Ponto, with the 7.5 passed to Relatar.
        Assert.Equal((true, Ponto, 7.5f), await Sensor(ambiente, SensorDigitalDePosicaoSimulado.Posicao));
    }

    [Fact]
    public async Task Navegacao_SetMonitorDispositivos_PoeAsLegendas()
    {
        using var ambiente = new Ambiente();
        var monitor = ambiente.Obter<MonitorDispositivos>();
        ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>().SetMonitorDispositivos(monitor);

        await AbrirSimulado(ambiente);

        // The navigation screen gives yellow alarms and red points. The map screen gives red and
        // blue.
        Assert.Equal((Colors.Yellow, Colors.Red), Legendas(monitor));
    }

    [Fact]
    public async Task Configuracao_MostraLarguraEDeslocamento()
    {
        using var ambiente = new Ambiente();
        var tela = ambiente.Obter<ModeloApresentacaoConfiguracaoSensorDeMudaSimulado>();
        // Two stored sections of 1.5 m show as a 3 m width. The offset shows as X 0.4 m and Y −0.2
        // m.
        await Guardar(ambiente, 0.4, -0.2, 1.5, 1.5);

        await AbrirSimulado(ambiente);

        Assert.Equal((new Metre(3), new Metre(0.4), new Metre(-0.2)),
            (tela.LarguraDoTrabalho, tela.MetreGpsAteOSensorX, tela.MetreGpsAteOSensorY));
    }

    [Fact]
    public async Task ComandoSalvar_AplicaAlteracoesEReinicia()
    {
        using var ambiente = new Ambiente();
        await Guardar(ambiente, 0, 0, 1.5, 1.5);
        var modelo = (await AbrirSimulado(ambiente)).ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado;
        var antes = modelo.Controlador;
        var tela = ambiente.Obter<ModeloApresentacaoConfiguracaoSensorDeMudaSimulado>();
        tela.SetMonitorDispositivos(ambiente.Obter<MonitorDispositivos>());
        // Distancia is edited on the model while the width and Y are edited on the screen, so one
        // save must apply both kinds of change.
        modelo.ParametrosEditavel.Distancia = new Metre(2.5);
        tela.LarguraDoTrabalho = new Metre(4);
        tela.MetreGpsAteOSensorY = new Metre(0.3);

        tela.ComandoSalvar.Execute(null);

        // A restart is seen as a controller instance that is not null and differs from the one
        // before.
        await Ambiente.Esperar(() => modelo.Controlador != null && modelo.Controlador != antes);
        Assert.Equal(new Metre(2.5), modelo.Parametros.Distancia);
        var sessao = modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho;
        // The new 4 m width is split over the two existing sections, 2 m each. X stays 0 and Y
        // becomes 0.3.
        Assert.Equal([new Metre(2), new Metre(2)], sessao.Secoes.Select(s => s.Largura));
        Assert.Equal(new PositionUtm2D(new Metre(0), new Metre(0.3)), sessao.Deslocamento);
    }

    [Fact]
    public async Task ComandoSalvar_SemAlteracao_NaoReinicia()
    {
        using var ambiente = new Ambiente();
        var modelo = (await AbrirSimulado(ambiente)).ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado;
        var antes = modelo.Controlador;
        var tela = ambiente.Obter<ModeloApresentacaoConfiguracaoSensorDeMudaSimulado>();
        tela.SetMonitorDispositivos(ambiente.Obter<MonitorDispositivos>());

        tela.ComandoSalvar.Execute(null);

        // With nothing changed, saving keeps the same controller instance.
        Assert.Same(antes, modelo.Controlador);
    }

    [Fact]
    public async Task ComandoSairAplicacao_FinalizaESaiDoModulo()
    {
        using var ambiente = new Ambiente();
        var modelo = (await AbrirSimulado(ambiente)).ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado;

        ambiente.Obter<ModeloApresentacaoOpcoesSensorDeMudaSimulado>().ComandoSairAplicacao.Execute(null);

        await ambiente.Topo<ModeloApresentacaoOpcoesControladorSilvicultura>();
        // Leaving the application clears the controller and the selected working device.
        Assert.Null(modelo.Controlador);
        Assert.Null(ambiente.Obter<MonitorDispositivos>().MonitorDispositivosTrabalhando.Selecionado);
    }

    [Fact]
    public async Task Mapa_SetMonitorDispositivos_PoeAsLegendas()
    {
        using var ambiente = new Ambiente();
        var monitor = ambiente.Obter<MonitorDispositivos>();
        ambiente.Obter<ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado>().SetMonitorDispositivos(monitor);

        await AbrirSimulado(ambiente);

        Assert.Equal((Colors.Red, Colors.Blue), Legendas(monitor));
    }

    [Fact]
    public async Task Operacao_MostraAVelocidade()
    {
        using var ambiente = new Ambiente();
        await AbrirSimulado(ambiente);
        var operacao = ambiente.Obter<ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado>();

        await Relatar(ambiente, 7.5f);

        // The operation tab shows the reported 7.5 as it is.
        Assert.Equal(7.5f, operacao.VelocidadeInformacaoGps);
    }
}
