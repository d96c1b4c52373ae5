/*
 * Assigns fixed map legends to the alarm and telemetry collections of devices as they enter the
 * monitored device collection. The constructor only stores the application model.
 * SetMonitorDispositivos moves the CollectionChanged subscription from the old monitor's device
 * collection to the new one. From then on, the handler stamps the shared legend instances onto
 * each added or replacing device. Devices already in the collection when the monitor is set, and
 * removals, moves and resets, are left untouched. Run start and finish do nothing.
 */
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;

/// <summary>
/// Define os dados que são exibidos na aba MAPA NO APP MODO MANUAL
/// </summary>
public class ModeloApresentacaoConfiguracaoMapaSensorDeMuda
    : PresentationModelBase<Void, Void>
{
    private MonitorDispositivos monitorDispositivos;

    private ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda;

    /// <summary>
    /// These legend instances are shared by every device that receives them, so a change to one is
    /// seen on all of those devices' collections at once.
    /// </summary>
    private LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(
        Colors.Red,
        new Paint(1f, Colors.Red, true));
    private LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(
        Colors.Blue,
        new Paint(1f, Colors.Blue, true));
    /// <summary>
    /// Unlike the other legends, the intermittent paint is built with the two-argument-plus-width
    /// form and passes no third flag.
    /// </summary>
    private LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(
        Colors.Yellow,
        new Paint(1f, Colors.Yellow));
    /// <summary>
    /// This legend has the same legend color as legendaTelemetriaContinua, but its paint's first
    /// color component is 0 instead of 150.
    /// </summary>
    private LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(
        new Color(150, 118, 253, 158),
        new Paint(0, new Color(0, 118, 253, 158), true));

    private LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(
        new Color(150, 118, 253, 158),
        new Paint(0f, new Color(150, 118, 253, 158), true));

    public ModeloApresentacaoConfiguracaoMapaSensorDeMuda(ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            // The equality guard means assigning the same monitor raises no PropertyChanged.
            if (Equals(monitorDispositivos, value))
            {
                return;
            }

            monitorDispositivos = value;
            OnPropertyChanged();
        }
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda
    {
        get => modeloAplicacaoControladorSilviculturaSensorDeMuda;
        set
        {
            if (Equals(modeloAplicacaoControladorSilviculturaSensorDeMuda, value))
            {
                return;
            }

            modeloAplicacaoControladorSilviculturaSensorDeMuda = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Passing the current monitor again unsubscribes and then resubscribes, so it stays subscribed
    /// exactly once. Passing null only detaches from the old collection.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        if (MonitorDispositivos is not null)
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos = monitorDispositivos;
        if (MonitorDispositivos is not null)
        {
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        }
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Events without new items, such as Remove and Reset, return here before the switch. A
        // Replace still reaches the loop with its replacing items.
        if (e.NewItems is null) return;

        switch (e.Action)
        {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                // Each item is cast to DispositivoTrabalhandoPorAplicacao by foreach, so an item
                // of another type throws InvalidCastException.
                foreach (DispositivoTrabalhandoPorAplicacao dispositivo in e.NewItems)
                {
                    dispositivo.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    dispositivo.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    // The point and intermittent collections share one legend with their
                    // summarized versions. The continuous pair gets two distinct legends.
                    dispositivo.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                    dispositivo.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    dispositivo.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }

                break;
            // Only additions and replacements assign legends. The other actions change nothing.
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                break;
        }
    }
}
