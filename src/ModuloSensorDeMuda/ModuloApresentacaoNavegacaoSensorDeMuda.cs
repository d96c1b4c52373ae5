/*
 * Navigation model for the seedling sensor screen. It exposes a command that opens the pit-marker
 * configuration screen and a command that copies the controller's current status into the
 * simulated digital position sensor. The menu visibility flag hides itself after a few seconds
 * through a background task that watches a stopwatch shared with RestarStopWatchOcultarMenu. When
 * a device monitor is set, every device added to or replaced in its working-device collection gets
 * fixed legends for its alarm and telemetry collections.
 */
using Solribex.Framework.Aplicacao.Messaging;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Input;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda;
public class ModuloApresentacaoNavegacaoSensorDeMuda : PresentationModelBase<Void, Void>
{
    #region Fields
    /// <summary>
    /// Threshold compared with Elapsed.Seconds, the seconds component of the elapsed time. The
    /// action fires once that component reads 6.
    /// </summary>
    const int CloseMenuInSeconds = 5;
    readonly Presentation.View.NavigationController navigationController;
    /// <summary>
    /// Created once in the constructor from the factory, so every configuration push reuses this
    /// same presenter instance.
    /// </summary>
    readonly PresenterBase<ModeloApresentacaoConfiguracaoMarcadorDeCovas, Void, Void> apresentacaoConfiguracaoMarcadorDeCovas;

    /// <summary>
    /// Shared by RestarStopWatchOcultarMenu, which restarts it, by the background loop, which reads
    /// it, and by OcultarExibirMenuVista, which resets it.
    /// </summary>
    Stopwatch stopWatchOcultarMenu = new Stopwatch();
    bool exibirMenuVista;
    /// <summary>
    /// Single instance that each mark-point command mutates and then sends.
    /// </summary>
    StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;
    MonitorDispositivos monitorDispositivos;
    ICommand comandoConfigurar;
    ICommand comandoMarcarPonto;

    /// <summary>
    /// Used for both the full and the summarized alarm annotation collections.
    /// </summary>
    LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(
        Colors.Yellow,
        new Paint(2, Colors.Yellow, true));

    LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(
        Colors.Red,
        new Paint(1, Colors.Red, true));

    LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(
        Colors.Yellow,
        new Paint(1, Colors.Yellow));

    /// <summary>
    /// Same colours as legendaTelemetriaContinua but a separate instance, assigned only to the
    /// summarized continuous collection.
    /// </summary>
    LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(
        new Color(150, 118, 253, 158),
        new Paint(0, new Color(0, 118, 253, 158), true));

    LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(
        new Color(150, 118, 253, 158),
        new Paint(0, new Color(0, 118, 253, 158), true));
    #endregion Fields
    #region Constructors
    public ModuloApresentacaoNavegacaoSensorDeMuda(
        Bus bus,
        Factory<PresenterBase<ModeloApresentacaoConfiguracaoMarcadorDeCovas, Void, Void>> apresentacaoConfiguracaoMarcadorDeCovas,
        Presentation.View.NavigationController navigationController,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        Bus = bus;
        this.navigationController = navigationController;
        // The factory is invoked here, at construction time, rather than on each navigation.
        this.apresentacaoConfiguracaoMarcadorDeCovas = apresentacaoConfiguracaoMarcadorDeCovas.Create();

        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        statusSensorDigitalDePosicao = new();
        
        ComandoConfigurar = new SynchronizedCommand(TaskConfigurar);
        ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);
    }
    #endregion Constructors

    #region Propriedades
    public Bus Bus { get; }
    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            // Equality check avoids raising PropertyChanged when the same value is assigned again.
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }
    public ICommand ComandoConfigurar
    {
        get => comandoConfigurar;
        private set
        {
            if (Equals(comandoConfigurar, value)) return;
            comandoConfigurar = value;
            OnPropertyChanged(nameof(ComandoConfigurar));
        }
    }
    public ICommand ComandoMarcarPonto
    {
        get => comandoMarcarPonto;
        private set
        {
            if (Equals(comandoMarcarPonto, value)) return;
            comandoMarcarPonto = value;
            OnPropertyChanged(nameof(ComandoMarcarPonto));
        }
    }
    public bool ExibirMenuVista
    {
        get
        {
            return exibirMenuVista;
        }
        set
        {
            if (exibirMenuVista == value) return;
            exibirMenuVista = value;
            OnPropertyChanged(nameof(ExibirMenuVista));

            // Runs after the notification. Showing the menu starts the auto-hide task, and hiding
            // it resets the stopwatch.
            OcultarExibirMenuVista();
        }
    }
    #endregion Propriedades

    #region Metodos

    /// <summary>
    /// Zeroes and restarts the elapsed time, so calling it while the menu is visible postpones the
    /// auto-hide.
    /// </summary>
    public void RestarStopWatchOcultarMenu()
    {
        stopWatchOcultarMenu.Restart();
    }

    /// <summary>
    /// Detaches the handler from the previous monitor before swapping, so a monitor's collection
    /// never keeps a stale subscription. The argument must be non-null because it is dereferenced
    /// right after assignment.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        if (MonitorDispositivos is not null)
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos = monitorDispositivos;
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
    }

    protected override Task OnRunStarting(Void input)
    {
        // Turns the navigation bar on whenever this screen starts running.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.SetNavigationMode(exibirBarraNavegacao: true);
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    async Task TaskComandoMarcarPonto()
    {
        // Without a controller nothing is sent. With one, its status, position and speed are
        // copied with the current timestamp into the shared status object.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador is not null)
        {
            statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Status;
            statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Posicao;
            statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade;
            statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;

            // Targets the same simulated sensor identity that the configuration model assigns to
            // the controlling device.
            await Bus.Send(new AlterarSensorDigitalDePosicaoManual(
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.Identidade.IdentidadeDispositivo,
                true,
                FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.SensorDigitalDePosicaoAtividadeDesligada,
                statusSensorDigitalDePosicao)).NoSync();
        }
    }
    async Task TaskConfigurar()
    {
        await navigationController.PushAsync<ModeloApresentacaoConfiguracaoMarcadorDeCovas, Void>(apresentacaoConfiguracaoMarcadorDeCovas, Void.Value).WithSync();
    }

    void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Removals and resets carry no NewItems, so they return here. Only Add and Replace do any
        // work.
        if (e.NewItems is null) return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                // The foreach casts every new item to DispositivoTrabalhandoPorAplicacao, so the
                // collection must hold only that type.
                foreach (DispositivoTrabalhandoPorAplicacao dispTrabalhandoPorAplicacao in e.NewItems)
                {
                    dispTrabalhandoPorAplicacao.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    dispTrabalhandoPorAplicacao.ColecaoApontamentoAlarmeResumido.Legenda = legendaTelemetriaApontamentoAlarme;

                    dispTrabalhandoPorAplicacao.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    dispTrabalhandoPorAplicacao.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;

                    dispTrabalhandoPorAplicacao.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    dispTrabalhandoPorAplicacao.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;

                    dispTrabalhandoPorAplicacao.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    // The summarized continuous collection gets its own legend instance, while
                    // every other pair shares one instance.
                    dispTrabalhandoPorAplicacao.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
            default:
                break;
        }
    }

    void OcultarExibirMenuVista()
    {
        // When shown, a detached task polls the stopwatch. When hidden, Reset stops the stopwatch,
        // which ends any running poll loop without calling its action.
        if (exibirMenuVista)
        {
            // Create a task to close the toolbar after x sec
            _ = Task.Run(() => RunInBackground(
                () =>
                {
                    // Setting the property back to false re-enters the setter and takes the Reset
                    // branch, so the stopwatch is stopped after each auto-hide.
                    ExibirMenuVista = false;
                }));
        }
        else
        {
            stopWatchOcultarMenu.Reset();
        }
    }

    Task RunInBackground(Action action)
    {
        // Start keeps any elapsed time already accumulated, and does nothing if the stopwatch is
        // already running.
        stopWatchOcultarMenu.Start();

        // Spins without delay until the threshold passes, or until Reset makes IsRunning false and
        // the loop exits silently.
        while (stopWatchOcultarMenu.IsRunning)
        {
            if (stopWatchOcultarMenu.Elapsed.Seconds <= CloseMenuInSeconds)
                continue;

            // The action runs at most once per call, then the loop breaks.
            action.Invoke();
            break;
        }
        return Task.CompletedTask;
    }
    #endregion Metodos
}
