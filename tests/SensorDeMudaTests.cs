// O módulo Sensor de Muda (configuração 1); auxiliares comuns aqui e em SensorDeMudaSimuladoTests.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using static Silvicultura.Testes.SensorDeMudaSimuladoTests;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;

namespace Silvicultura.Testes;

/// <summary>
/// Exercises the seedling-sensor module opened with configuration 1 through a shared Ambiente. Each
/// test builds a fresh environment and opens the module with Abrir. It then drives the module by
/// sending Bus messages, executing presentation commands or writing stored parameters. It waits for
/// the asynchronous result with Ambiente.Esperar or Topo before asserting. Relatar feeds a digital
/// position-sensor reading carrying Ponto and a speed, which the controller and the operation
/// screen then reflect. Sensor, Legendas and Guardar come in by static import from
/// SensorDeMudaSimuladoTests, so both suites share these helpers and what they return.
/// </summary>
public class SensorDeMudaTests
{
    /// <summary>
    /// Fixed latitude/longitude carried by every Relatar reading and expected back when a point is
    /// marked; being internal, other classes in the test assembly can reach it too.
    /// </summary>
    internal static readonly Position2D Ponto = new(new ArcDegree(-22.9), new ArcDegree(-47.1));


    /// <summary>
    /// Every test in this class opens the module through here, so the configuration number 1
    /// decides which module setup the whole class checks.
    /// </summary>
    static Task<ModeloApresentacaoSilviculturaSensorDeMuda> Abrir(Ambiente ambiente) => ambiente.AbrirModulo<ModeloApresentacaoSilviculturaSensorDeMuda>(1);

    // Uma leitura da eletrônica num sensor digital de posição: vira o estado do controlador.
    internal static Task Relatar(Ambiente ambiente, float kmh) =>
        ambiente.Obter<Bus>().Send(new AlterarSensorDigitalDePosicaoManual(ambiente.Maquina.Dispositivo, true, SensorDigitalDePosicaoSimulado.SensorDigitalDePosicao01Overflow,
            new StatusSensorDigitalDePosicao { EstaHabilitado = true, Posicao = Ponto, Velocidade = new KilometrePerHour(kmh) }));

    /// <summary>
    /// InitializeSensorPosicao is expected to register the simulated sensor and to expose the
    /// device the machine keeps under its own device and the SensorDeMuda controller type. That
    /// device should have exactly one 1 m section bound to the sensor.
    /// </summary>
    [Fact]
    public async Task InitializeSensorPosicao_PoeOSensorSimuladoNaSecao0()
    {
        using var ambiente = new Ambiente();
        var (modulo, maquina) = (await Abrir(ambiente), ambiente.Maquina);

        modulo.InitializeSensorPosicao();

        var sensor = IdetidadeComponente(SensorDigitalDePosicaoSimulado.SensorDigitalDePosicaoAtividadeDesligada);
        // Both conditions are awaited together because the sensor registration and
        // DispositivoControlando appear asynchronously; asserting right after the call could see
        // neither.
        await Ambiente.Esperar(() => maquina.SensoresDigitaisDePosicao.ContainsKey(sensor) && modulo.DispositivoControlando != null);
        Assert.Same(maquina.DispositivosControlando[(maquina.Dispositivo, (int)IdentidadeTipoControladorSilvicultura.SensorDeMuda)], modulo.DispositivoControlando);
        var secao = Assert.Single(modulo.DispositivoControlando.Secoes);
        Assert.Equal((new Metre(1), sensor), (secao.Largura, secao.ComponenteTeorico0.IdentidadeComponente));
    }

    [Fact]
    public async Task ComandoMarcarPonto_EnviaOEstadoAoSensorSimulado()
    {
        using var ambiente = new Ambiente();
        await Abrir(ambiente);
        // The 7.5 km/h reading must be sent before the command, since marking a point is expected
        // to pass on the current state (enabled, Ponto, 7.5), which Sensor reads back from the
        // simulated sensor.
        await Relatar(ambiente, 7.5f);

        ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMuda>().ComandoMarcarPonto.Execute(null);

        Assert.Equal((true, Ponto, 7.5f), await Sensor(ambiente, SensorDigitalDePosicaoSimulado.SensorDigitalDePosicaoAtividadeDesligada));
    }

