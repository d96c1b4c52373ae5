// Módulo Irrigação Bloco de Válvulas (configuração 4), pela composição do início.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Legends;
using F = Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;

namespace Silvicultura.Testes;

/// <summary>
/// Entrar is used by every test: it opens configuration 4 from the start screen, and the optional
/// action runs after the configuration is chosen and before a work is selected, so before the
/// controller starts.
/// </summary>
public class IrrigacaoBlocoDeValvulasTests
{
    /// <summary>
    /// The same position goes into the electronics reports and the shape points, and the tests
    /// compare it with what comes back.
    /// </summary>
    private static readonly Position2D Posicao = new(new(-22), new(-47));


    // Do início: configuração 4, um trabalho, e o controlador do módulo iniciado.
    private static async Task<Ambiente> Entrar(Action<Ambiente> antes = null)
    {
        var a = new Ambiente();
        // The Ambiente is returned to the caller, which owns it and disposes it with using.
        await a.AbrirModulo<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>(4, antes);
        return a;
    }

    // Já guardado: duas seções de 1,5 m e o deslocamento (0,3; -0,2).
    private static void Semear(Ambiente a)
    {
        var (bus, d) = (a.Obter<Bus>(), a.Maquina.Dispositivo);
        // .Result and .Wait block because Semear runs as the synchronous action inside
        // AbrirModulo. The two 1.5 m widths create two sections.
        RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus, d, d, IdentidadeTipoControladorSilvicultura.IrrigacaoBlocoDeValvulas, new(1.5), new(1.5)).Result.TryGetValue(out var dc, out _);
        // This offset is what the configuration test later reads back as MetreGpsAteOSensorX and
        // MetreGpsAteOSensorY.
        dc.Deslocamento = new(new(0.3), new(-0.2));
        RepositorioDispositivoControlandoSilvicultura.Alterar(bus, d, dc).Wait();
    }

    // Relato da eletrônica sobre o irrigador.
    private static Task Relatar(Ambiente a, float kmh) =>
        a.Obter<Bus>().Send(new AlterarIrrigadorDeMudaManual(a.Maquina.Dispositivo, true, F.IrrigadorDeMudaSimulado.IrrigadorDeMuda1,
            new StatusIrrigadorDeMuda { EstaHabilitado = true, PosicaoFinal = Posicao, Velocidade = new(kmh) }));

    // A aba de navegação, com o MonitorDispositivos (como a view).
    private static ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas Navegacao(Ambiente a)
    {
        var n = a.Obter<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>();
        // Tests that call this inside Entrar's action attach the monitor before the controller
        // starts.
        n.SetMonitorDispositivos(a.Obter<MonitorDispositivos>());
        return n;
    }

    /// <summary>
    /// Single fails unless exactly one device is working per application. The cast assumes a fixed
    /// legend.
    /// </summary>
    private static Color CorPontual(Ambiente a) => ((LegendaFixa)a.Obter<MonitorDispositivos>()
        .MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Single().ColecaoTelemetriaPontual.Legenda).Cor;

    [Fact]
    public async Task InitializeSensorPosicao_IrrigadorEmCadaSecao_SaidaTransistorComoComponenteTeorico1()
    {
        using var a = await Entrar(Semear);

        // The stored record is keyed by device and controller type 4. The assignment happens
        // asynchronously, hence the wait below.
        a.Obter<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>().InitializeSensorPosicao();

        var (m, saida, irrigador) = (a.Maquina, F.IdetidadeComponente(F.SaidaTransistorSimulada.SaidaTransistor1), F.IdetidadeComponente(F.IrrigadorDeMudaSimulado.IrrigadorDeMuda1));
        var guardado = m.DispositivosControlando[(m.Dispositivo, 4)];
        await Ambiente.Esperar(() => guardado.ComponenteTeorico1.IdentidadeComponente == saida);
        // Every section gets irrigator 1 as ComponenteTeorico0, both components are enabled on the
        // machine, and the antenna type becomes IrrigaMuda.
        Assert.All(guardado.Secoes, s => Assert.Equal(irrigador, s.ComponenteTeorico0.IdentidadeComponente));
        Assert.True(m.IrrigadoresDeMuda[irrigador].EstaHabilitado && m.SaidasTransistor[saida].EstaHabilitado);
        Assert.Equal(TipoSensorPosicao.IrrigaMuda, m.DispositivosAplicativo[m.Dispositivo].Parametros.TipoAntena);
    }

    [Fact]
    public async Task Navegacao_SimularEletronica_TrocaAValvulaLigada()
    {
        var n = default(ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas);
        using var a = await Entrar(x => n = Navegacao(x));
        // Red is expected while no map tab has attached the monitor, unlike the Blue in the map
        // test.
        Assert.Equal(Colors.Red, CorPontual(a));

        // Valves are numbered from 1, so after each round the single flag that is set must be at
        // index valve − 1; valve 3, for example, sets NumSecoes[2].
        for (var i = 0; i < 3; i++)
        {
            n.ComandoSimularEletronica.Execute(null);
            await Ambiente.Esperar(() => n.ValvulaLigadaReal == n.ValvulaLigadaSimulada && n.NumSecoes.Count(v => v) == 1);
            Assert.True(n.NumSecoes[n.ValvulaLigadaReal - 1]);
        }
    }

    [Fact]
    public async Task Navegacao_StatusDasSecoes_SegueAValvulaDaSecao_TambemDepoisDeReiniciar()
    {
        var n = default(ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas);
        using var a = await Entrar(x => n = Navegacao(x)); // a aba antes do controlador: as seções chegam quando ele inicia
        var controlador = n.ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;

        // Uma seção (registro novo): só a válvula 1 é dela.
        await Sortear(n, valvula => valvula == 1);
        Assert.Equal(new[] { true }, n.StatusDasSecoes);
        await Sortear(n, valvula => valvula != 1);
        Assert.Equal(new[] { false }, n.StatusDasSecoes);

        // Keeping the old status object lets the wait tell that the restart produced a new one, so
        // the final check proves the tab follows the new section.
        var secao = controlador.StatusDasSessoes[0];
        controlador.ComandoFinalizar.Execute(null);
        controlador.ComandoInicializar.Execute(null);
        await Ambiente.Esperar(() => controlador.StatusDasSessoes.Count == 1 && controlador.StatusDasSessoes[0] != secao);
        await Sortear(n, valvula => valvula == 1);
        Assert.Equal(new[] { true }, n.StatusDasSecoes);
    }

    // A simulação sorteia válvulas até a ligada satisfazer a condição.
    private static Task Sortear(ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas n, Func<byte, bool> condicao) =>
        Ambiente.Esperar(() =>
        {
            // Every poll of Esperar triggers another simulation, so valves are redrawn every 10 ms
            // until the condition holds or the 10 s limit fails the test.
            n.ComandoSimularEletronica.Execute(null);
            return n.ValvulaLigadaReal == n.ValvulaLigadaSimulada && condicao(n.ValvulaLigadaReal);
        });

    [Fact]
    public async Task Controlador_ParametrosPartemDaLarguraGuardada()
    {
        using var a = await Entrar(Semear);
        var controlador = a.Obter<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas>().ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;

        // Both the applied parameters and the editable copy start from the 1.5 m width stored by
        // Semear.
        Assert.Equal((1.5f, 1.5f), (controlador.Parametros.LarguraDaSecao, controlador.ParametrosEditavel.LarguraDaSecao));
    }

    [Fact]
    public async Task Navegacao_SimularEletronica_ControladorDesligado_NaoEnviaNada()
    {
        using var a = await Entrar();
        var n = Navegacao(a);
        // The controller is stopped first, so simulating must not reach the machine.
        n.ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ComandoFinalizar.Execute(null);

        n.ComandoSimularEletronica.Execute(null);

        // The fixed pause gives any asynchronous send time to arrive. After it, no irrigator is
        // recorded and the simulated valve stays at 0.
        await Task.Delay(50);
        Assert.Empty(a.Maquina.IrrigadoresDeMuda);
        Assert.Equal(0, n.ValvulaLigadaSimulada);
    }

    [Fact]
    public async Task SavingShapeELoadSavedPlanningInfo_SemControladorNada_ComEleIdaEVolta()
    {
        var n = default(ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas);
        using var a = await Entrar(x =>
        {
            n = Navegacao(x); // ainda sem controlador
            n.ShapeMap = new ShapeMap(ShapeType.Point) { Pontos = { new(Posicao, 5), new(Posicao, 2), new(Posicao, 9) } };
            // .Wait is needed inside the synchronous action. Without a controller, saving and
            // loading are expected to store nothing, import nothing and show no dialog.
            n.SavingShape().Wait();
            n.LoadSavedPlanningInfo().Wait();
        });
        Assert.Equal((0, 0, ""), (a.Maquina.TrabalhosPorAplicacao.Count, n.ImportedPonto.Count, a.Dialogos.ToString()));

        // Once the controller runs, saving and then loading imports one visible layer with the
        // same points.
        await n.SavingShape();
        await n.LoadSavedPlanningInfo();

        var ponto = Assert.Single(n.ImportedPonto);
        Assert.True(ponto.Visivel);
        Assert.Equal(n.ShapeMap.Pontos, ponto.Pontos);
        var legenda = Assert.IsType<LegendaCustomColorStrategy>(ponto.Legenda);
        // The legend range comes from the point values 5, 2 and 9, so its minimum is 2 and its
        // maximum is 9.
        Assert.Equal((2d, 9d), (legenda.Minimo, legenda.Maximo));
    }

    [Fact]
    public async Task LoadSavedPlanningInfo_SemNadaSalvo_AvisaENadaImporta()
    {
        using var a = await Entrar();
        var n = Navegacao(a);

        await n.LoadSavedPlanningInfo();

        // With nothing saved, loading warns with TrabalhoInexistente and leaves both the import
        // list and the shape information empty.
        Assert.Contains("TrabalhoInexistente", a.Dialogos.ToString());
        Assert.True(n.ImportedPonto.Count == 0 && n.InformacaoShapePonto == null);
    }

    [Fact]
    public async Task ComandoMarcarPonto_EnviaAoSensorDigitalOEstadoDoControlador()
    {
        using var a = await Entrar();
        await Relatar(a, kmh: 5);

        // The point is expected on digital sensor 01Overflow, enabled, at the reported position
        // and the 5 km/h from Relatar.
        Navegacao(a).ComandoMarcarPonto.Execute(null);

        var sensores = a.Maquina.SensoresDigitaisDePosicao;
        await Ambiente.Esperar(() => sensores.Count == 1);
        var l = sensores[F.IdetidadeComponente(F.SensorDigitalDePosicaoSimulado.SensorDigitalDePosicao01Overflow)].Status;
        Assert.Equal((true, Posicao, 5f), (l.EstaHabilitado, l.Posicao, l.Velocidade.Value));
    }

    [Fact]
    public async Task Configuracao_SalvarAplicaLarguraEDeslocamentoEReinicia_OpcaoOsMostra()
    {
        var n = default(ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas);
        using var a = await Entrar(x => { Semear(x); n = Navegacao(x); }); // abas antes do controlador
        n.ComandoConfigurar.Execute(null);
        var c = await a.Topo<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas>();
        // The screen starts from the offset stored by Semear.
        Assert.Equal((0.3, -0.2), (c.MetreGpsAteOSensorX.Value, c.MetreGpsAteOSensorY.Value));
        c.SetMonitorDispositivos(a.Obter<MonitorDispositivos>());
        var (controlador, opcao) = (n.ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas, a.Obter<ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas>());

        // Only the width and X change. The wait below expects the restarted controller to show 2.5
        // and 0.4 while Y stays at -0.2.
        controlador.ParametrosEditavel.LarguraDaSecao = 2.5f;
        c.MetreGpsAteOSensorX = new(0.4);
        c.ComandoSalvar.Execute(null);

        // Reiniciado: nova seção, novo deslocamento.
        await Ambiente.Esperar(() => (opcao.LarguraDoTrabalho.Value, opcao.MetreGpsAteOSensorX.Value, opcao.MetreGpsAteOSensorY.Value) == (2.5, 0.4, -0.2));
        // After the save, the stored record has a single section of 2.5 m instead of Semear's two
        // of 1.5 m.
        Assert.Equal(2.5, Assert.Single(a.Maquina.DispositivosControlando[(a.Maquina.Dispositivo, 4)].Secoes).Largura.Value);
        Assert.Equal(2.5f, controlador.Parametros.LarguraDaSecao);

        // ComandoVoltar returns to the module screen.
        c.ComandoVoltar.Execute(null);
        await a.Topo<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>();
    }

    // Sem o registro do controlador para ler, o deslocamento novo não é gravado e o operador é avisado.
    [Fact]
    public async Task Configuracao_SalvarDeslocamentoSemORegistro_Avisa()
    {
        var n = default(ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas);
        using var a = await Entrar(x => n = Navegacao(x));
        n.ComandoConfigurar.Execute(null);
        var c = await a.Topo<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas>();
        // The records are cleared after the configuration screen has already opened.
        a.Maquina.DispositivosControlando.Clear();

        c.MetreGpsAteOSensorX = new(0.4);
        c.ComandoSalvar.Execute(null);

        await Ambiente.Esperar(() => a.Dialogos.ToString().Contains("[Erro Trocando Deslocamento] DispositivoControlandoInexistente"));
    }

    // A aba mostrada de novo não liga um segundo tratador a cada seção.
    [Fact]
    public async Task Navegacao_SetMonitorDispositivosDeNovo_UmaTrocaPorMudancaDaSecao()
    {
        var n = default(ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas);
        using var a = await Entrar(x => n = Navegacao(x));
        // The monitor is attached a second time. A single valve report must then raise exactly one
        // CollectionChanged on StatusDasSecoes.
        Navegacao(a);
        var trocas = 0;
        n.StatusDasSecoes.CollectionChanged += (_, _) => trocas++;

        // Valve 1 is reported directly instead of simulated, so the one section turns on without
        // randomness.
        await a.Obter<Bus>().Send(new AlterarIrrigadorDeMudaManual(a.Maquina.Dispositivo, true, F.IrrigadorDeMudaSimulado.IrrigadorDeMuda1,
            new StatusIrrigadorDeMuda { EstaHabilitado = true, NumeroDaValvula = 1, PosicaoFinal = Posicao }));

        Assert.Equal((true, 1), (n.StatusDasSecoes.Single(), trocas));
    }

    [Fact]
    public async Task Mapa_SetMonitorDispositivos_DaAsLegendasDoMapa()
    {
        // Attaching the map tab in Entrar's action is expected to switch the point legend from Red
        // to Blue.
        using var a = await Entrar(x => x.Obter<ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas>().SetMonitorDispositivos(x.Obter<MonitorDispositivos>()));

        Assert.Equal(Colors.Blue, CorPontual(a));
    }

    [Fact]
    public async Task Operacao_MostraAVelocidadeDoControlador()
    {
        using var a = await Entrar();
        var o = a.Obter<ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas>();

        await Relatar(a, kmh: 7);

        // This is read right after Send returns, with no wait, so the speed must reach the
        // operation screen by the time Send completes.
        Assert.Equal(7f, o.VelocidadeInformacaoGps);
    }
}
