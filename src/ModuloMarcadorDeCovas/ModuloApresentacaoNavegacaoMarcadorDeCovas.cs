/*
 * Turns navigation mode on in the controller application model when a run starts. It exposes one
 * command that pushes a configuration presenter and another that sends a simulated position-marker
 * message over the bus. Like the map configuration model, it assigns fixed legends to devices
 * added to the monitor's working-devices collection after SetMonitorDispositivos. ExibirMenuVista
 * drives an auto-hide: setting it true starts a background task that polls a stopwatch and sets it
 * back to false after the timeout. RestarStopWatchOcultarMenu postpones that timeout, and setting
 * the property false resets the stopwatch, which ends the task.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas;

public class ModuloApresentacaoNavegacaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// This constant is compared with Elapsed.Seconds using &lt;=, so the menu closes once six
    /// whole seconds have passed, not five.
    /// </summary>
    private const int CloseMenuInSeconds = 5;
    private readonly PresenterBase<ModeloApresentacaoConfiguracaoMarcadorDeCovas, Void, Void> apresentacaoConfiguracaoMarcadorDeCovas;
    private readonly NavigationController navigationController;
    private bool exibirMenuVista;
    private MonitorDispositivos monitorDispositivos;
    private ICommand comandoConfigurar;
    private ICommand comandoSimularEletronica;
    /// <summary>
    /// This stopwatch is shared between callers that restart or reset it and the background hiding
    /// task, which polls IsRunning and Elapsed.
    /// </summary>
    private readonly Stopwatch stopWatchOcultarMenu = new();
    private LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(
        Colors.Red, new Paint(1, Colors.Red, true));
    /// <summary>
    /// Point telemetry here uses the same red as alarm pointings, and the intermittent Paint is
    /// built without the third argument.
    /// </summary>
    private LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(
        Colors.Red, new Paint(1, Colors.Red, true));
    private LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(
        Colors.Yellow, new Paint(1, Colors.Yellow));
    private LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(
        new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));
    private LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(
        new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));

    public ModuloApresentacaoNavegacaoMarcadorDeCovas(
        Bus bus, Factory<PresenterBase<ModeloApresentacaoConfiguracaoMarcadorDeCovas, Void, Void>> apresentacaoConfiguracaoMarcadorDeCovas,
        NavigationController navigationController,
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        this.navigationController = navigationController;
        // Create is called once here, so every configure command pushes the same presenter
        // instance.
        this.apresentacaoConfiguracaoMarcadorDeCovas = apresentacaoConfiguracaoMarcadorDeCovas.Create();
        Bus = bus;
        ComandoConfigurar = new SynchronizedCommand(TaskConfigurar);
        this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
        this.ComandoSimularEletronica = new SynchronizedCommand(SimularEletronica);
    }

    public Bus Bus { get; }

    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get; }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            if (Equals(monitorDispositivos, value))
                return;
            monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    public ICommand ComandoConfigurar
    {
        get => comandoConfigurar;
        private set
        {
            if (Equals(comandoConfigurar, value))
                return;
            comandoConfigurar = value;
            OnPropertyChanged(nameof(ComandoConfigurar));
        }
    }
    
    public ICommand ComandoSimularEletronica
    {
        get => comandoSimularEletronica;
        private set
        {
            if (Equals(comandoSimularEletronica, value))
                return;
            comandoSimularEletronica = value;
            OnPropertyChanged(nameof(ComandoSimularEletronica));
        }
    }

    public bool ExibirMenuVista
    {
        get => exibirMenuVista;
        set
        {
            if (exibirMenuVista == value)
                return;
            exibirMenuVista = value;
            OnPropertyChanged(nameof(ExibirMenuVista));
            // This runs after PropertyChanged and only on a real change, so setting the property
            // true twice starts only one hiding task.
            OcultarExibirMenuVista();
        }
    }

    public void RestarStopWatchOcultarMenu()
    {
        // Restart zeroes the elapsed time and keeps the stopwatch running. A hiding task that is
        // already waiting sees the time start over, so the menu stays open another six seconds
        // from now.
        stopWatchOcultarMenu.Restart();
    }
    
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        // The handler is detached from the old collection before switching, for the same reason as
        // in the map configuration model.
        if (MonitorDispositivos is not null)
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao
                .CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos = monitorDispositivos;
        // The argument must be non-null because it is dereferenced here. Only devices added after
        // this subscription receive legends.
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao
            .CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
    }

    protected override Task OnRunStarting(Void input)
    {
        // Navigation mode is switched on each time the model runs, and OnRunFinishing does not
        // switch it off.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.SetNavigationMode(true);
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
    
    private async Task TaskConfigurar()
    {
        // The single configuration presenter is pushed with no input.
        await navigationController.PushAsync(apresentacaoConfiguracaoMarcadorDeCovas, Void.Value).WithSync();
    }

    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender,
        NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not { } novosItens)
            return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                // The foreach casts each new item to DispositivoTrabalhandoPorAplicacao, and any
                // other type throws InvalidCastException.
                foreach (DispositivoTrabalhandoPorAplicacao dispositivo in novosItens)
                {
                    dispositivo.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    dispositivo.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    dispositivo.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                    dispositivo.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    dispositivo.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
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
    /// Called by the ExibirMenuVista setter after each change of value.
    /// </summary>
    private void OcultarExibirMenuVista()
    {
        if (exibirMenuVista)
        {
            // Task.Run moves the polling loop off the caller's thread. When the timeout is
            // reached, the setter runs on a pool thread, raises PropertyChanged there, and then
            // resets the stopwatch through the else branch below.
            Task.Run(() => RunInBackground(() =>
            {
                ExibirMenuVista = false;
            }));
        }
        else
        {
            // Reset stops the stopwatch and clears the elapsed time. A waiting loop then sees
            // IsRunning false and exits without calling its action, so hiding the menu by hand
            // cancels the pending timer.
            stopWatchOcultarMenu.Reset();
        }
    }

    private Task RunInBackground(Action action)
    {
        // Start does nothing on a stopwatch that is already running. Otherwise it continues from
        // the current elapsed time, which is zero after a Reset.
        this.stopWatchOcultarMenu.Start();
        while(this.stopWatchOcultarMenu.IsRunning)
        {
            // The loop spins without waiting, and Elapsed.Seconds is only the seconds component.
            // At 5.9 s it is 5 and the loop continues; at 6.0 s it is 6 and the action runs once.
            if (this.stopWatchOcultarMenu.Elapsed.Seconds <= CloseMenuInSeconds)
                continue;
            action();
            break;
        }

        // All the work is done synchronously before this line, so the returned task is already
        // complete.
        return Task.CompletedTask;
    }

    private async Task SimularEletronica()
    {
        // Null-conditional access makes a missing controller or status compare as false, so
        // nothing is sent unless the controller reports Status true.
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador?.StatusControlador?.Status == true)
        {
            var identidade = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.Identidade.IdentidadeDispositivo;
            var habilita = true;
            var marcador = FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.MarcadorPosicao1;
            // The start point is 3 m from the current position along the reverse of the heading,
            // and the end point is the current position. For example, a heading of 90° gives a
            // direction of 270°, so the start lies 3 m behind the machine along a rhumb line.
            var status = new StatusMarcadorDePosicao
            {
                Data = SolribexEpochDateTime.Now,
            EstaHabilitado = true,
                PosicaoInicial =
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Posicao.RhumbDestinationPoint(
                        new Metre(3),
                        (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Heading +
                        ArcDegree.Degree180).AbsAngle()
                    ),

                PosicaoFinal = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Posicao
            };
            
            // The bus reply is awaited but discarded, so the outcome of the message is not checked
            // here.
            _ = await Bus.Send(new AlterarMarcadorDePosicaoManual(identidade, habilita, marcador, status)).NoSync();
        }
    }
}
