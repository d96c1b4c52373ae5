// As telas do módulo Marcador de Covas (configuração 3), pela composição do início.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.MenuInicial;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;

namespace Silvicultura.Testes;

public class MarcadorDeCovasTests
{
    /// <summary>
    /// Fixed starting point, 22 degrees south and 47 degrees west, from which the tests derive
    /// every reported firing position.
    /// </summary>
    private static readonly Position2D Inicio = new(new ArcDegree(-22), new ArcDegree(-47));


    // Do início: escolhe a configuração 3, escolhe o trabalho e espera o controlador do módulo iniciado.
    private static async Task<(Ambiente, ModeloApresentacaoSilviculturaMarcadorDeCovas)> Entrar(Action<Ambiente> antes = null)
    {
        var a = new Ambiente();
        return (a, await a.AbrirModulo<ModeloApresentacaoSilviculturaMarcadorDeCovas>(3, antes));
    }

    // A eletrônica relata um disparo do marcador (como o marcador real faria).
    private static Task Disparar(Ambiente a, Position2D posicao, long ms) =>
        a.Obter<Bus>().Send(new AlterarMarcadorDePosicaoManual(a.Maquina.Dispositivo, true, FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.MarcadorPosicao1,
            new StatusMarcadorDePosicao { EstaHabilitado = true, PosicaoFinal = posicao, Data = new SolribexEpochDateTime(ms) }));

    /// <summary>
    /// Collects the status of every StatusMarcadorDePosicao event published after the call. Events
    /// already handled before it are not captured.
    /// </summary>
    private static List<StatusMarcadorDePosicao> Escutar(Ambiente a)
    {
        var lista = new List<StatusMarcadorDePosicao>();
        // The handler adds under a lock on the list because bus handlers may run on other threads
        // while the test is reading the list.
        a.Obter<Bus>().RegisterEventHandler<StatusMarcadorDePosicaoAlterado>((e, _) => { lock (lista) lista.Add(e.StatusMarcadorDePosicao); return Task.CompletedTask; });
        return lista;
    }

    /// <summary>
    /// Reads the fixed-legend colour of the point telemetry. Single throws unless exactly one
    /// device is working by application, and the cast fails if the legend is not a LegendaFixa.
    /// </summary>
    private static Color CorPontual(Ambiente a) =>
        ((LegendaFixa)a.Obter<MonitorDispositivos>().MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Single().ColecaoTelemetriaPontual.Legenda).Cor;

    [Fact]
    public async Task InitializeSensorPosicao_GuardaOMarcadorSimuladoNaSecao0()
    {
        var (a, modulo) = await Entrar();
        using var _ = a;
        // Identity of the simulated marker, which the test then expects in section 0 of the
        // controller record.
        var simulador = FabricaIdentidadeComponente.IdetidadeComponente(FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.SimuladorMarcadorDePosicao);

        modulo.InitializeSensorPosicao();

        // The record is keyed by the machine's device and 1. The test waits until component 0 of
        // section 0 is the simulator before it checks that the marker is enabled.
        await Ambiente.Esperar(() => a.Maquina.DispositivosControlando[(a.Maquina.Dispositivo, 1)].Secoes[0].ComponenteTeorico0.IdentidadeComponente == simulador);
        Assert.True(a.Maquina.MarcadoresDePosicao[simulador].EstaHabilitado);
        // The module must expose the very record instance the machine stores, not a copy.
        Assert.Same(a.Maquina.DispositivosControlando[(a.Maquina.Dispositivo, 1)], modulo.DispositivoControlando);
    }

    [Fact]
    public async Task ComandoConfigurar_MostraALarguraDoControlador_EComandoVoltarVolta()
    {
        var (a, modulo) = await Entrar();
        using var _ = a;

        modulo.ComandoConfigurar.Execute(null);
        var configuracao = await a.Topo<ModeloApresentacaoConfiguracaoMarcadorDeCovas>();
        // A freshly started controller shows a work width of 1 m on the configuration screen.
        Assert.Equal(new Metre(1), configuracao.LarguraDoTrabalho);

        configuracao.ComandoVoltar.Execute(null);
        // Going back from the configuration returns the same module instance to the top. Going
        // back again leaves the module for the silviculture options screen.
        Assert.Same(modulo, await a.Topo<ModeloApresentacaoSilviculturaMarcadorDeCovas>());
        modulo.ComandoVoltar.Execute(null);
        await a.Topo<ModeloApresentacaoOpcoesControladorSilvicultura>();
    }

