/*
 * Sets fixed map legends on the alarm and telemetry collections of each device as it enters the
 * monitor's collection of devices working per application. SetMonitorDispositivos moves the
 * collection-changed subscription from the old monitor to the new one. The handler then gives
 * every new device's collections the legend objects held in five fields, so all devices share the
 * same legend instances. The run hooks do nothing, so legends are applied only through that
 * subscription.
 */
using System.Collections.Specialized;
using System.Threading.Tasks;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMudaSimulado.Configuracao;

 
public class ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado:PresentationModelBase<Solribex.Void, Solribex.Void>
{
    #region Public Properties
 
    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        // Within this class only SetMonitorDispositivos assigns the monitor, which keeps the event
        // subscription matched to the current value.
        private set
        {
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged();
        }
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda
    {
        get => modeloAplicacaoControladorSilviculturaSensorDeMuda;
        set
        {
            if (Equals(modeloAplicacaoControladorSilviculturaSensorDeMuda, value)) return;
            modeloAplicacaoControladorSilviculturaSensorDeMuda = value;
            OnPropertyChanged();
        }
    }

    #endregion Public Properties

    #region Private Fields

    private MonitorDispositivos monitorDispositivos;

    private ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda;

    /// <summary>
    /// Alarm notes use red. Each legend field is created once per instance and the same object is
    /// handed to every device, so a change to one legend shows on all devices.
    /// </summary>
    private LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(
        Colors.Red, new Paint(thickness: 1f, paintColor: Colors.Red, antialias: true));

    private LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(
        Colors.Blue, new Paint(thickness: 1f, paintColor: Colors.Blue, antialias: true));
    
    /// <summary>
    /// Unlike the other legends, this paint does not pass the antialias argument.
    /// </summary>
    private LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(
        Colors.Yellow, new Paint(thickness: 1f, paintColor: Colors.Yellow));

    /// <summary>
    /// This legend has the same legend colour as the full continuous one. Its paint differs only in
    /// the first colour component, and its thickness is 0.
    /// </summary>
    private LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(
        new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));

    private LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(
        new Color(150, 118, 253, 158), new Paint(0, new Color(150, 118, 253, 158), true));

    #endregion Private Fields

    #region Public Constructors

    public ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado(ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
    }

    #endregion Public Constructors

    #region Public Methods

    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        // The handler is removed from the old collection first, so the old monitor stops pushing
        // device changes into this model once it is replaced.
        if (MonitorDispositivos != null)
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos = monitorDispositivos;
        if (MonitorDispositivos != null)
        {
            // Only later additions reach the handler. Devices already in the collection at this
            // point keep whatever legends they had.
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
          
        }
    }

    #endregion Public Methods

    #region Protected Methods

    protected override Task OnRunStarting(Solribex.Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    #endregion Protected Methods

    #region Private Methods
    

    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(
        object sender, NotifyCollectionChangedEventArgs e)
    {
        // Remove and Reset notifications from an ObservableCollection carry no new items, so they
        // end here before the switch.
        if (e.NewItems == null) return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                // The cast in foreach throws InvalidCastException for any item that is not a
                // DispositivoTrabalhandoPorAplicacao.
                foreach (DispositivoTrabalhandoPorAplicacao dispositivo in e.NewItems)
                {
                    dispositivo.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    dispositivo.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    // The full and summarized collections for point and intermittent telemetry
                    // share one legend each. Only the continuous telemetry gets a separate
                    // summarized legend.
                    dispositivo.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                    dispositivo.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    dispositivo.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }

                break;
            // Remove, Move and Reset leave the legends of existing devices as they are.
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    #endregion Private Methods
}
