/*
 * Builds the irrigation valve-block report: a list of recent alarm points named from the alarm
 * catalog, and the shares of stopped, working and transfer time. Starting a run calls
 * CarregarRelatorio, which returns if the application model has no identity and otherwise computes
 * the indicators and then runs CarregarTodosAlarmes. The alarm catalog is fetched through the bus
 * only while ListaAlarmes is empty; then the first device's detailed and summarized alarm points
 * are matched against it by identity into ListaBibliotecaAlarmes. SetMonitorDispositivos must be
 * called before alarms are loaded, since both loaders dereference the monitor.
 * Indicadores_PropertyChanged keeps three cached times and their running total and recomputes the
 * percentages from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura;
using Solribex.Maquina.Controladores.ModeloAplicacao.Silvicultura.Utils;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos.Silvicultura.ModuloIrrigacaoBlocoDeValvulas.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas
    : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Last indicator times folded into TotalPecorrido. Each starts at 0, so the first reading adds
    /// its full value to the total.
    /// </summary>
    private float tempoParado;
    private float tempoTrabalhando;
    private float tempoTranslado;
    /// <summary>
    /// The bus carries the catalog request, and the dialog reports when that request fails.
    /// </summary>
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MonitorDispositivos monitorDispositivos;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControlador;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float totalPecorrido;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Percent pocentagemTrabalhado;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Percent pocentagemParado;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Percent pocentagemTranslado;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ObservableCollection<BibliotecaAlarme> listaBibliotecaAlarmes;

    public ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas(
        Bus bus,
        MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
    )
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas =
            modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        ListaAlarmes = new List<Alarme>();
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>();
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        set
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
    /// Cached alarm catalog. It is filled once by CarregarTodosAlarmes and never cleared here, so
    /// later loads reuse it without another bus request.
    /// </summary>
    public IList<Alarme> ListaAlarmes { get; }

    public ObservableCollection<BibliotecaAlarme> ListaBibliotecaAlarmes
    {
        get => listaBibliotecaAlarmes;
        private set
        {
            if (Equals(listaBibliotecaAlarmes, value)) return;
            listaBibliotecaAlarmes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Public entry points for the protected lifecycle hooks. The returned Task is dropped, and
    /// since CarregarRelatorio is async void, the report keeps loading after RunOnRunStarting
    /// returns.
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

    /// <summary>
    /// If the catalog request fails, an error dialog is shown and the method returns before
    /// rebuilding, leaving ListaBibliotecaAlarmes as it was. ListaAlarmes stays empty, so the next
    /// call sends the request again.
    /// </summary>
    public async Task CarregarTodosAlarmes()
    {
        if (ListaAlarmes is not null && ListaAlarmes.Count == 0)
        {
            ObterTodosAlarmesTipoAplicacao? comandoObterTodosAlarmes =
                new(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo, FabricaIdentidadeTipoAplicacao.Veiculo, 0, int.MaxValue);
            var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes)
                .WithSync();
            if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out var erros))
            {
                await messageDialog.ShowAsync(erros.ToString(), "Erro ao Obter Alarmes", EventLevel.Error).WithSync();
                return;
            }

            ListaAlarmes.AddRange(alarmes.Itens);
        }

        // Detailed points are added before summarized ones, and only the first 15 entries are
        // kept. With 10 detailed and 8 summarized matches, all 10 detailed and the first 5
        // summarized remain. The trimmed list is a new collection, so the setter raises
        // PropertyChanged and bindings pick it up.
        ListaBibliotecaAlarmes.Clear();
        CarregarApontamentoAlarme();
        CarregarApontamentoAlarmeResumido();
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>(ListaBibliotecaAlarmes.Take(15));
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Starts the report load without awaiting it, so the hook completes at once.
    /// </summary>
    protected override Task OnRunStarting(Void input)
    {
        CarregarRelatorio();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Indicators are computed before alarms. A model with no identity skips both, because the
    /// catalog request needs IdentidadeDispositivo from it.
    /// </summary>
    private async void CarregarRelatorio()
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade == null)
            return;
        CarregarRelatorioIndicadores();
        await CarregarTodosAlarmes().WithSync();
    }

    /// <summary>
    /// Reads only the first device in the collection. An alarm point whose identity has no catalog
    /// entry is skipped.
    /// </summary>
    private void CarregarApontamentoAlarmeResumido()
    {
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var alarmes = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0].ColecaoApontamentoAlarmeResumido.Alarmes;
        if (alarmes.Count == 0)
        {
            return;
        }

        for (var i = 0; i < alarmes.Count; i++)
        {
            var apontamentoAlarme = alarmes[i];
            // Searches the catalog linearly for each point, so the cost grows with the number of
            // points times the catalog size.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);
            if (alarme is not null)
            {
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    /// <summary>
    /// Uses the same matching as the summarized loader, but over the detailed alarm collection, so
    /// an alarm present in both collections is listed once from each.
    /// </summary>
    private void CarregarApontamentoAlarme()
    {
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var alarmes = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0].ColecaoApontamentoAlarme.Alarmes;
        if (alarmes.Count == 0)
        {
            return;
        }

        for (var i = 0; i < alarmes.Count; i++)
        {
            var apontamentoAlarme = alarmes[i];
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);
            if (alarme is not null)
            {
                ListaBibliotecaAlarmes.Add(new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora));
            }
        }
    }

    /// <summary>
    /// Reacts only to the Indicadores property name, and only while Indicadores is set.
    /// </summary>
    private void Indicadores_PropertyChanged(object? sender, global::System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores == null)
        {
            return;
        }

        if (e.PropertyName == nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores))
        {
            bool calculado = false;
            // Each time is folded in only when ApproximatelyEquals with 1f does not treat it as
            // equal to the cached value. The difference is then added to TotalPecorrido and the
            // cache is updated, so the total stays the sum of the three cached times. A change the
            // check treats as equal leaves the cache untouched, so the next comparison is still
            // against the old value.
            if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo.HasValue && !ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo.Value.ApproximatelyEquals(tempoParado, 1f))
            {
            calculado = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo.Value - tempoParado;
                tempoParado = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo.Value;
            }
            if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo.HasValue && !ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo.Value.ApproximatelyEquals(tempoTrabalhando, 1f))
            {
            calculado = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo.Value - tempoTrabalhando;
                tempoTrabalhando = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo.Value;
            }
            if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado.HasValue && !ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado.Value.ApproximatelyEquals(tempoTranslado, 1f))
            {
            calculado = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado.Value - tempoTranslado;
                tempoTranslado = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado.Value;
            }

            // Percentages come from the cached times over their sum, rounded to two decimals and
            // capped at 100. For example, stopped 10, working 30 and transfer 10 give a total of
            // 50 and shares of 20, 60 and 20; if working then reads 40, the total becomes 60 and
            // the shares 16.67, 66.67 and 16.67. Nothing is recomputed when no time changed or the
            // total is not positive, so the earlier percentages remain.
            if (calculado && TotalPecorrido > 0)
            {
                var porcentagem = (float)Math.Round(100 * tempoTrabalhando / TotalPecorrido, 2);
                PocentagemTrabalhado = new Percent(porcentagem > 100 ? 100 : porcentagem);

                porcentagem = (float)Math.Round(100 * tempoParado / TotalPecorrido, 2);
                PocentagemParado = new Percent(porcentagem > 100 ? 100 : porcentagem);

                porcentagem = (float)Math.Round(100 * tempoTranslado / TotalPecorrido, 2);
                PocentagemTranslado = new Percent(porcentagem > 100 ? 100 : porcentagem);
            }
        }
    }
}