    [Fact]
    public async Task ComandoConfigurar_AbreAConfiguracaoDoMarcadorDeCovas()
    {
        using var ambiente = new Ambiente();
        await Abrir(ambiente);

        ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMuda>().ComandoConfigurar.Execute(null);

        // The only check is that the hole-marker configuration screen reaches the top of
        // navigation.
        await ambiente.Topo<ModeloApresentacaoConfiguracaoMarcadorDeCovas>();
    }

    [Fact]
    public async Task Navegacao_SetMonitorDispositivos_PoeAsLegendas()
    {
        using var ambiente = new Ambiente();
        var monitor = ambiente.Obter<MonitorDispositivos>();
        // The monitor is attached before the module opens, so the legends are set by opening; the
        // expected pair is yellow then red, in the order Legendas returns them.
        ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMuda>().SetMonitorDispositivos(monitor);

        await Abrir(ambiente);

        Assert.Equal((Colors.Yellow, Colors.Red), Legendas(monitor));
    }

    // A única espera longa da suíte (o código espera passar de 5 s); cobre as duas navegações.
    [Fact]
    public async Task ExibirMenuVista_SeOcultaSozinhoDepoisDe5s()
    {
        using var ambiente = new Ambiente();
        var muda = ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMuda>();
        var simulado = ambiente.Obter<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>();
        // The start time is taken before the flags are set, so the measured interval covers the
        // whole time the menus stay visible.
        var inicio = DateTime.UtcNow;

        muda.ExibirMenuVista = simulado.ExibirMenuVista = true;

        // The 15000 ms limit leaves room above the 5 s wait, and both menus must hide before it
        // ends.
        await Ambiente.Esperar(() => !muda.ExibirMenuVista && !simulado.ExibirMenuVista, 15000);
        // Requiring at least 5 s also catches menus that hide too early, not only menus that never
        // hide.
        Assert.True(DateTime.UtcNow - inicio >= TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task Configuracao_MostraLarguraEDeslocamento()
    {
        using var ambiente = new Ambiente();
        var tela = ambiente.Obter<ModeloApresentacaoConfiguracaoSensorDeMuda>();
        // The stored values are expected to show as offsets 0.4 and -0.2 and as a working width of
        // 3 m, which is 1.5 + 1.5 from the last two arguments.
        await Guardar(ambiente, 0.4, -0.2, 1.5, 1.5);

        await Abrir(ambiente);

        Assert.Equal((new Metre(3), new Metre(0.4), new Metre(-0.2)), (tela.LarguraDoTrabalho, tela.MetreGpsAteOSensorX, tela.MetreGpsAteOSensorY));
    }

    [Fact]
    public async Task ComandoSalvar_AplicaAlteracoesEReinicia()
    {
        using var ambiente = new Ambiente();
        await Guardar(ambiente, 0, 0, 1.5, 1.5);
        var modelo = (await Abrir(ambiente)).ModeloAplicacaoControladorSilviculturaSensorDeMuda;
        // The controller instance is kept so that a restart can be detected as a different object.
        var antes = modelo.Controlador;
        var tela = ambiente.Obter<ModeloApresentacaoConfiguracaoSensorDeMuda>();
        tela.SetMonitorDispositivos(ambiente.Obter<MonitorDispositivos>());
        // Three edits before saving: distance on the editable parameters, plus working width and X
        // offset on the screen.
        modelo.ParametrosEditavel.Distancia = new Metre(2.5);
        (tela.LarguraDoTrabalho, tela.MetreGpsAteOSensorX) = (new Metre(4), new Metre(0.5));

        tela.ComandoSalvar.Execute(null);

        // Saving restarts the controller asynchronously, so the wait needs a non-null controller
        // that differs from the one taken before.
        await Ambiente.Esperar(() => modelo.Controlador != null && modelo.Controlador != antes);
        var sessao = modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho;
        Assert.Equal(new Metre(2.5), modelo.Parametros.Distancia);
        // The new 4 m width is expected back as two 2 m sections, matching the two sections stored
        // earlier, and the offset as (0.5, 0).
        Assert.Equal([new Metre(2), new Metre(2)], sessao.Secoes.Select(s => s.Largura));
        Assert.Equal(new PositionUtm2D(new Metre(0.5), new Metre(0)), sessao.Deslocamento);
    }

    [Fact]
    public async Task ComandoSalvar_SemAlteracao_NaoReinicia()
    {
        using var ambiente = new Ambiente();
        var modelo = (await Abrir(ambiente)).ModeloAplicacaoControladorSilviculturaSensorDeMuda;
        var antes = modelo.Controlador;
        var tela = ambiente.Obter<ModeloApresentacaoConfiguracaoSensorDeMuda>();
        tela.SetMonitorDispositivos(ambiente.Obter<MonitorDispositivos>());

        tela.ComandoSalvar.Execute(null);

        // With no edit the same controller object must remain; Assert.Same would fail if saving
        // had rebuilt it.
        Assert.Same(antes, modelo.Controlador);
    }

    [Fact]
    public async Task ComandoSairAplicacao_SaiDoModulo()
    {
        using var ambiente = new Ambiente();
        await Abrir(ambiente);

        ambiente.Obter<ModeloApresentacaoOpcoesSensorDeMuda>().ComandoSairAplicacao.Execute(null);

        // Leaving the application is expected to bring the silviculture controller options screen
        // back on top.
        await ambiente.Topo<ModeloApresentacaoOpcoesControladorSilvicultura>();
    }

    [Fact]
    public async Task Mapa_SetMonitorDispositivos_PoeAsLegendas()
    {
        using var ambiente = new Ambiente();
        var monitor = ambiente.Obter<MonitorDispositivos>();
        ambiente.Obter<ModeloApresentacaoConfiguracaoMapaSensorDeMuda>().SetMonitorDispositivos(monitor);

        await Abrir(ambiente);

        // Same pattern as the navigation legends, but the map configuration screen is expected to
        // give red then blue.
        Assert.Equal((Colors.Red, Colors.Blue), Legendas(monitor));
    }

    [Fact]
    public async Task Operacao_MostraAVelocidade()
    {
        using var ambiente = new Ambiente();
        await Abrir(ambiente);
        var operacao = ambiente.Obter<ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda>();

        await Relatar(ambiente, 7.5f);

        // Relatar awaits the Bus send, so the speed is asserted directly without a wait.
        Assert.Equal(7.5f, operacao.VelocidadeInformacaoGps);
    }

    [Fact]
    public async Task Gps_MoveOControlador_AOperacaoMostraAVelocidade_EDesligadoAndandoEhTranslado()
    {
        using var ambiente = new Ambiente();
        var modelo = (await Abrir(ambiente)).ModeloAplicacaoControladorSilviculturaSensorDeMuda;
        // The sensor is reported disabled at Ponto, so what follows depends on GPS reports and not
        // on a sensor speed.
        await ambiente.Obter<Bus>().Send(new AlterarSensorDigitalDePosicaoManual(ambiente.Maquina.Dispositivo, true, SensorDigitalDePosicaoSimulado.SensorDigitalDePosicao01Overflow,
            new StatusSensorDigitalDePosicao { EstaHabilitado = false, Posicao = Ponto }));

        // First fix at the same latitude as Ponto, slightly east of it.
        await ambiente.Maquina.ReportarGps(-22.9, -47.06, 7.5f);
        var operacao = ambiente.Obter<ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda>(); // aberta depois: mostra o estado atual
        Assert.Equal(7.5f, operacao.VelocidadeInformacaoGps);
        // The 50 ms pause gives TempoEmTranslado a measurable interval between fixes, which is why
        // the range check below starts at 0.04 s.
        await Task.Delay(50);
        // The second fix moves 0.0001 degree east at constant latitude, so the rounded heading is
        // expected to be 90 degrees, and the speed changes from 7.5 to 3.2.
        await ambiente.Maquina.ReportarGps(-22.9, -47.0599, 3.2f);

        var status = modelo.Controlador.StatusControlador;
        Assert.Equal((3.2f, -47.0599, 90d), (operacao.VelocidadeInformacaoGps, status.Posicao.Longitude.Value, Math.Round(status.Heading.Value)));
        // The 5 s upper bound tolerates slow runs while still requiring that time spent disabled
        // and moving is counted.
        Assert.InRange(modelo.Indicadores.TempoEmTranslado.Value, 0.04f, 5f);
    }

    [Fact]
    public async Task Operacao_VelocidadeAbaixoDe1_MostraZero()
    {
        using var ambiente = new Ambiente();
        var modelo = (await Abrir(ambiente)).ModeloAplicacaoControladorSilviculturaSensorDeMuda;
        var operacao = ambiente.Obter<ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda>();
        await Relatar(ambiente, 7.5f);

        // After 7.5 km/h a reading of 0.6 km/h is sent; the controller keeps 0.6, but the
        // operation screen is expected to show 0.
        await Relatar(ambiente, 0.6f);

        Assert.Equal((0.6f, 0f), (modelo.Controlador.StatusControlador.Velocidade.Value, operacao.VelocidadeInformacaoGps));
    }
}