    [Fact]
    public async Task Navegacao_SimularEletronica_MarcaDe3mAtrasDoVeiculoAteEle_EComandoConfigurarAbreAConfiguracao()
    {
        var navegacao = default(ModuloApresentacaoNavegacaoMarcadorDeCovas);
        var (a, modulo) = await Entrar(a => (navegacao = a.Obter<ModuloApresentacaoNavegacaoMarcadorDeCovas>()).SetMonitorDispositivos(a.Obter<MonitorDispositivos>()));
        using var _a = a;
        // Red is the point-legend colour once the navigation screen got the monitor. The map
        // screen gives blue instead (see the map test).
        Assert.Equal(Colors.Red, CorPontual(a));
        modulo.InitializeSensorPosicao(); // como a tela faz ao abrir: o marcador parado não desliga o controlador
        await Ambiente.Esperar(() => modulo.DispositivoControlando != null);
        // The point 10 m due east of the start, along a rhumb line at 90 degrees.
        var leste = Inicio.RhumbDestinationPoint(new Metre(10), new ArcDegree(90));
        await Disparar(a, Inicio, 1000);
        await Disparar(a, leste, 2000); // o veículo segue para leste
        // Listening starts only after both firings, so the single expected event comes from the
        // simulate command.
        var enviados = Escutar(a);

        navegacao.ComandoSimularEletronica.Execute(null);

        await Ambiente.Esperar(() => enviados.Count == 1);
        var marcacao = enviados[0];
        Assert.True(marcacao.EstaHabilitado);
        // The mark ends at the vehicle's last position. Its start keeps the same latitude, because
        // the heading is due east.
        Assert.Equal(leste, marcacao.PosicaoFinal);
        Assert.Equal(leste.Latitude.Value, marcacao.PosicaoInicial.Latitude.Value, 9);
        // Turns the longitude gap into metres: degrees to radians, times the cosine of the
        // latitude, times the Earth radius. For a mark starting 3 m behind the vehicle this gives
        // 3, checked to 3 decimals.
        var metrosAOeste = (leste.Longitude.Value - marcacao.PosicaoInicial.Longitude.Value) * Math.PI / 180 * Math.Cos(leste.Latitude.Value * Math.PI / 180) * Position2D.RaioDaTerra;
        Assert.Equal(3, metrosAOeste, 3);

        navegacao.ComandoConfigurar.Execute(null);
        await a.Topo<ModeloApresentacaoConfiguracaoMarcadorDeCovas>();
    }

    [Fact]
    public async Task Navegacao_SimularEletronica_ComOControladorDesligado_NaoEnviaNada()
    {
        var (a, modulo) = await Entrar();
        using var _ = a;
        // Finishing the controller first means the simulate command below finds no running
        // controller.
        modulo.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.ComandoFinalizar.Execute(null);
        var enviados = Escutar(a);

        a.Obter<ModuloApresentacaoNavegacaoMarcadorDeCovas>().ComandoSimularEletronica.Execute(null);

        // An absence cannot be waited on, so the test allows a fixed 50 ms for any event before it
        // checks that the list is empty.
        await Task.Delay(50);
        Assert.Empty(enviados);
    }

    [Fact]
    public async Task Configuracao_SalvarNovaLargura_RecriaAsSecoes_EReiniciaOControlador()
    {
        var (a, modulo) = await Entrar();
        using var _ = a;
        modulo.ComandoConfigurar.Execute(null);
        var configuracao = await a.Topo<ModeloApresentacaoConfiguracaoMarcadorDeCovas>();
        // Saving on this screen needs the monitor.
        configuracao.SetMonitorDispositivos(a.Obter<MonitorDispositivos>());
        // Taken before saving so the test can see the width the open tab receives after the
        // restart.
        var opcao = a.Obter<ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas>(); // a aba já aberta

        configuracao.LarguraDoTrabalho = new Metre(3);
        configuracao.ComandoSalvar.Execute(null);

        await Ambiente.Esperar(() => opcao.LarguraDoTrabalho == new Metre(3));
        // The recreated sections must add up to the new 3 m width.
        Assert.Equal(3, a.Maquina.DispositivosControlando[(a.Maquina.Dispositivo, 1)].Secoes.Sum(s => s.Largura.Value));
    }

    [Fact]
    public async Task Opcao_SalvarNovoDeslocamento_GuardaOEReiniciaOControlador()
    {
        var (a, _) = await Entrar();
        using var _a = a;
        var opcao = a.Obter<ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas>();
        opcao.SetMonitorDispositivos(a.Obter<MonitorDispositivos>());

        // X 0.5 m and Y −1 m are saved from the options tab. The configuration screen and the
        // stored record must both show them afterwards.
        opcao.MetreGpsAteOSensorX = new Metre(0.5);
        opcao.MetreGpsAteOSensorY = new Metre(-1);
        opcao.ComandoSalvar.Execute(null);

        var configuracao = a.Obter<ModeloApresentacaoConfiguracaoMarcadorDeCovas>();
        await Ambiente.Esperar(() => configuracao.MetreGpsAteOSensorY == new Metre(-1));
        Assert.Equal(new Metre(0.5), configuracao.MetreGpsAteOSensorX);
        // The stored controller record must hold the pair as its offset from the GPS to the
        // sensor.
        Assert.Equal(new PositionUtm2D(new Metre(0.5), new Metre(-1)), a.Maquina.DispositivosControlando[(a.Maquina.Dispositivo, 1)].Deslocamento);
    }

    [Fact]
    public async Task Mapa_SetMonitorDispositivos_DaAsLegendasDoMapaAoDispositivoEmTrabalho()
    {
        // Only the map screen gets the monitor here, and this turns the point legend blue.
        var (a, _) = await Entrar(a => a.Obter<ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas>().SetMonitorDispositivos(a.Obter<MonitorDispositivos>()));
        using var _a = a;

        Assert.Equal(Colors.Blue, CorPontual(a));
    }

    [Fact]
    public async Task Operacao_MostraAVelocidadeDoControlador()
    {
        var (a, _) = await Entrar();
        using var _a = a;
        var operacao = a.Obter<ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas>();

        await Disparar(a, Inicio, 1000);
        // Worked speed: 10 m north between 1000 ms and 3000 ms is 5 m/s, which is 18 km/h. The
        // check allows 1 decimal of tolerance.
        await Disparar(a, Inicio.RhumbDestinationPoint(new Metre(10), new ArcDegree(0)), 3000); // 10 m em 2 s

        Assert.Equal(18, operacao.VelocidadeInformacaoGps, 1);
    }
}
