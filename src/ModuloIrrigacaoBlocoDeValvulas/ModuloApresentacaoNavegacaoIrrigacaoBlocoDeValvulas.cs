/*
 * Presentation model for the navigation screen of the valve-block irrigation module. It loads the
 * saved planning shape and colours its points by value, saves an edited shape back into the
 * work-per-application record, and mirrors section and valve states onto bindable collections. It
 * also lets the operator mark a position point, simulate irrigator valve changes, open the
 * configuration screen and auto-hide a menu. SetMonitorDispositivos wires the device-collection
 * handler and the bus event subscription, and loads section states. Valve and section updates only
 * flow once it has been called.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Input;
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Dispositivos.Consultas.ObterInformacaoSerializadaDoDispositivoPorDispositivo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using FabricaIdentidadeComponenteSimulado = Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using static Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using EventLevel = Solribex.Presentation.View.EventLevel;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Consultas.ObterInformacaoTrabalho;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Controladores.ModeloAplicacao.Geral;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas;

/// <summary>
/// Dispose(bool) is overridden so that disposing also releases the bus subscription held in
/// disposable.
/// </summary>
public class ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas : PresentationModelBase<Void, Void>, IDisposable
{
    /// <summary>
    /// RunInBackground compares the seconds part of the stopwatch's Elapsed against this with a
    /// strict greater-than, so the menu hides once that part reaches 6.
    /// </summary>
    private const int CloseMenuInSeconds = 5;
    private readonly MessageDialog messageDialog;
    private readonly NavigationController navigationController;
    /// <summary>
    /// Created once from the factory in the constructor, so every TaskConfigurar push reuses the
    /// same configuration presenter instance.
    /// </summary>
    private readonly PresenterBase<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas, Void, Void> apresentacaoConfiguracaoIrrigacaoBlocoDeValvulas;
    /// <summary>
    /// Holds the StatusIrrigadorDeMudaAlterado registration. SetMonitorDispositivos disposes the
    /// old container before creating a new one, so repeated calls leave a single registration.
    /// </summary>
    private DisposableContainer disposable;
    /// <summary>
    /// A single instance that TaskComandoMarcarPonto refills with the controller's current status
    /// before each send.
    /// </summary>
    private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;
    private bool exibirMenuVista;

    /// <summary>
    /// All three legends are attached by OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada to
    /// each new device. Alarm and point telemetry use red with the extra true paint flag, and
    /// intermittent telemetry uses yellow without it.
    /// </summary>
    private readonly LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(Colors.Red, new Paint(1.0f, Colors.Red, true));
    private readonly LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Colors.Red, new Paint(1.0f, Colors.Red, true));
    private readonly LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(Colors.Yellow, new Paint(1.0f, Colors.Yellow));
    /// <summary>
    /// LoadSavedPlanningInfo clears this and adds the loaded shape, so right after that call it
    /// holds zero or one item.
    /// </summary>
    public ObservableCollection<InformacaoShapePonto> ImportedPonto { get; } = [];
    /// <summary>
    /// Mirrors the Status of each section in the application model index for index.
    /// CarregarStatusDasSecoes rebuilds it, and the per-section handlers update single entries.
    /// </summary>
    public ObservableCollection<bool> StatusDasSecoes { get; } = [];

    public ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas(
        Bus bus,
        MessageDialog messageDialog,
        NavigationController navigationController,
        Factory<PresenterBase<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas, Void, Void>> apresentacaoConfiguracaoIrrigacaoBlocoDeValvulas,
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
        Bus = bus;
        this.messageDialog = messageDialog;
        this.navigationController = navigationController;
        this.apresentacaoConfiguracaoIrrigacaoBlocoDeValvulas = apresentacaoConfiguracaoIrrigacaoBlocoDeValvulas.Create();
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        statusSensorDigitalDePosicao = new StatusSensorDigitalDePosicao();
        ComandoConfigurar = new SynchronizedCommand(TaskConfigurar);
        ComandoSimularEletronica = new SynchronizedCommand(SimularEletronica);
        ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);
        disposable = new DisposableContainer();
        NumSecoes = [];

        // Ten entries, indexed by valve number minus one in EventoStatusIrrigadorDeMudaAlterado,
        // so valves 1 to 10 map to indexes 0 to 9; SimularEletronica draws valve numbers from the
        // same range.
        for (int i = 0; i < 10; i++)
        {
            NumSecoes.Add(false);
        }
    }

    public ObservableCollection<bool> NumSecoes { get; }

    /// <summary>
    /// Source of the points that SavingShape converts and serializes; SavingShape does nothing
    /// while this is null.
    /// </summary>
    public ShapeMap? ShapeMap
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Once this is non-null, LoadSavedPlanningInfo returns at once, so the planning is fetched
    /// only while this is still null.
    /// </summary>
    public InformacaoShapePonto? InformacaoShapePonto
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }
    
    public Bus Bus { get; }
    public ICommand ComandoMarcarPonto { get; }
    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas { get; }

    public MonitorDispositivos? MonitorDispositivos
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public ICommand ComandoSimularEletronica
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public ICommand ComandoConfigurar
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Keyed "secao0", "secao1" and so on, it keeps the handler attached to each section so
    /// CarregarStatusDasSecoes can detach it before attaching a new one, instead of stacking
    /// handlers on each reload.
    /// </summary>
    private readonly Dictionary<string, PropertyChangedEventHandler> eventPropertyHandlerDictionary = [];

    public bool ExibirMenuVista
    {
        get => exibirMenuVista;
        set
        {
            // The equality check keeps a repeated true from starting a second background hide
            // loop.
            if (exibirMenuVista == value) return;
            exibirMenuVista = value;
            OnPropertyChanged();
            // Runs after the change notification so the view already shows the new state when the
            // hide timer starts or is reset.
            OcultarExibirMenuVista();
        }
    }
    /// <summary>
    /// Shared between the UI thread and the background hide loop. Restart postpones the hide, and
    /// Reset stops it, which ends the loop without hiding.
    /// </summary>
    private Stopwatch stopWatchOcultarMenu = new();
    /// <summary>
    /// Valve number the simulator last switched on; it is 0 until the first simulation, so the
    /// first "off" message carries valve 0.
    /// </summary>
    public byte ValvulaLigadaSimulada { get; private set => SetProperty(ref field, value); }
    /// <summary>
    /// Last valve number reported by a StatusIrrigadorDeMudaAlterado event.
    /// </summary>
    public byte ValvulaLigadaReal { get; private set => SetProperty(ref field, value); }
    /// <summary>
    /// Converts the shape to points and asks the bus to serialize them for the controller device.
    /// It then fetches the work-per-application record, rebuilds it with the serialized data and
    /// sends it back as an alteration. Any failing step shows its warning in an error dialog and
    /// stops.
    /// </summary>
    public async Task SavingShape()
    {
        // Returns silently when there is no controller or no shape to save.
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null || ShapeMap == null) return;
        var pontos = ShapeMap.ToInformacaoShapePonto();
        var consulta = new ObterInformacaoSerializada<InformacaoShapePonto>(
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade.IdentidadeDispositivo,
            pontos);
        var resultado = await Bus.Send(consulta);
        if (resultado.TryGetValue(out var informacaoSerializada, out var aviso))
        {
            // ObterOuInicializar, unlike the Obter in LoadSavedPlanningInfo, gives a record even
            // when none exists yet, so a first save has something to alter.
            var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.ObterOuInicializar<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>(
                Bus,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade.IdentidadeDispositivo,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado);
            if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out var avisosTrabalhoPorAplicacao))
            {
                await messageDialog.ShowAsync($"{avisosTrabalhoPorAplicacao}", "ERRO", EventLevel.Danger);
                return;
            }

            // The record is rebuilt rather than edited. Identity and execution info are cloned and
            // the client identity is taken from the device session. The serialized shape is placed
            // in, and the dates, metas and summaries are carried over unchanged.
            trabalhoPorAplicacao = new
                    TrabalhoPorAplicacao<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>(
                        trabalhoPorAplicacao.Identidade.Clone(),
                        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.SessaoDoDispositivo.Configuracao.IdentidadeCliente,
                        informacaoSerializada,
                        trabalhoPorAplicacao.InformacaoExecucao.Clone(),
                        trabalhoPorAplicacao.DataInicio,
                        trabalhoPorAplicacao.DataFim,
                        trabalhoPorAplicacao.MetaSensor,
                        trabalhoPorAplicacao.MetaAlarme,
                        trabalhoPorAplicacao.MetaIndicador,
                        trabalhoPorAplicacao.ResumoSensor,
                        trabalhoPorAplicacao.ResumoAlarme,
                        trabalhoPorAplicacao.ResumoIndicador);

            // Sent to the device named in the record's own identity; any non-default return value
            // is treated as an error and shown.
            var avisoAlterar = await Bus.Send(new AlterarTrabalhoPorAplicacao(
                trabalhoPorAplicacao.Identidade.IdentidadeTrabalho.IdentidadeDispositivo, trabalhoPorAplicacao.CriarTrabalhoPorAplicacao()));
            if (avisoAlterar != default)
                await messageDialog.ShowAsync($"{avisoAlterar}", "ERRO", EventLevel.Danger);
        }
        else
        {
            await messageDialog.ShowAsync($"{aviso}", "ERRO", EventLevel.Danger);
        }
    }
    /// <summary>
    /// Reads the pointed work-per-application record without initializing it, and asks the bus to
    /// turn its planning information into shape points. It then builds a colour legend from the
    /// range of the points' Coluna1 and publishes the shape through ImportedPonto.
    /// </summary>
    public async Task LoadSavedPlanningInfo()
    {
        if (InformacaoShapePonto is not null || ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null) return;

        var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao.Obter<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>(
            Bus,
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade.IdentidadeDispositivo,
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado);
        // A missing or unreadable record shows its warning and leaves ImportedPonto untouched.
        if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao, out var avisosTrabalhoPorAplicacao))
        {
            await messageDialog.ShowAsync($"{avisosTrabalhoPorAplicacao}", "ERRO", EventLevel.Danger);
            return;
        }
        
        var consultaTrabalho = new ObterInformacaoTrabalho<InformacaoShapePonto>(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade.IdentidadeDispositivo, trabalhoPorAplicacao.InformacaoPlanejamento);
        var resultadoTrabalho = await Bus.Send(consultaTrabalho).NoSync();
        
        // When this lookup fails its warning is not shown. InformacaoShapePonto stays null, and
        // ImportedPonto ends up empty below.
        if (resultadoTrabalho.TryGetValue(out var informacaoShapePonto, out var aviso))
        {
            InformacaoShapePonto = informacaoShapePonto;
            if (InformacaoShapePonto is not null)
            {
                InformacaoShapePonto.Visivel = true;
            }
        }

        ImportedPonto.Clear();
        // The Count check matters because LINQ Max and Min throw on an empty sequence.
        if (InformacaoShapePonto != null && InformacaoShapePonto.Pontos.Count != 0)
        {
            // Min and max of Coluna1 bound the six-colour scale. For values 2, 5 and 8 the legend
            // spans 2 to 8, and if all points share 4, both bounds are 4.
            var max = InformacaoShapePonto.Pontos.Max(x => x.Coluna1);
            var min = InformacaoShapePonto.Pontos.Min(x => x.Coluna1);
            var legendaCustomStrategy = new LegendaCustomColorStrategy(
                [
                    new Color(117, 206, 39),
                    new Color(59, 91, 16),
                    new Color(255, 193, 64),
                    new Color(255, 164, 1),
                    new Color(246, 114, 0),
                    new Color(226, 6, 19)
                ],
                min,
                max,
                1.0f,
                new Paint(3.0f,Colors.Transparent, true));
            
            InformacaoShapePonto.Legenda = legendaCustomStrategy;
            InformacaoShapePonto.Visivel = true;
            ImportedPonto.Add(InformacaoShapePonto);
        }
    }

    /// <summary>
    /// Restarts the countdown from zero so the background loop waits again before hiding the menu.
    /// </summary>
    public void RestarStopWatchOcultarMenu()
    {
        stopWatchOcultarMenu.Restart();
    }

    /// <summary>
    /// Detaches from the previous monitor's collection before attaching to the new one, so repeated
    /// calls do not double the handler. The bus registration is then swapped and the section states
    /// are loaded.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        if (MonitorDispositivos is not null)
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos = monitorDispositivos;
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        disposable.Dispose();
        disposable = new DisposableContainer(
            Bus.RegisterEventHandler<StatusIrrigadorDeMudaAlterado>(EventoStatusIrrigadorDeMudaAlterado)
        );
        CarregarStatusDasSecoes();
    }

    /// <summary>
    /// Rebuilds StatusDasSecoes from the model and rewires one handler per section. With three
    /// sections it adds three entries and uses the keys secao0 to secao2, removing the handler
    /// stored under each key from the section at that index first.
    /// </summary>
    private void CarregarStatusDasSecoes()
    {
        var statusDasSessoes = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.StatusDasSessoes;
        StatusDasSecoes.Clear();
        for (int i = 0; i < statusDasSessoes.Count; i++)
        {
            StatusDasSecoes.Add(statusDasSessoes[i].Status);
            if (eventPropertyHandlerDictionary.TryGetValue($"secao{i}", out var anterior))
                statusDasSessoes[i].PropertyChanged -= anterior;
            statusDasSessoes[i].PropertyChanged += ConfiguracaoSecao_PropertyTrocada(i, $"secao{i}");
        }
    }

    /// <summary>
    /// Switches the application model into navigation mode when the screen starts; OnRunFinishing
    /// does not switch it back.
    /// </summary>
    protected override Task OnRunStarting(Void input)
    {
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.SetNavigationMode(true);
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override void Dispose(bool disposing)
    {
        // Base cleanup runs first, then the bus registration is released.
        base.Dispose(disposing);
        disposable?.Dispose();
    }

    /// <summary>
    /// Pushes the presenter built in the constructor with no input value.
    /// </summary>
    private async Task TaskConfigurar()
    {
        await navigationController.PushAsync<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas, Void>(
            apresentacaoConfiguracaoIrrigacaoBlocoDeValvulas, Void.Value);
    }

    private Task EventoStatusIrrigadorDeMudaAlterado(StatusIrrigadorDeMudaAlterado notification, CancellationToken cancellationToken)
    {
        // Stored for every event, including 0, so ValvulaLigadaReal can read 0.
        ValvulaLigadaReal = notification.StatusIrrigadorDeMuda.NumeroDaValvula;
       
        // Only positive numbers touch NumSecoes. For example, valve 3 reported enabled sets
        // NumSecoes[2] to true.
        if (ValvulaLigadaReal > 0)
        {
            NumSecoes[ValvulaLigadaReal - 1] = notification.StatusIrrigadorDeMuda.EstaHabilitado;
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a handler that captures the section index, then stores it under the key. TryAdd fails
    /// when the key exists, in which case the old entry is removed and replaced, so the dictionary
    /// always holds the handler just returned.
    /// </summary>
    private PropertyChangedEventHandler ConfiguracaoSecao_PropertyTrocada(int index, string key)
    {
        PropertyChangedEventHandler handler = (sender, args) =>
        {
            if (sender != null)
            {
                ConfiguracaoSecaoPropertyTrocada(sender, args, index);
            }
        };
        
        if (eventPropertyHandlerDictionary.TryAdd(key, handler))
        {
            return handler;
        }
        
        eventPropertyHandlerDictionary.Remove(key);
        eventPropertyHandlerDictionary.Add(key, handler);
        
        return handler;
    }

    /// <summary>
    /// Any property change on a section copies its Status into StatusDasSecoes at the captured
    /// index; the property name is not checked.
    /// </summary>
    private void ConfiguracaoSecaoPropertyTrocada(object? sender, PropertyChangedEventArgs e, int index)
    {
        var statusDasSessoes = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.StatusDasSessoes;
        // Ignores changes while the model has no sections.
        if (statusDasSessoes is { Count: 0 } || sender == null) return;
        var configuracao = (ConfiguracaoSecao)sender;
        StatusDasSecoes[index] = configuracao.Status;
    }

    /// <summary>
    /// Sends a manual digital position sensor reading built from the controller's current status,
    /// position, speed and time, under the simulated overflow sensor identity. Nothing is sent
    /// without a controller.
    /// </summary>
    private async Task TaskComandoMarcarPonto()
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador != null)
        {
            statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Status;
            statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao;
            statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade;
            statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;
            await Bus.Send(new AlterarSensorDigitalDePosicaoManual(
                    ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade
                        .IdentidadeDispositivo, true,
                    FabricaIdentidadeComponenteSimulado.SensorDigitalDePosicaoSimulado.SensorDigitalDePosicao01Overflow,
                    statusSensorDigitalDePosicao)).NoSync();
        }
    }

    /// <summary>
    /// Only Add and Replace do work. Remove and Reset carry no NewItems and return early, and Move
    /// falls into an empty case.
    /// </summary>
    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems == null) return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                    {
                        // Each newly added or replacing device gets the fixed legends on its alarm
                        // and telemetry collections, both full and summarized.
                        foreach (DispositivoTrabalhandoPorAplicacao dispositivo in e.NewItems)
                        {
                            dispositivo.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                            dispositivo.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                            dispositivo.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                            dispositivo.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                            dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                        }
                        // Reloads section states after new devices arrive, rewiring every section
                        // handler through the keyed dictionary.
                        CarregarStatusDasSecoes();
                    }
                    break;

            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    /// <summary>
    /// Turning the menu on starts a thread-pool loop that sets ExibirMenuVista to false after the
    /// timeout. Turning it off resets the stopwatch, which stops any loop still running.
    /// </summary>
    private void OcultarExibirMenuVista()
    {
        if (exibirMenuVista)
        {
            Task.Run(() => RunInBackground(()=>ExibirMenuVista = false));
        }
        else
        {
            // Reset stops the stopwatch and zeroes it, so the running loop sees IsRunning false
            // and exits without invoking its action.
            stopWatchOcultarMenu.Reset();
        }
    }
    
    /// <summary>
    /// Starts the shared stopwatch and keeps checking it without pausing until it is stopped or the
    /// seconds part of Elapsed exceeds 5. After 6 seconds the action sets ExibirMenuVista to false,
    /// and through the setter this resets the stopwatch. The action runs on the thread-pool thread.
    /// </summary>
    private Task RunInBackground(Action action)
    {
        stopWatchOcultarMenu.Start();
        while (stopWatchOcultarMenu.IsRunning)
        {
            if (stopWatchOcultarMenu.Elapsed.Seconds > CloseMenuInSeconds)
            {
                action.Invoke();
                break;
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs only while the controller status is true. It sends an "off" message for the previously
    /// simulated valve, picks a new valve from 1 to 10 and sends an "on" message for it. Both
    /// messages go through the simulated irrigator identity.
    /// </summary>
    private async Task SimularEletronica()
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador != null && ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Status)
        {
            IdentidadeDispositivo id = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador
                .Identidade.IdentidadeDispositivo;
            // Passed as the command flag on both sends; the on or off state of each valve is
            // carried by the status's own EstaHabilitado.
            const bool estaHabilitado = true;
            const FabricaIdentidadeComponenteSimulado.IrrigadorDeMudaSimulado irrigador = FabricaIdentidadeComponenteSimulado.IrrigadorDeMudaSimulado.IrrigadorDeMuda01OverReady;
            // The start point lies 3 metres back along the reverse heading from the current
            // position. For example, heading 90 gives a rhumb-line point 3 m along 270, and the
            // end point is the current position.
            var statusIrrigadorDeMuda =
                new StatusIrrigadorDeMuda
                {
                    Data = SolribexEpochDateTime.Now,
                    EstaHabilitado = false,
                    NumeroDaValvula = ValvulaLigadaSimulada,
                    Velocidade = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade,
                    PosicaoInicial = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao.RhumbDestinationPoint(new Metre(3), (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Heading + Degree180).AbsAngle()),
                    PosicaoFinal = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao,
                };

            await Bus.Send(new AlterarIrrigadorDeMudaManual(id, estaHabilitado, irrigador, statusIrrigadorDeMuda)).NoSync();
            // GetInt32's upper bound is exclusive, so the new valve is between 1 and 10, matching
            // the ten NumSecoes entries.
            ValvulaLigadaSimulada = Convert.ToByte(RandomNumberGenerator.GetInt32(1, 11));
            var statusIrrigadorDeMuda2 =
                new StatusIrrigadorDeMuda
                {
                    Data = SolribexEpochDateTime.Now,
                    EstaHabilitado = true,
                    NumeroDaValvula = ValvulaLigadaSimulada,
                    Velocidade = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade,
                    PosicaoInicial = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao.RhumbDestinationPoint(new Metre(3), (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Heading + Degree180).AbsAngle()),
                    PosicaoFinal = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao,
                    
                };

            // The second message marks the newly chosen valve as enabled, with the same speed and
            // segment as the first.
            await Bus.Send(new AlterarIrrigadorDeMudaManual(id, estaHabilitado, irrigador, statusIrrigadorDeMuda2)).NoSync();
        }
    }
}
