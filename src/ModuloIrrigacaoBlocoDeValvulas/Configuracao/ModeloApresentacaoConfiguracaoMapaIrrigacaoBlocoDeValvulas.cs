/*
 * Gives each device added to the monitor's per-application device collection a fixed legend for
 * each of its alarm-point and telemetry collections, so the irrigation valve-block map draws them
 * with set colors. SetMonitorDispositivos attaches the collection-change handler. From then on,
 * each added or replaced device gets the five shared legend instances assigned to its seven
 * collections. The detailed and summarized point and intermittent collections each share one
 * legend, while the continuous ones get separate legends. The run lifecycle hooks do no work, and
 * the application model is only held and exposed for binding.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading.Tasks;
using Solribex;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;

public class ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas
    : PresentationModelBase<Void, Void>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MonitorDispositivos monitorDispositivos;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControlador;

    /// <summary>
    /// The legends are built once per presentation model and reused by the handler below for every
    /// incoming device, rather than being created per device.
    /// </summary>
    private readonly Solribex.Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaApontamentoAlarme =
        new LegendaFixa(Colors.Red, new Paint(1f, Colors.Red, true));

    private readonly Solribex.Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Colors.Blue, new Paint(1f, Colors.Blue, true));

    private readonly Solribex.Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaIntermitente =
        new LegendaFixa(Colors.Yellow, new Paint(5f, Colors.Yellow, true));

    /// <summary>
    /// The continuous and summarized continuous legends use the same legend color and differ only
    /// in the first component of the paint color: 0 here against 150 for the detailed one.
    /// </summary>
    private readonly Solribex.Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaContinuaResumida =
        new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));

    private readonly Solribex.Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaContinua =
        new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(150, 118, 253, 158), true));

    /// <summary>
    /// Only stores the application model. No monitor is attached until SetMonitorDispositivos is
    /// called, so no legends are assigned before then.
    /// </summary>
    public ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas(
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
    )
    {
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas =
            modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged();
        }
    }

    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
    {
        get => modeloAplicacaoControlador;
        set
        {
            if (Equals(modeloAplicacaoControlador, value)) return;
            modeloAplicacaoControlador = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Detaches the handler from the previous monitor's collection before switching, so a replaced
    /// monitor no longer drives legend assignment, and passing the same monitor again leaves
    /// exactly one subscription. The argument must not be null, since its collection is subscribed
    /// right after the assignment. Devices already in the new collection are not visited; only
    /// later Add or Replace notifications assign legends.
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
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns at once when the notification carries no new items, which covers Remove and Reset,
    /// so only Add and Replace reach the assignment loop. Each new item must be a
    /// DispositivoTrabalhandoPorAplicacao, because the foreach casts it.
    /// </summary>
    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(
        object? sender,
        NotifyCollectionChangedEventArgs e
    )
    {
        if (e.NewItems == null)
            return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                // For a Replace, the incoming device gets the same legends as an added one, and
                // the legends on the device it replaced are left as they were.
                foreach (DispositivoTrabalhandoPorAplicacao dispositivo in e.NewItems)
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
}
