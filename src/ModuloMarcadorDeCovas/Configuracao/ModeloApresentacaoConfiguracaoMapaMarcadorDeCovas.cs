/*
 * Keeps the controller application model and a device monitor, and assigns fixed map legends to
 * devices as they enter the monitor's working-devices collection. SetMonitorDispositivos moves the
 * collection subscription from the old monitor to the new one. After that, each Add or Replace
 * event gives every incoming device its legends for alarm pointings and for point, intermittent
 * and continuous telemetry, both full and summarised. Devices already in the collection when the
 * subscription is made get no legends. Starting and finishing a run do no work.
 */
using System.Collections.Specialized;
using System.Threading.Tasks;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloMarcadorDeCovas.Configuracao;

public class ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    private MonitorDispositivos monitorDispositivos;
    private ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
    
    /// <summary>
    /// These legend instances are created once per model, and every device gets the same objects,
    /// not copies.
    /// </summary>
    private LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(
        Colors.Red, new Paint(1, Colors.Red, true));
    private LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(
        Colors.Blue, new Paint(1, Colors.Blue, true));
    private LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(
        Colors.Yellow, new Paint(1, Colors.Yellow, true));
    /// <summary>
    /// This legend uses the same first colour as legendaTelemetriaContinua and differs only in the
    /// colour passed to its Paint.
    /// </summary>
    private LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(
        new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));
    private LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(
        new Color(150, 118, 253, 158), new Paint(0, new Color(150, 118, 253, 158),true));

    public ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        // The value goes through the property rather than the field, so PropertyChanged is raised
        // during construction.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            // The Equals guard skips assignments that change nothing, so listeners are notified
            // only of real changes.
            if (Equals(monitorDispositivos, value))
                return;
            monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
    {
        get => modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
        set
        {
            if (Equals(modeloAplicacaoControladorSilviculturaMarcadorDeCovas, value))
                return;
            modeloAplicacaoControladorSilviculturaMarcadorDeCovas = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas));
        }
    }

    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        // The handler is detached from the previous monitor's collection first. Without this, the
        // old collection would keep calling the handler and keep this model reachable from it.
        if (MonitorDispositivos is not null)
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos = monitorDispositivos;
        // The argument must be non-null because it is dereferenced here. If the current monitor is
        // passed again, the handler is removed, the setter returns early, and the handler is added
        // back, leaving one subscription.
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender,
        NotifyCollectionChangedEventArgs e)
    {
        // Events without a NewItems list stop here. The switch then acts only on Add and Replace,
        // and the other actions have no effect.
        if (e.NewItems is not { } novosItens)
            return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                // The foreach casts each item, so an item that is not a
                // DispositivoTrabalhandoPorAplicacao throws InvalidCastException.
                foreach (DispositivoTrabalhandoPorAplicacao dispositivo in novosItens)
                {
                    dispositivo.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    dispositivo.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    // Full and summarised point telemetry share one legend, as do the two
                    // intermittent collections. Continuous telemetry is the only pair that gets
                    // separate legends.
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
}
