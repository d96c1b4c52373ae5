/*
 * Presentation model for a navigation screen over a simulated position sensor. Starting it
 * switches the controller application model into navigation mode. The mark-point command copies
 * the controller's current position, status and speed into a reused status object and sends it as
 * a manual reading of the simulated digital position sensor. Once a device monitor is attached,
 * each device added or replaced in its working-devices collection gets fixed legends on its
 * telemetry collections. A shared stopwatch hides the view menu after a few seconds unless
 * RestarStopWatchOcultarMenu restarts the timer.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using System.Collections.Specialized;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado
{
    public class ModuloApresentacaoNavegacaoSensorDeMudaSimulado : PresentationModelBase<Void,Void>
    {
        /// <summary>
        /// The hide action fires once Elapsed.Seconds exceeds this value, that is, at 6 seconds of
        /// an uninterrupted run.
        /// </summary>
        private const int CloseMenuInSeconds = 5;
        /// <summary>
        /// Shared by the hide loop, RestarStopWatchOcultarMenu and the hide branch of
        /// OcultarExibirMenuVista. Restart begins the countdown again from zero, while Reset stops
        /// the watch and ends the loop without hiding the menu.
        /// </summary>
        private readonly Stopwatch stopWatchOcultarMenu = new();
        private bool exibirMenuVista;

        /// <summary>
        /// The alarm legend uses a width-2 yellow paint, the pointwise legend a width-1 red paint,
        /// and the intermittent legend a width-1 yellow paint built without the third Paint
        /// argument.
        /// </summary>
        LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(Mathematics.Model.Drawing.Colors.Yellow, new Paint(2f, Mathematics.Model.Drawing.Colors.Yellow, true));
        LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Mathematics.Model.Drawing.Colors.Red, new Paint(1f, Mathematics.Model.Drawing.Colors.Red, true));
        LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(Mathematics.Model.Drawing.Colors.Yellow, new Paint(1f, Mathematics.Model.Drawing.Colors.Yellow));
        LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(new Color(150, 0x76, 0xfd, 0x9e), new Paint(0f, new Color(0, 0x76, 0xfd, 0x9e), true));
        /// <summary>
        /// Built with the same arguments as the summarised continuous legend, but kept as a
        /// separate instance.
        /// </summary>
        LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(new Color(150, 0x76, 0xfd, 0x9e), new Paint(0f, new Color(0, 0x76, 0xfd, 0x9e), true));
        /// <summary>
        /// A single instance is overwritten and sent on every mark, rather than a new status per
        /// point.
        /// </summary>
        private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;

        public Bus Bus { get; }
        public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

        public ModuloApresentacaoNavegacaoSensorDeMudaSimulado(Bus bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
        {
            Bus = bus;
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
            statusSensorDigitalDePosicao = new StatusSensorDigitalDePosicao();
            ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);
        }

        private  MonitorDispositivos monitorDispositivos;
        /// <summary>
        /// Only SetMonitorDispositivos assigns this.
        /// </summary>
        public MonitorDispositivos MonitorDispositivos { get => monitorDispositivos; private set { if (Equals(monitorDispositivos, value)) return; monitorDispositivos = value; OnPropertyChanged(); } }

        private  ICommand comandoMarcarPonto;
        public  ICommand ComandoMarcarPonto { get => comandoMarcarPonto; private set { if (Equals(comandoMarcarPonto, value)) return; comandoMarcarPonto = value; OnPropertyChanged(); } }

        /// <summary>
        /// A real change notifies first and then starts or cancels the hide timer. Setting the same
        /// value again starts nothing.
        /// </summary>
        public bool ExibirMenuVista { get => exibirMenuVista; set { if (exibirMenuVista == value) return; exibirMenuVista = value; OnPropertyChanged(); OcultarExibirMenuVista(); } }

        public void RestarStopWatchOcultarMenu()
        {
            stopWatchOcultarMenu.Restart();
        }

        /// <summary>
        /// The old monitor's handler is detached before attaching to the new one, so passing the
        /// same monitor twice still leaves a single subscription. A null argument throws when
        /// subscribing, after the property has already been set to null.
        /// </summary>
        public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
        {
            if (MonitorDispositivos != null)
                MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -=
                    OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
            MonitorDispositivos = monitorDispositivos;
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged +=
                OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        }

        #region Overrides of PresentationModelBase<Void,Void>

        protected override Task OnRunStarting(Void input)
        {
            // Navigation mode is enabled each time the screen starts.
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.SetNavigationMode(true);
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Does nothing when there is no controller. Otherwise the reading is stamped with the
        /// current time and sent to the controller's device for the same simulated position
        /// component.
        /// </summary>
        private async Task TaskComandoMarcarPonto()
        {
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador != null)
            {
                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Status;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade;
                statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;

                await Bus.Send(new AlterarSensorDigitalDePosicaoManual(
                    ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.Identidade.IdentidadeDispositivo,true,
                    FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.Posicao, statusSensorDigitalDePosicao)).NoSync();
            }
        }

        private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset carry no new items, so they exit here. Of the remaining actions,
            // only Add and Replace change anything.
            if (e.NewItems == null) return;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    foreach (DispositivoTrabalhandoPorAplicacao dispositivoTrabalhando in e.NewItems)
                    {
                        // Alarm entries share one legend between the full and summarised
                        // collections, as do pointwise and intermittent entries. Continuous
                        // entries get separate legends.
                        dispositivoTrabalhando.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                        dispositivoTrabalhando.ColecaoApontamentoAlarmeResumido.Legenda = legendaTelemetriaApontamentoAlarme;
                        dispositivoTrabalhando.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                        dispositivoTrabalhando.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                        dispositivoTrabalhando.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                        dispositivoTrabalhando.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                        dispositivoTrabalhando.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                        dispositivoTrabalhando.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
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

        private void OcultarExibirMenuVista()
        {
            if (exibirMenuVista)
            {
                // The wait runs on a thread-pool thread. When it ends, it sets ExibirMenuVista
                // back to false through the setter, which then resets the stopwatch.
                Task.Run(() => RunInBackground(() =>
                {
                    ExibirMenuVista = false;
                }));
            }
            else
            {
                // Stopping the watch makes a running wait loop exit without invoking its action.
                stopWatchOcultarMenu.Reset();
            }
        }

        /// <summary>
        /// Spins until the watch is stopped or the threshold passes, then returns an already
        /// completed task. Calling Start on a watch that is already running keeps its elapsed time.
        /// </summary>
        private Task RunInBackground(Action action)
        {
            stopWatchOcultarMenu.Start();
            while (stopWatchOcultarMenu.IsRunning)
            {
                if (stopWatchOcultarMenu.Elapsed.Seconds <= CloseMenuInSeconds)
                {
                    continue;
                }

                // Runs the action at most once per wait and then leaves the loop.
                action.Invoke();
                break;
            }
            return Task.CompletedTask;
        }
    }
}
