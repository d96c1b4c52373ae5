/*
 * Builds a report view with time percentages per activity and a list of alarm entries. On run
 * start, CarregarRelatorio stops if the model has no Identidade; otherwise it loads indicators and
 * then alarms. CarregarTodosAlarmes fetches the alarm catalog through the bus only while the local
 * list is empty. It then matches the full and then the summarized alarm entries of the first
 * working device against that catalog by Identidade and keeps the first 15.
 * Indicadores_PropertyChanged turns changes in the three time indicators into running totals and
 * percentages. The monitor must be set through SetMonitorDispositivos before alarms load, because
 * the matching methods dereference it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloSensorDeMuda.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda
    : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// The bus sends the alarm catalog request, and messageDialog shows its errors.
    /// </summary>
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;

    private MonitorDispositivos monitorDispositivos;

    private ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda;

    /// <summary>
    /// totalPecorrido is built from the deltas of the three times, so it tracks their sum, not a
    /// distance.
    /// </summary>
    private float totalPecorrido;
    private Percent pocentagemTrabalhado;
    private Percent pocentagemParado;
    private Percent pocentagemTranslado;
    private IList<Alarme> listaAlarmes;
    private ObservableCollection<BibliotecaAlarme> listaBibliotecaAlarmes;


    /// <summary>
    /// These are the last accepted indicator values, used as baselines for the next delta.
    /// </summary>
    private float tempoTranslado;
    private float tempoParado;
    private float tempoTrabalhando;

    public ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda(
        Bus bus, MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        listaAlarmes = new List<Alarme>();
        listaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>();
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        set
        {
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
            if (Equals(modeloAplicacaoControladorSilviculturaSensorDeMuda, value)) return;
            modeloAplicacaoControladorSilviculturaSensorDeMuda = value;
            OnPropertyChanged();
        }
    }

    public float TotalPecorrido
    {
        get => totalPecorrido;
        set
        {
            if (totalPecorrido == value) return;
            totalPecorrido = value;
            OnPropertyChanged();
        }
    }

    public Percent PocentagemTrabalhado
    {
        get => pocentagemTrabalhado;
        set
        {
            if (pocentagemTrabalhado == value) return;
            pocentagemTrabalhado = value;
            OnPropertyChanged();
        }
    }

    public Percent PocentagemParado
    {
        get => pocentagemParado;
        set
        {
            if (pocentagemParado == value) return;
            pocentagemParado = value;
            OnPropertyChanged();
        }
    }

    public Percent PocentagemTranslado
    {
        get => pocentagemTranslado;
        set
        {
            if (pocentagemTranslado == value) return;
            pocentagemTranslado = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This exposes the internal list itself. Anything added through it counts as the loaded
    /// catalog and stops the bus request in CarregarTodosAlarmes.
    /// </summary>
    public IList<Alarme> ListaAlarmes => listaAlarmes;

    public ObservableCollection<BibliotecaAlarme> ListaBibliotecaAlarmes
    {
        get => listaBibliotecaAlarmes;
        private set
        {
            if (Equals(listaBibliotecaAlarmes, value))
            {
                return;
            }

            listaBibliotecaAlarmes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// This lets callers run the start hook directly. The returned task is discarded, and the
    /// report load inside it continues asynchronously.
    /// </summary>
    public void RunOnRunStarting()
    {
        OnRunStarting(Void.Value);
    }

    public void RunOnRunFinishing()
    {
        OnRunFinishing();
    }

    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        MonitorDispositivos = monitor;
    }

    public async Task CarregarTodosAlarmes()
    {
        // The catalog is fetched only while empty, so later calls reuse it. After a failed fetch
        // the list stays empty, and the next call tries again.
        if (ListaAlarmes != null && ListaAlarmes.Count == 0)
        {
            ObterTodosAlarmesTipoAplicacao comandoObterTodosAlarmes = new(
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao
                    .Veiculo, 0, int.MaxValue);

            var retornoObterTodosAlarmes =
                await bus.Send(comandoObterTodosAlarmes).WithSync();

            // On failure the error is shown and the method returns before ListaBibliotecaAlarmes
            // is cleared, so the previous entries remain visible.
            if (!retornoObterTodosAlarmes.TryGetValue(
                    out PaginaResultado<Alarme> alarmes,
                    out AvisosAlarme erros))
            {
                await messageDialog.ShowAsync(erros.ToString(), "Erro ao Obter Alarmes", EventLevel.Error).WithSync();
                return;
            }

            // AddRange here is an extension on IList, so items are appended in the order the page
            // returned them.
            ListaAlarmes.AddRange(alarmes.Itens);
        }

        // The list is cleared, then filled with full entries first and summarized entries after.
        // The truncation below therefore favors full entries.
        ListaBibliotecaAlarmes.Clear();

        CarregarApontamentoAlarme();
        CarregarApontamentoAlarmeResumido();

        // Take(15) keeps insertion order. For example, 10 full and 8 summarized entries give all
        // 10 full plus the first 5 summarized. A new collection instance replaces the old one, and
        // the setter raises PropertyChanged for it.
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>(ListaBibliotecaAlarmes.Take(15));
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunStarting(Void input)
    {
        CarregarRelatorio();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Being async void, this makes OnRunStarting return a completed task before the alarms finish
    /// loading. Exceptions thrown after the await do not reach the caller.
    /// </summary>
    private async void CarregarRelatorio()
    {
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade is null)
            return;

        CarregarRelatorioIndicadores();

        await CarregarTodosAlarmes().WithSync();
    }

    private void CarregarApontamentoAlarmeResumido()
    {
        // Only the first working device is read. With no devices, nothing is added.
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count ==
            0)
            return;

        var alarmesResumido = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0]
            .ColecaoApontamentoAlarmeResumido.Alarmes;

        if (alarmesResumido.Count == 0)
        {
            return;
        }

        for (int i = 0; i < alarmesResumido.Count; i++)
        {
            ApontamentoAlarmeResumido apontamentoAlarme = alarmesResumido[i];

            // Entries whose alarm id is not in the catalog are skipped. Each entry searches the
            // catalog linearly.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

            if (alarme != null)
            {
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    private void CarregarApontamentoAlarme()
    {
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count ==
            0)
            return;

        var alarmes = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0]
            .ColecaoApontamentoAlarme.Alarmes;

        if (alarmes.Count == 0)
        {
            return;
        }

        for (int i = 0; i < alarmes.Count; i++)
        {
            ApontamentoAlarme apontamentoAlarme = alarmes[i];
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

            if (alarme != null)
            {
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    private void Indicadores_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The handler acts only on the "Indicadores" property name, and only while Indicadores is
        // not null.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores == null)
            return;

        if (e.PropertyName == nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores))
        {
            bool showUpdate = false;

            // A time that ApproximatelyEquals, with 1 as its argument, reports as equal to its
            // baseline is ignored. In that case both the baseline and the total stay unchanged.
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo is not null
                && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value.ApproximatelyEquals(
                    tempoParado, 1))
            {
                showUpdate = true;

                // The total grows by the delta before the baseline moves. For example, baseline 10
                // and new value 25 add 15 to the total and set the baseline to 25.
                TotalPecorrido +=
                    ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value - tempoParado;
                tempoParado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value;
            }

            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo is not null
                && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value.ApproximatelyEquals(
                    tempoTrabalhando, 1))
            {
                showUpdate = true;

                TotalPecorrido +=
                    (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value -
                     tempoTrabalhando);
                tempoTrabalhando = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value;
            }

            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado is not null
                && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value
                    .ApproximatelyEquals(tempoTranslado, 1))
            {
                showUpdate = true;

                TotalPecorrido +=
                    (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value -
                     tempoTranslado);
                tempoTranslado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value;
            }

            // Percentages are recomputed only after some change and only when the total is
            // positive, which avoids dividing by zero. For example, times of 30, 10 and 20 give a
            // total of 60 and percentages of 50, 16.67 and 33.33. Each result is capped at 100.
            if (showUpdate && TotalPecorrido > 0)
            {
                float porcentagemTrabalhado = (float)Math.Round(100 * tempoTrabalhando / TotalPecorrido, 2);
                PocentagemTrabalhado = new Percent(porcentagemTrabalhado > 100 ? 100 : porcentagemTrabalhado);

                float porcentagemParado = (float)Math.Round(100 * tempoParado / TotalPecorrido, 2);
                PocentagemParado = new Percent(porcentagemParado > 100 ? 100 : porcentagemParado);

                float porcentagemTranslado = (float)Math.Round(100 * tempoTranslado / TotalPecorrido, 2);
                PocentagemTranslado = new Percent(porcentagemTranslado > 100 ? 100 : porcentagemTranslado);
            }
        }
    }
}
